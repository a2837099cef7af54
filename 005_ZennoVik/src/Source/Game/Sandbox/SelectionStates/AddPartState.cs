/*
 * Lets the sandbox editor place one kind of part, either on a nearby player ship or in empty
 * space, where a new ship is created to hold it. Each frame the part's size is taken from the
 * editor's current rotation and a close ship is looked up. While LeftShift is held, drawing and
 * input go to an inner RemovePartState sized to the part. Otherwise the state draws a ghost of the
 * part, its prohibited cells and door markers, and on input sends add-part and add-door requests
 * through the ship's sandbox interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Utilities;
using ZennoVik.Networking;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Parts.Systems;
using Halfling;

namespace ZennoVik.Game.Sandbox.SelectionStates
{
    class AddPartState : BaseShipBuildState
    {
        /// <summary>
        /// Handles erasing while LeftShift is held; its EraserSize is reset to the part size before
        /// every use, so the size given here is only a starting value.
        /// </summary>
        private readonly RemovePartState _removePartState;
        readonly PartRules _part;


        public bool ShowRotators
        {
            get { return _part.IsRotateable; }
        }

        /// <summary>
        /// Cell rectangles already requested during the current hold of the left button, so a drag
        /// never requests a part overlapping one it already requested.
        /// </summary>
        private readonly HashSet<IntRect> _addedParts = new HashSet<IntRect>();

        public AddPartState(SandboxEditor editor, PartRules part) : base(editor)
        {
            if (editor == null) { throw new ArgumentNullException("editor"); }
            if (part == null) { throw new ArgumentNullException("part"); }

            // Parts that cannot rotate always use rotation 0, so the editor's rotation never
            // changes their size; every draw and input method applies the same rule again each
            // frame.
            var rotation = part.IsRotateable ? editor.PartRotation : 0;

            _removePartState = new RemovePartState(editor, part.GetSize(rotation));
            _part = part;
        }

        protected override void DrawUnderlay()
        {
            var partRotation = _part.IsRotateable ? _editor.PartRotation : 0;
            var partSize = _part.GetSize(partRotation);
            if (App.Keyboard.KeyIsDown(Halfling.Input.Key.LeftShift))
            {
                _removePartState.EraserSize = partSize;
                _removePartState.DrawUnderlay(null);
                return;
            }

            var ship = GetCloseShip(_worldMouseLoc, partSize);

            // Only player ships show their existing prohibited cells; the renderer switches to the
            // ship's transform so the ship-space cells line up, then restores it.
            if (ship != null && ship.IsPlayerShip)
            {
                var originalWorldTransform = App.Renderer.WorldTransform;
                App.Renderer.WorldTransform = ship.WorldTransform;
                DrawProhibitedZones(ship);
                App.Renderer.WorldTransform = originalWorldTransform;
            }
        }

        protected override void DrawOverlay()
        {
            // Check for removal drawing
            var partRotation = _part.IsRotateable ? _editor.PartRotation : 0;
            var partSize = _part.GetSize(partRotation);
            
            if (App.Keyboard.KeyIsDown(Halfling.Input.Key.LeftShift))
            {
                _removePartState.EraserSize = partSize;
                _removePartState.DrawOverlay(null);
                return;
            }

            // Check for add part
            var ship = GetCloseShip(_worldMouseLoc, partSize);

            // With no ship nearby, the ghost is drawn in world space on a rectangle centred on the
            // mouse. Since there is no ship, no door position can be valid, so only invalid
            // markers appear.
            if (ship == null)
            {
                var rect = Rect.CenteredOn(_worldMouseLoc, partSize);
                
                DrawProhibitedZones(rect.Location, IntVector2D.Zero, partRotation);
                _part.DrawOverlay(rect.Location, (float)_editor.PartDirection, partRotation, _editor.Rules.CursorPartColor, ZennoVikApp.Rules.PlayerShips.RenderLayers);
                DrawDoorLocations(rect.Location, Direction.Zero, null, IntVector2D.Zero, partRotation);
            }
            else if (ship.IsPlayerShip)
            {
                // A close ship that is not a player's gets no ghost; for a player ship the mouse
                // is converted to ship space and snapped to a part cell, so Vector2D.Zero is the
                // base location.
                var originalWorldTransform = App.Renderer.WorldTransform;
                App.Renderer.WorldTransform = ship.WorldTransform;

                var shipLoc = ship.TransformPointFromWorld(_worldMouseLoc);
                var partLoc = GetPartLoc(shipLoc, partSize);

                DrawProhibitedZones(Vector2D.Zero, partLoc, partRotation);
                _part.DrawOverlay(partLoc, (float)_editor.PartDirection, partRotation, _editor.Rules.CursorPartColor, ZennoVikApp.Rules.PlayerShips.RenderLayers);

                var sandboxInterface = _editor.GetSandboxInterfaceFor(ship);
                // A placement that the sandbox interface rejects is drawn again over the ghost, in
                // a colour that swings between two invalid colours over time, using the parts
                // overlay shader.
                if (!sandboxInterface.CanAddPart(_part, partLoc, partRotation))
                {
                    var originalBlendMode = App.Renderer.TargetBlendMode;

                    var duration = App.Clock.Time.Wave(_editor.Rules.InvalidCursorPartInterval);
                    var color = Color.Lerp(_editor.Rules.InvalidCursorPartColor1, _editor.Rules.InvalidCursorPartColor2, duration);
                    var shader = ZennoVikApp.Rules.PlayerShips.PartsOverlayShader;

                    _part.DrawOverlay(partLoc, (float)_editor.PartDirection, partRotation, color, ZennoVikApp.Rules.PlayerShips.RenderLayers, shader);
                    DrawDoorLocations(Vector2D.Zero, Direction.Zero, ship, partLoc, partRotation, color);

                    App.Renderer.TargetBlendMode = originalBlendMode;
                }
                else
                {
                    DrawDoorLocations(Vector2D.Zero, Direction.Zero, ship, partLoc, partRotation);
                }

                App.Renderer.WorldTransform = originalWorldTransform;
            }
        }

        /// <summary>
        /// Draws the doors that would be added automatically and, for walled parts only, the
        /// remaining candidate positions split into valid and invalid ones, all offset by shipLoc;
        /// overrideColor, when given, replaces every marker colour.
        /// </summary>
        void DrawDoorLocations(Vector2D shipLoc, Direction shipRot, Ship ship, IntVector2D partLoc, int partRot, Color? overrideColor = null)
        {
            var doorRules = ZennoVikApp.Rules.PlayerShips.Doors;

            var autoDoors = GetAutomaticDoorLocations(ship, _part, partLoc, partRot, _editor.AutomaticDoorIndex);
            foreach (var doorLocation in autoDoors)
            {
                doorRules.DrawOverlay(shipLoc + doorLocation.Center, (float)shipRot, doorLocation.Orientation, overrideColor ?? _editor.Rules.CursorDoorColor, ZennoVikApp.Rules.PlayerShips.RenderLayers);
            }

            if (_part.IsWalled)
            {
                // Automatic doors are filtered out so they are not drawn a second time in another
                // colour.
                var validDoors = GetPossibleAutoDoorLocations(ship, _part, partLoc, partRot, true).Where(dl => !autoDoors.Contains(dl));
                var invalidDoors = GetPossibleAutoDoorLocations(ship, _part, partLoc, partRot, false).Where(dl => !autoDoors.Contains(dl));

                foreach (var d in validDoors)
                {
                    doorRules.DrawOverlay(shipLoc + d.Center, (float)shipRot, d.Orientation, overrideColor ?? _editor.Rules.DoorLocationValidColor, ZennoVikApp.Rules.PlayerShips.RenderLayers);
                }

                foreach (var d in invalidDoors)
                {
                    doorRules.DrawOverlay(shipLoc + d.Center, (float)shipRot, d.Orientation, overrideColor ?? _editor.Rules.DoorLocationInvalidColor, ZennoVikApp.Rules.PlayerShips.RenderLayers);
                }
            }
        }

        void DrawProhibitedZones(Vector2D loc, IntVector2D partLoc, int partRot)
        {
            foreach (var p in _part.GetProhibitedCells(partLoc, partRot))
            {
                DrawProhibitedCell(loc, p);
            }
        }

        /// <summary>
        /// Draws every prohibited cell already recorded for the ship, in ship coordinates, as
        /// one-unit squares.
        /// </summary>
        void DrawProhibitedZones(Ship ship)
        {
            foreach (var p in ship.Parts.GetProhibitedCells())
            {
                DrawProhibitedCell(Vector2D.Zero, p);
            }
        }

        void DrawProhibitedCell(Vector2D loc, IntVector2D cell)
        {
            var rect = new Rect(cell + loc, Vector2D.One);
            App.Renderer.SetToMaterial(_editor.Rules.ProhibitedZoneSprite);
            var quad = new Quad(rect, _editor.Rules.ProhibitedZoneSprite);
            App.Renderer.Draw(ref quad);
        }

        protected override void Input()
        {
            var partRotation = _part.IsRotateable ? _editor.PartRotation : 0;
            var partSize = _part.GetSize(partRotation);
            
            if (App.Keyboard.KeyIsDown(Halfling.Input.Key.LeftShift))
            {
                _removePartState.EraserSize = partSize;
                _removePartState.Input(null);
                return;
            }

            var ship = GetCloseShip(_worldMouseLoc, partSize);

            // Ships not owned by the player ignore input entirely.
            if (ship != null && !ship.IsPlayerShip)
                return;

            if (ship == null)
            {
                // A ship is created only on the frame the click starts, so holding the button over
                // empty space does not create a ship every frame.
                if (!App.Mouse.ButtonWasPressed(MouseButton.Left))
                    return;

                var playerIndex = Math.Max(0, _editor.GameState.GameRoot.LocalPlayerIndex);
                // Half the size with integer division minus half in floats: a 3 by 2 part gives
                // (1, 1) - (1.5, 1) = (-0.5, 0), so only odd dimensions shift the location by half
                // a cell.
                var offset = ((Vector2D)(partSize / 2)) - ((Vector2D)partSize / 2f); // Offset an even-sized rectangle to the lower left
                ship = new Ship(ZennoVikApp.Rules.PlayerShips, "Unnamed Ship", (OwnerID)_editor.GameState.Messenger.UniqueID, playerIndex)
                {
                    Location = _worldMouseLoc + offset
                };

                // Execution continues below in the same frame and places the first part on the new
                // ship.
                _editor.GameState.GameRoot.AddShip(ship);
            }

            var shipLoc = ship.TransformPointFromWorld(_worldMouseLoc);
            var partLoc = GetPartLoc(shipLoc, partSize);
            var sandboxInterface = _editor.GetSandboxInterfaceFor(ship);

            // Adding repeats on every frame the button is held over a placeable spot, so dragging
            // paints parts.
            if (App.Mouse.ButtonIsDown(MouseButton.Left) && sandboxInterface.CanAddPart(_part, partLoc, partRotation))
            {
                // The dialog is shown and nothing is added this frame while the ship's history
                // holds destroyed parts.
                if (ship.History.HasDestroyedParts)
                {
                    _editor.ShowResetHistoryDialog(ship);
                    return;
                }

                var rect = new IntRect(partLoc, _part.GetSize(partRotation));
                if (!_addedParts.Any(r => r.IntersectsWith(rect)))
                {
                    // Doors are chosen from the ship before the part request is sent, then
                    // requested after it.
                    var doorLocations = GetAutomaticDoorLocations(ship, _part, partLoc, partRotation, _editor.AutomaticDoorIndex);

                    sandboxInterface.RequestAddPart(_part, partLoc, partRotation);
                    _addedParts.Add(rect);
                    _editor.GameState.SelectSingleShip(ship);

                    foreach (var d in doorLocations)
                    {
                        sandboxInterface.RequestAddDoor(d);
                    }
                }
            }
            else
            {
                // Releasing the button or hovering over an invalid spot clears the record, so
                // those cells can be requested again.
                _addedParts.Clear();
            }
        }

        /// <summary>
        /// Prefers doors the ship already has on the part's border. Otherwise it picks one valid
        /// automatic position by editorDoorIndex modulo the count; for example, index 5 with 3
        /// candidates picks the third. The list is empty when there are none.
        /// </summary>
        static List<DoorLocation> GetAutomaticDoorLocations(Ship ship, PartRules part, IntVector2D partLoc, int partRot, int editorDoorIndex)
        {
            var doorLocs = new List<DoorLocation>(GetExistingAllowedDoors(ship, part, partLoc, partRot));
            if (doorLocs.Count > 0)
            {
                return doorLocs;
            }

            var doors = new List<DoorLocation>(GetPossibleAutoDoorLocations(ship, part, partLoc, partRot, true));
            if (doors.Count == 0)
            {
                return doors;
            }

            var index = editorDoorIndex % doors.Count;

            return new List<DoorLocation>
            {
                doors[index]
            };
        }

        /// <summary>
        /// Yields border positions where the part allows a door on the outer cell and the ship
        /// already has a door there. That cell must also hold a part, and one side must be walled
        /// or the two must differ in being external. It yields nothing when ship is null.
        /// </summary>
        static IEnumerable<DoorLocation> GetExistingAllowedDoors(Ship ship, PartRules part, IntVector2D partLoc, int partRot)
        {
            if (ship != null)
            {
                var rect = new IntRect(partLoc, part.GetSize(partRot));
                foreach (var d in DoorsManager.GetAllDoorLocationsFor(rect))
                {
                    // Get the door cell outside the part
                    IntVector2D cell;
                    if (rect.Contains(d.Cell))
                    {
                        cell = d.OppositeCell;
                    }
                    else
                    {
                        cell = d.Cell;
                    }

                    var cellPart = ship.Parts[cell];

                    if (!part.AllowsDoorAt(cell, partLoc, partRot))
                        continue;

                    if (!ship.Doors.HasDoorAt(d))
                        continue;

                    var valid = cellPart != null && (part.IsWalled || cellPart.Rules.IsWalled || !(part.IsExternal == cellPart.Rules.IsExternal));
                    if (valid)
                        yield return d;
                }
            }
        }

        /// <summary>
        /// Yields the part-allowed border positions whose validity equals valid. A position is
        /// valid when the neighbour cell holds a part and this part auto-adds doors, or the
        /// neighbour does and has none yet. The neighbour must also allow a door on its side and
        /// pass the walled-or-external test.
        /// </summary>
        static IEnumerable<DoorLocation> GetPossibleAutoDoorLocations(Ship ship, PartRules part, IntVector2D partLoc, int partRot, bool valid)
        {
            var rect = new IntRect(partLoc, part.GetSize(partRot));
            foreach (var d in DoorsManager.GetAllDoorLocationsFor(rect))
            {
                // Get the door cell and opposite cell
                IntVector2D cell;
                IntVector2D oppCell;
                if (rect.Contains(d.Cell))
                {
                    cell = d.OppositeCell;
                    oppCell = d.Cell;
                }
                else
                {
                    cell = d.Cell;
                    oppCell = d.OppositeCell;
                }

                // With no ship, nothing is valid, so every allowed position falls in the invalid
                // set.
                var cellPart = (ship != null) ? ship.Parts[cell] : null;

                if (!part.AllowsDoorAt(cell, partLoc, partRot))
                    continue;

                var v = cellPart != null && (part.AutoAddDoor || (cellPart.Rules.AutoAddDoor && !cellPart.GetDoors().Any())) && cellPart.AllowsDoorAt(oppCell) &&
                        (part.IsWalled || cellPart.Rules.IsWalled || !(part.IsExternal == cellPart.Rules.IsExternal));

                if (v != valid)
                    continue;

                yield return d;
            }
        }
    }
}
