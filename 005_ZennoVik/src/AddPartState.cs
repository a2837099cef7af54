/*
 * Runs the ship editor's place-part mode, covering preview drawing, placement on click or drag,
 * and automatic door placement. Draw and input each find the ship near the mouse, turn the game's
 * part rotation into that ship's frame, and then branch. Holding Q hands everything to an embedded
 * RemovePartState sized like the part. With no ship nearby, a click creates a new ship. On a
 * player ship the part is previewed (drawn differently when CanAddPart fails) and placed while the
 * left button is held. Door placement takes the existing doors, removes candidates within path
 * distance of them, then picks the rest greedily from a rotating start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using ZennoVik.Networking;
using ZennoVik.Ships;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Game.SelectionStates
{
    /// <summary>
    /// State of clicking on the game area to build a ship.
    /// </summary>
    class AddPartState : BaseShipDesignState
    {
        /// <summary>
        /// Rectangles of parts placed while the left button has stayed down. Input clears the set
        /// whenever the button is up, so it only stops a drag from placing overlapping parts again
        /// on later frames.
        /// </summary>
        readonly HashSet<IntRect> _addedParts = new HashSet<IntRect>();
        readonly RemovePartState _removePartState;
        /// <summary>
        /// The part type being placed. The constructor rejects null, so the other members use it
        /// without checks.
        /// </summary>
        readonly PartRules _part;

        /// <summary>
        /// Whether to show part rotation buttons.
        /// </summary>
        public bool ShowRotators
        {
            get { return _part.IsRotateable; }
        }

        public AddPartState(GameState game, bool matchPhysicalToBlueprints, PartRules part)
            : base(game, matchPhysicalToBlueprints)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            _part = part;
            // The eraser starts sized for the game-wide rotation, since no ship is known yet. Each
            // Q branch resets EraserSize before delegating, so this size only matters until then.
            var partRot = GetPartRotation(null);
            _removePartState = new RemovePartState(game, matchPhysicalToBlueprints, _part.GetSize(partRot));
        }

        /// <summary>
        /// Returns a quarter-turn index from 0 to 3. Parts that can't rotate always get 0, and with
        /// no ship the game's rotation is used as is. Otherwise the ship's angle is snapped to a
        /// quarter turn using thresholds at ±π/4 and ±3π/4, and that is subtracted so the part
        /// keeps its on-screen facing. For example, PartRotation 0 on a ship at -1.0 rad gives
        /// counterpart 3, so 0-3 = -3, which wraps to 1.
        /// </summary>
        int GetPartRotation(Ship ship)
        {
            if (!_part.IsRotateable)
            {
                return 0;
            }
            if (ship == null)
            {
                return _game.PartRotation;
            }

            int shipRotCounterpart;
            // A rotation of exactly π/4 counts as 0 here, and exactly 3π/4 falls through to 2.
            if (Math.Abs((float)ship.Rotation) <= 0.7853982f)
            {
                shipRotCounterpart = 0;
            }
            else if ((float)ship.Rotation < 0 && (float)ship.Rotation > -2.3561945f)
            {
                shipRotCounterpart = 3;
            }
            else if ((float)ship.Rotation > 0 && (float)ship.Rotation < 2.3561945f)
            {
                shipRotCounterpart = 1;
            }
            else
            {
                shipRotCounterpart = 2;
            }

            var rot = _game.PartRotation - shipRotCounterpart;
            // These two loops bring any integer back into 0..3. One subtraction of a value from 0
            // to 3 needs at most one pass, but the loops also cope with an out-of-range
            // PartRotation.
            while (rot < 0)
            {
                rot += 4;
            }
            while (rot >= 4)
            {
                rot -= 4;
            }
            return rot;
        }

        /// <summary>
        /// Mirrors GetPartRotation but in radians. It subtracts the snapped counterpart times π/2
        /// from the game's direction and does not wrap the result. For example, direction π/2 on a
        /// ship at 1.0 rad gives counterpart 1, so the result is 0.
        /// </summary>
        Direction GetPartDirection(Ship ship)
        {
            if (!_part.IsRotateable)
            {
                return Direction.Zero;
            }
            if (ship == null)
            {
                return _game.PartDirection;
            }

            int shipRotCounterpart;
            if (Math.Abs((float)ship.Rotation) <= 0.7853982f)
            {
                shipRotCounterpart = 0;
            }
            else if ((float)ship.Rotation < 0 && (float)ship.Rotation > -2.3561945f)
            {
                shipRotCounterpart = 3;
            }
            else if ((float)ship.Rotation > 0 && (float)ship.Rotation < 2.3561945f)
            {
                shipRotCounterpart = 1;
            }
            else
            {
                shipRotCounterpart = 2;
            }

            return _game.PartDirection - (shipRotCounterpart * 1.5707964f);
        }

        #region Draw

        protected override void DrawUnderlay()
        {
            var targetShip = GetCloseShip(_worldMouseLoc, _part.SquareSize);
            var partRot = GetPartRotation(targetShip);
            var partSize = _part.GetSize(partRot);

            // Erase mode takes priority over every ship case. The eraser is given the rotated part
            // size so its footprint matches what would be placed.
            if (App.Keyboard.KeyIsDown(Key.Q))
            {
                _removePartState.EraserSize = partSize;
                _removePartState.DrawUnderlay(null);
            }
            else if (targetShip != null && targetShip.IsPlayerShip)
            {
                // Switching to the ship's transform lets prohibited cells be drawn in ship-local
                // cell units. The saved transform is put back so later drawing is not done in ship
                // space.
                var transform = App.Renderer.WorldTransform;
                App.Renderer.WorldTransform = targetShip.WorldTransform;

                DrawProhibitedZones(targetShip);

                App.Renderer.WorldTransform = transform;
            }
        }

        protected override void DrawOverlay()
        {
            var targetShip = GetCloseShip(_worldMouseLoc, _part.SquareSize);
            var partRot = GetPartRotation(targetShip);
            var partSize = _part.GetSize(partRot);

            if (App.Keyboard.KeyIsDown(Key.Q))
            {
                _removePartState.EraserSize = partSize;
                _removePartState.DrawOverlay(null);
            }
            else if (targetShip == null)
            {
                // draw a new ship
                var partRect = Rect.CenteredOn(_worldMouseLoc, (Vector2D)partSize);

                // For a new ship the part's cells are offset from the preview rectangle's corner,
                // with partLoc zero and the cursor-centred rectangle as origin.
                DrawProhibitedZones(partRect.Location, IntVector2D.Zero, partRot);
                // Only the placeable-coloured blueprint is drawn here, because no CanAddPart check
                // applies before a ship exists.
                _part.DrawBlueprint(partRect.Location, (float)GetPartDirection(null), partRot, true);
                DrawDoorLocations(partRect.Location, Direction.Zero, null, IntVector2D.Zero, partRot);
            }
            else if (targetShip.IsPlayerShip)
            {
                // good for us! We're close to a player ship, so we can draw it to that.
                var transform = App.Renderer.WorldTransform;
                App.Renderer.WorldTransform = targetShip.WorldTransform;

                // The mouse is converted to ship-local coordinates and snapped to a part origin.
                // The same two steps in Input decide where the part is actually placed.
                var shipLoc = targetShip.TransformPointFromWorld(_worldMouseLoc);
                var partLoc = GetPartLoc(shipLoc, partSize);

                DrawProhibitedZones(Vector2D.Zero, partLoc, partRot);

                var partDir = GetPartDirection(targetShip);
                if (!CanAddPart(targetShip, _part, partLoc, partRot, true))
                {
                    // Color it red if the player can't add that part.
                    _part.DrawBlueprint((Vector2D)partLoc, (float)partDir, partRot, false);
                    DrawDoorLocations(Vector2D.Zero, Direction.Zero, targetShip, partLoc, partRot);
                }
                else
                {
                    _part.DrawBlueprint((Vector2D)partLoc, (float)partDir, partRot, true);
                    DrawDoorLocations(Vector2D.Zero, Direction.Zero, targetShip, partLoc, partRot);
                }

                App.Renderer.WorldTransform = transform;
            }
        }

        /// <summary>
        /// Draws the doors that placing the part would add in white. For walled parts it also draws
        /// the other candidate locations, split by whether they pass the auto-add test, with each
        /// excluding the chosen doors. shipLoc and shipRot are zero when the ship transform is
        /// already set.
        /// </summary>
        void DrawDoorLocations(Vector2D shipLoc, Direction shipRot, Ship ship, IntVector2D partLoc, int partRot)
        {
            var doorRules = ShipRules.Player.Doors;

            //Draw the fixed automatic door location
            var autoDoors = GetAutomaticBlueprintDoorLocations(ship, _part, partLoc, partRot, _game.AutomaticDoorIndex);
            foreach (var d in autoDoors)
            {
                doorRules.DrawBlueprint(shipLoc + d.Center, (float)shipRot, d.Orientation, Color.White, true);
            }

            //Draw circling arrows on where the next potential auto doors are
            if (_part.IsWalled)
            {
                foreach (var notAuto in GetPossibleAutoBlueprintDoorLocationsForHypotheticalPart(ship, _part, partLoc, partRot, true).Where(dl => !autoDoors.Contains(dl)))
                {
                    doorRules.DrawBlueprint(shipLoc + notAuto.Center, (float)shipRot, notAuto.Orientation, _game.Rules.Blueprints.AutoDoorFadeColorValid, true);
                }

                foreach (var possibleAuto in GetPossibleAutoBlueprintDoorLocationsForHypotheticalPart(ship, _part, partLoc, partRot, false).Where(dl => !autoDoors.Contains(dl)))
                {
                    doorRules.DrawBlueprint(shipLoc + possibleAuto.Center, (float)shipRot, possibleAuto.Orientation, _game.Rules.Blueprints.AutoDoorFadeColorInvalid, true);
                }
            }
        }

        /// <summary>
        /// Draws the placed part's own prohibited cells relative to loc.
        /// </summary>
        void DrawProhibitedZones(Vector2D loc, IntVector2D partLoc, int partRot)
        {
            foreach (var r in _part.GetProhibitedCells(partLoc, partRot))
            {
                DrawProhibitedCell(loc, r);
            }
        }

        /// <summary>
        /// Draws every prohibited cell of the ship's blueprint. The caller must already have set
        /// the ship's transform.
        /// </summary>
        void DrawProhibitedZones(Ship ship)
        {
            foreach (var r in ship.BlueprintParts.GetProhibitedCells())
            {
                DrawProhibitedCell(Vector2D.Zero, r);
            }
        }

        void DrawProhibitedCell(Vector2D loc, IntVector2D cell)
        {
            // Each cell is a unit square at its integer coordinates plus the offset.
            var r = new Rect((Vector2D)cell + loc, Vector2D.One);

            App.Renderer.SetToMaterial((IMaterial)_game.Rules.Blueprints.ProhibitedZoneSprite);
            var q = new Quad(r, _game.Rules.Blueprints.ProhibitedZoneSprite);
            App.Renderer.Draw(ref q);
        }
        #endregion

        #region Input
        protected override void Input()
        {
            // Releasing the button ends a drag, so a new press may place over spots used in the
            // previous drag.
            if (!App.Mouse.ButtonIsDown(MouseButton.Left))
            {
                // don't edit two spots at once
                _addedParts.Clear();
            }

            var targetShip = GetCloseShip(_worldMouseLoc, _part.SquareSize);
            var partRot = GetPartRotation(targetShip);
            var partSize = _part.GetSize(partRot);

            // Returning here means no placement or ship creation happens while erasing.
            if (App.Keyboard.KeyIsDown(Key.Q))
            {
                _removePartState.EraserSize = partSize;
                _removePartState.Input(null);
                return;
            }

            // if we're close to an enemy ship, don't do anything
            if (targetShip != null && !targetShip.IsPlayerShip)
            {
                return;
            }

            if (targetShip == null)
            {
                // we're adding a new ship
                if (App.Mouse.ButtonWasPressed(MouseButton.Left))
                {
                    // A negative local player index is clamped to 0.
                    var playerIndex = Math.Max(0, _game.GameRoot.LocalPlayerIndex);
                    // This is integer half-size minus real half-size. For a 3x3 part it is
                    // (1,1)-(1.5,1.5) = (-0.5,-0.5); for a 2x2 part it is zero. It only shifts the
                    // new ship when a dimension is odd.
                    var shift = (Vector2D)(partSize / 2) - (Vector2D)partSize / 2.0f;
                    // A ship is created only on the frame the button goes down, not while it is
                    // held. Placement then continues below in the same frame.
                    targetShip = new Ship(ShipRules.Player, "Unnamed Ship", (OwnerID)_game.Messenger.UniqueID, playerIndex) { Location = _worldMouseLoc + shift };
                    _game.GameRoot.AddShip(targetShip, true, false);
                }
            }

            if (targetShip == null)
            {
                return;
            }

            var shipLoc = targetShip.TransformPointFromWorld(_worldMouseLoc);
            var partLoc = GetPartLoc(shipLoc, partSize);

            // Because this checks ButtonIsDown, placement is tried every frame of a drag.
            // CanAddPart and _addedParts keep repeated frames from stacking parts.
            if (App.Mouse.ButtonIsDown(MouseButton.Left) && CanAddPart(targetShip, _part, partLoc, partRot, true))
            {
                if (_matchPhysicalToBlueprints && !targetShip.PhysicalMatchesBlueprints)
                {
                    // don't add parts to a ship that has a mismatch
                    _game.Sandbox.ShowRepairOrResetDialog(targetShip);
                }
                else
                {
                    // must make sure we haven't recently added a part to this spot.
                    var rect = new IntRect(partLoc, _part.GetSize(partRot));
                    // Any overlap with a rectangle placed during this drag blocks the add, not
                    // only an exact match.
                    if (!_addedParts.Any(r => r.IntersectsWith(rect)))
                    {
                        // Before adding this part, retrieve the door locations that we're gonna add.
                        var autoDoors = GetAutomaticBlueprintDoorLocations(targetShip, _part, partLoc, partRot, _game.AutomaticDoorIndex);

                        // AddDoor runs only after AddPart, so the new part is on the ship when the
                        // doors are added.
                        AddPart(targetShip, _part, partLoc, partRot, true);

                        _addedParts.Add(rect);
                        _game.SelectSingleShip(targetShip); // keep the added part selected

                        // Add the new doors.
                        foreach (var doorLoc in autoDoors)
                        {
                            AddDoor(targetShip, doorLoc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields the door locations from DoorsManager for the part's rectangle where the ship
        /// already has a blueprint door. The cell outside the part must hold a part, the new part
        /// must allow a door there, and either side must be walled or exactly one side external. A
        /// null ship yields nothing.
        /// </summary>
        static IEnumerable<DoorLocation> GetExistingBlueprintDoorsForHypotheticalPart(Ship ship, PartRules part, IntVector2D partLoc, int partRot)
        {
            if (ship == null)
            {
                yield break;
            }

            foreach (var doorLoc in DoorsManager.GetAllDoorLocationsFor(new IntRect(partLoc, part.GetSize(partRot))))
            {
                var cell = doorLoc.Cell;
                // The cell is switched to OppositeCell when Cell lies inside the part, so the
                // blueprint lookup below checks the neighbour.
                if (true == new IntRect(partLoc, part.GetSize(partRot)).Contains(doorLoc.Cell))
                {
                    cell = doorLoc.OppositeCell;
                }

                var p = ship.BlueprintParts[cell];
                if (part.AllowsDoorAt(cell, partLoc, partRot) && ship.BlueprintDoors.HasDoorAt(doorLoc) && p != null && (part.IsWalled || p.Rules.IsWalled || part.IsExternal != p.Rules.IsExternal))
                {
                    //Only add if the part is occupied and the door goes to the other side.
                    yield return doorLoc;
                }
            }
        }

        /// <summary>
        /// cell is the neighbour outside the part and cell2 is the cell inside it. Locations the
        /// new part forbids are skipped either way. A location's willadd result must equal valid
        /// for it to be yielded, so true and false split the allowed locations into two disjoint
        /// sets. With a null ship willadd is always false.
        /// </summary>
        static IEnumerable<DoorLocation> GetPossibleAutoBlueprintDoorLocationsForHypotheticalPart(Ship ship, PartRules part, IntVector2D partLoc, int partRot, bool valid)
        {
            foreach (var doorLoc in DoorsManager.GetAllDoorLocationsFor(new IntRect(partLoc, part.GetSize(partRot))))
            {
                var cell = doorLoc.Cell;
                var cell2 = doorLoc.OppositeCell;

                if (true == new IntRect(partLoc, part.GetSize(partRot)).Contains(doorLoc.Cell))
                {
                    cell = doorLoc.OppositeCell;
                    cell2 = doorLoc.Cell;
                }

                var p = ship != null ? ship.BlueprintParts[cell] : null;
                if (!part.AllowsDoorAt(cell, partLoc, partRot))
                {
                    continue;
                }

                // A door is auto-added when a neighbour exists and either the new part auto-adds
                // doors, or the neighbour does and has no door within its path length. The
                // neighbour must allow a door at cell2, and the wall or external rule must hold.
                bool willadd = p != null && (part.AutoAddDoor || (p.Rules.AutoAddDoor && !BlueprintPartHasNearbyDoors(p, cell2, part)))
                    && p.AllowsDoorAt(cell2) && (part.IsWalled || p.Rules.IsWalled || part.IsExternal != p.Rules.IsExternal);

                if (willadd != valid) // Check if we match the opposite requirement for what we're checking.
                    continue;
                yield return doorLoc;
            }
        }

        /// <summary>
        /// Searches outward from cell, at most the part's AutoDoorMaxPathLength, passing cellType
        /// to the search. It returns true at the first visited cell touching any of the part's
        /// blueprint doors.
        /// </summary>
        static bool BlueprintPartHasNearbyDoors(BlueprintPart part, IntVector2D cell, PartRules cellType)
        {
            var doors = new List<DoorLocation>(part.GetBlueprintDoors());
            foreach (var t in part.Ship.BlueprintParts.BreadthFirstPassabilitySearch(cell, part.Rules.AutoDoorMaxPathLength, null, cellType))
            {
                IntVector2D partCell = t.First;
                if (doors.Any(dl => dl.Cell == partCell || dl.OppositeCell == partCell))
                {
                    return true;
                }
            }
            return false;
        }

        static void RemoveNearbyBlueprintDoorLocations(Ship ship, IntRect partRect, DoorLocation doorLoc, int distance, List<DoorLocation> possibleDoorLocs)
        {
            /* The left image has four cells not considered because a path outside the part exists. The right image has them included as
             * existing door locations but doors cannot exist between them. The solution is BreadthFirstPassabilitySearch which also
             * tracks the distance these cells are removed.
             * 
             * X|C| |C|O          C C C
             * -|-|-|-|-   To    X C O C
             *  | | | | |         # # # #
             *  | | | | |         # # # #
             */

            var c = partRect.Contains(doorLoc.Cell) ? doorLoc.OppositeCell : doorLoc.Cell;
            // The predicate keeps the search out of the new part's rectangle, so distances are
            // measured only through existing cells. The list passed in is changed in place, and
            // the search stops early once it is empty.
            foreach (var p in ship.BlueprintParts.BreadthFirstPassabilitySearch(c, distance, i => !partRect.Contains(i), null))
            {
                // Clear any doors that were around this cell
                var cell = p.First;
                possibleDoorLocs.RemoveAll(dl => dl.Cell == cell || dl.OppositeCell == cell);

                // We removed all possible doors, exit out.
                if (possibleDoorLocs.Count == 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the existing doors followed by the newly chosen ones. Candidates near existing
        /// doors are removed first. Then the first remaining candidate is taken repeatedly and its
        /// neighbours removed.
        /// </summary>
        public static List<DoorLocation> GetAutomaticBlueprintDoorLocations(Ship ship,
                                                                            PartRules part, IntVector2D partLoc, int partRot,
                                                                            int editorDoorIndex)
        {
            var existingDoors = new List<DoorLocation>(GetExistingBlueprintDoorsForHypotheticalPart(ship, part, partLoc, partRot));
            var partRect = new IntRect(partLoc, part.GetSize(partRot));

            //Get all the door positions on the inside of the ship that are valid auto door positions.
            var possibleDoorLocations = new List<DoorLocation>(GetPossibleAutoBlueprintDoorLocationsForHypotheticalPart(ship, part, partLoc, partRot, true));

            //Remove any possible door location close to existing correct doors that we find while scanning along the map from each one of them.
            foreach (DoorLocation door in existingDoors)
            {
                RemoveNearbyBlueprintDoorLocations(ship, partRect, door, part.AutoDoorMaxPathLength, possibleDoorLocations);
            }

            // The count check also avoids a modulo by zero. A negative editorDoorIndex gives a
            // negative index, so no rotation happens.
            if (possibleDoorLocations.Count > 0)
            {
                //Implement a circling index so the door location goes through 0, 1, 2, 0, 1, 2 if there's 3 doors to choose from
                int index = editorDoorIndex % possibleDoorLocations.Count;
                for (int i = 0; i < index; i++)
                {
                    // Moves the front item to the back index times. For example, [A,B,C] with
                    // editorDoorIndex 4 gives 4%3 = 1 and becomes [B,C,A], so B is tried first.
                    var f = possibleDoorLocations[0];
                    possibleDoorLocations.RemoveAt(0);
                    possibleDoorLocations.Add(f);
                }

                while (possibleDoorLocations.Count > 0)
                {
                    // Get the first door location and remove any other door locations that are near it.
                    DoorLocation doorLoc = possibleDoorLocations[0];
                    existingDoors.Add(doorLoc);

                    // Each pass must remove doorLoc itself, whose outside cell is where the search
                    // starts, or the loop would not shrink the list.
                    RemoveNearbyBlueprintDoorLocations(ship, partRect, doorLoc, part.AutoDoorMaxPathLength, possibleDoorLocations);
                }
            }

            return existingDoors;
        }
        #endregion
    }
}
