/*
 * Lets a player design or edit a ship's blueprint by placing and removing parts and doors, for
 * design states that derive from this class. Derived states first use GetCloseShip, GetPartLoc and
 * GetBlueprintDoorLocation to turn a world point into a ship, a cell or a door edge, and the Can*
 * checks to test a placement. They then call the add and remove methods. Each edit is bracketed by
 * undo separators and shows the change in the construction bill as floating text. The
 * _matchPhysicalToBlueprints flag set at construction is passed to every create and remove call,
 * and it also decides whether ships are found by hit-testing and whether a non-contiguous ship
 * pauses the game.
 */
namespace ZennoVik.Game.SelectionStates
{
    using Halfling;
    using Halfling.Geometry;
    using ZennoVik.Ships;
    using ZennoVik.Ships.Blueprints;
    using ZennoVik.Ships.Parts;
    using ZennoVik.Ships.Parts.Doors;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    //--------------------------

    internal abstract class BaseShipDesignState : BaseSelectionState {
        /// <summary>
        /// Fixed per instance; switches both ship lookup and the pause-if-not-contiguous check
        /// after part edits.
        /// </summary>
        protected readonly bool _matchPhysicalToBlueprints;

        public BlueprintGuiRules Rules {
            get {
                return _game.Rules.GameGui.Blueprints;
            }
        }

        protected BaseShipDesignState(GameState game, bool matchPhysicalToBlueprints)
            : base(game)
        {
            if (game == null) {
                throw new ArgumentNullException("game");
            }
            _matchPhysicalToBlueprints = matchPhysicalToBlueprints;
        }

        /// <summary>
        /// The search box is centred on the point and is one cell larger than the part on each
        /// axis, so a 2x3 part searches a 3x4 box. It falls back to the single selected ship when
        /// hit-testing is off or nothing intersects.
        /// </summary>
        protected Ship GetCloseShip(Vector2D worldPoint, IntVector2D partSize) {
            Rect searchRect = new Rect() {
                Size = (Vector2D)(partSize + IntVector2D.One),
                Center = worldPoint,
            };
            Ship ship = null;
            if (_matchPhysicalToBlueprints) {
                ship = _game.GameRoot.FindShipsIntersectingWith(searchRect).FirstOrDefault();
            }
            if (ship == null) {
                ship = _game.GetSingleSelectedShip();
            }
            return ship;
        }

        /// <summary>
        /// Converts a part's centre point into the cell used as its location by shifting by half
        /// the part size less half a cell. For a 3x1 part at x=5.0 the lookup is at x=4.0, and a
        /// 1x1 part is not shifted.
        /// </summary>
        protected IntVector2D GetPartLoc(Vector2D shipPoint, IntVector2D partSize) {
            Vector2D tryLoc = shipPoint;
            tryLoc.X += -partSize.X / 2f + 0.5f;
            tryLoc.Y += -partSize.Y / 2f + 0.5f;
            return Ship.GetCellFromShipLoc(tryLoc);
        }

        /// <summary>
        /// Builds four candidate edges from the cell under the point: the cell's own horizontal and
        /// vertical door positions, plus a horizontal one on the cell at +1 Y and a vertical one on
        /// the cell at +1 X. The result is null when none qualifies.
        /// </summary>
        protected DoorLocation? GetBlueprintDoorLocation(Ship ship, Vector2D worldPoint) {
            if (ship == null) {
                throw new ArgumentNullException("ship");
            }
            Vector2D shipPoint = ship.TransformPointFromWorld(worldPoint);
            IntVector2D blueCell = GetPartLoc(shipPoint, IntVector2D.One);
            DoorLocation doorLocVert = new DoorLocation(blueCell, DoorOrientation.Horizontal);
            DoorLocation doorLocHori = new DoorLocation(blueCell, DoorOrientation.Vertical);
            DoorLocation doorLocHori2 = new DoorLocation(blueCell + new IntVector2D(0, 1), DoorOrientation.Horizontal);
            DoorLocation doorLocVert2 = new DoorLocation(blueCell + new IntVector2D(1, 0), DoorOrientation.Vertical);
            return GetClosestValidBlueprintDoorLoc(ship, shipPoint, doorLocVert, doorLocHori, doorLocHori2, doorLocVert2);
        }

        /// <summary>
        /// Only accepts candidates whose centre is strictly within 0.3 units of the point, compared
        /// as squared distances (0.09). On equal distance the earlier candidate in the list wins.
        /// </summary>
        private static DoorLocation? GetClosestValidBlueprintDoorLoc(Ship ship, Vector2D shipPoint, params DoorLocation[] doors) {
            DoorLocation? closest = null;
            float shortestDistanceSquared = 0.3f * 0.3f;
            for (int i = 0; i < doors.Length; i++) {
                DoorLocation door = doors[i];
                BlueprintPart hereBlueprint = ship.BlueprintParts[door.Cell, PartRectType.Normal];
                BlueprintPart nextBlueprint = ship.BlueprintParts[door.OppositeCell, PartRectType.Normal];
                // An edge with no part on either side cannot hold a door.
                if (hereBlueprint == null && nextBlueprint == null) {
                    continue;
                }
                // Both sides belong to the same part, so the edge is inside one part.
                if (hereBlueprint == nextBlueprint) {
                    continue;
                }
                // Skips edges where neither side is walled and both sides have the same external
                // status, with an empty side counting as external. A door therefore needs a wall
                // on at least one side, or must join an external side to an internal one.
                if ((hereBlueprint == null || !hereBlueprint.Rules.IsWalled)
                    && (nextBlueprint == null || !nextBlueprint.Rules.IsWalled)
                    && (hereBlueprint == null || hereBlueprint.Rules.IsExternal)
                    == (nextBlueprint == null || nextBlueprint.Rules.IsExternal)) {
                    continue;
                }
                float distanceSquared = shipPoint.DistanceSquaredTo(door.Center);
                if (distanceSquared < shortestDistanceSquared) {
                    closest = door;
                    shortestDistanceSquared = distanceSquared;
                }
            }
            return closest;
        }

        protected bool CanAddPart(Ship ship, PartRules part, IntVector2D loc, int rot, BlueprintPartsManager.AllowOverwriteMode allowOverwrite) {
            return ship.BlueprintParts.IsNewPartValid(part, loc, rot, allowOverwrite, false);
        }

        protected void AddPart(Ship ship, PartRules part, IntVector2D loc, int rot, bool overwriteExisting, IEnumerable<DoorLocation> autoDoors) {
            // The bill total is sampled before any change so the difference shown afterwards
            // covers removals, refills, the new part and auto doors together.
            int oldConstructionTotal = ship.GetConstructionBill(Ship.ConstructionFlags.Default).TotalCostOrRefund;
            ship.BlueprintHistory.PushUndoSeparator();
            if (overwriteExisting) {
                IntRect rect = part.GetRect(loc, rot);
                HashSet<IntVector2D> relevant = GetOverwriteCellsToRemove(part, loc, rot);
                foreach (IntVector2D cell in relevant) {
                    // Cells inside the new part's rect are matched against existing parts' normal
                    // rects, and the remaining cells against their prohibited rects.
                    BlueprintPart killMe = ship.BlueprintParts[cell, rect.Contains(cell) ? PartRectType.Normal : PartRectType.Prohibited];
                    if (killMe != null) {
                        ship.BlueprintParts.RemoveBlueprintPart(killMe, true, _matchPhysicalToBlueprints);
                         // need to refund the empty space that would have been left behind
                        foreach (IntVector2D refundCell in killMe.PhysicalRect) {
                            // Cells of the removed part outside the overwritten area are refilled
                            // with the ship's default part at rotation 0, so only the covered
                            // cells are actually cleared.
                            if (!relevant.Contains(refundCell)) {
                                ship.BlueprintParts.CreateBlueprintPart(ship.Rules.DefaultPart, refundCell, 0, true, _matchPhysicalToBlueprints);
                            }
                        }
                    }
                }
            }
            var newPart = ship.BlueprintParts.CreateBlueprintPart(part, loc, rot, true, _matchPhysicalToBlueprints);
            // Auto doors always use the ship's default door type, whatever door the caller might
            // pick elsewhere.
            if (autoDoors != null) {
                foreach (DoorLocation door in autoDoors) {
                    ship.BlueprintDoors.CreateBlueprintDoor(ship.Rules.DefaultDoor, door, true, _matchPhysicalToBlueprints);
                }
            }
            ship.BlueprintHistory.PushUndoSeparator();
            if (_matchPhysicalToBlueprints) {
                _game.GameRoot.PauseIfNotContiguous(ship);
            }
            int newConstructionTotal = ship.GetConstructionBill(Ship.ConstructionFlags.Default).TotalCostOrRefund;
            // Example: a total of 100 before and 130 after gives +30, shown at the new part's
            // world centre.
            int constructionDiff = newConstructionTotal - oldConstructionTotal;
            CreateFloatingCostText(constructionDiff, newPart.WorldCenter);
        }

        private static HashSet<IntVector2D> GetOverwriteCellsToRemove(PartRules part, IntVector2D loc, int rot) {
            HashSet<IntVector2D> relevant = new HashSet<IntVector2D>();
            foreach (IntVector2D cell in part.GetRect(loc, rot)) {
                relevant.Add(cell);
            }
            foreach (IntVector2D cell in part.GetProhibitedCells(loc, rot)) {
                relevant.Add(cell);
            }
            return relevant;
        }

        protected void RemovePart(Ship ship, IntVector2D loc) {
            int oldConstructionTotal = ship.GetConstructionBill(Ship.ConstructionFlags.Default).TotalCostOrRefund;
            // No check is made that a part exists at loc; the caller must ensure one does.
            BlueprintPart part = ship.BlueprintParts[loc, PartRectType.Normal];
            // The world centre is read before removal and then used for the cost text.
            Vector2D center = part.WorldCenter;
            ship.BlueprintHistory.PushUndoSeparator();
            ship.BlueprintParts.RemoveBlueprintPart(part, true, _matchPhysicalToBlueprints);
            ship.BlueprintHistory.PushUndoSeparator();
            if (_matchPhysicalToBlueprints) {
                _game.GameRoot.PauseIfNotContiguous(ship);
            }
            int newConstructionTotal = ship.GetConstructionBill(Ship.ConstructionFlags.Default).TotalCostOrRefund;
            int constructionDiff = newConstructionTotal - oldConstructionTotal;
            CreateFloatingCostText(constructionDiff, center);
        }

        protected void RemoveParts(Ship ship, IntRect rect) {
            int oldConstructionTotal = ship.GetConstructionBill(Ship.ConstructionFlags.Default).TotalCostOrRefund;
            ship.BlueprintHistory.PushUndoSeparator();
            // Each cell is tested separately, so a part is removed if any of its normal cells lies
            // in the rectangle.
            foreach (IntVector2D cell in rect) {
                if (ship.BlueprintParts.HasPartAt(cell, PartRectType.Normal)) {
                    BlueprintPart part = ship.BlueprintParts[cell, PartRectType.Normal];
                    ship.BlueprintParts.RemoveBlueprintPart(part, true, _matchPhysicalToBlueprints);
                }
            }
            ship.BlueprintHistory.PushUndoSeparator();
            if (_matchPhysicalToBlueprints) {
                _game.GameRoot.PauseIfNotContiguous(ship);
            }
            int newConstructionTotal = ship.GetConstructionBill(Ship.ConstructionFlags.Default).TotalCostOrRefund;
            int constructionDiff = newConstructionTotal - oldConstructionTotal;
            // The cost text is placed at the rectangle's centre, converted from ship space to
            // world space.
            CreateFloatingCostText(constructionDiff, ship.TransformPointToWorld(((Rect)rect).Center));
        }

        protected bool CanAddDoor(Ship ship, DoorLocation doorLoc, bool allowOverwrite) {
            return ship.BlueprintDoors.CanAddDoorAt(doorLoc, allowOverwrite);
        }

        protected void AddDoor(Ship ship, DoorRules door, DoorLocation doorLoc, bool overwriteExisting) {
            int oldConstructionTotal = ship.GetConstructionBill(Ship.ConstructionFlags.Default).TotalCostOrRefund;
            ship.BlueprintHistory.PushUndoSeparator();
            // With overwrite set, an existing door at the location is removed first. Without it,
            // creation goes ahead over whatever is there. Door edits never trigger the contiguity
            // pause.
            if (overwriteExisting && ship.BlueprintDoors.HasDoorAt(doorLoc)) {
                ship.BlueprintDoors.RemoveBlueprintDoor(ship.BlueprintDoors[doorLoc], true, _matchPhysicalToBlueprints);
            }
            ship.BlueprintDoors.CreateBlueprintDoor(door, doorLoc, true, _matchPhysicalToBlueprints);
            ship.BlueprintHistory.PushUndoSeparator();
            int newConstructionTotal = ship.GetConstructionBill(Ship.ConstructionFlags.Default).TotalCostOrRefund;
            int constructionDiff = newConstructionTotal - oldConstructionTotal;
            CreateFloatingCostText(constructionDiff, ship.TransformPointToWorld(doorLoc.Center));
        }

        protected void RemoveDoor(Ship ship, DoorLocation doorLoc) {
            int oldConstructionTotal = ship.GetConstructionBill(Ship.ConstructionFlags.Default).TotalCostOrRefund;
            ship.BlueprintHistory.PushUndoSeparator();
            // The door is looked up without an existence check, so callers should confirm a door
            // is there.
            ship.BlueprintDoors.RemoveBlueprintDoor(ship.BlueprintDoors[doorLoc], true, _matchPhysicalToBlueprints);
            ship.BlueprintHistory.PushUndoSeparator();
            int newConstructionTotal = ship.GetConstructionBill(Ship.ConstructionFlags.Default).TotalCostOrRefund;
            int constructionDiff = newConstructionTotal - oldConstructionTotal;
            CreateFloatingCostText(constructionDiff, ship.TransformPointToWorld(doorLoc.Center));
        }
    }
}
