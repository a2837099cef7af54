/*
 * Abstract base for ship-design tools. It turns ISelectionState calls into parameterless virtual
 * hooks and caches the mouse's world position in Input before the subclass hook runs. It offers
 * geometry helpers that find the target ship, snap points to cells and pick door edges. Its
 * request methods send each check and edit either to the sandbox interface (always with
 * matchPhysical true) or to the regular ship interface, depending on _matchPhysicalToBlueprints.
 */
using System;
using System.Linq;

using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Renderers;
using Halfling.Input;
using Halfling.Scene.Dim2;
using Halfling.Scene.Nodes;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Pathing;

namespace ZennoVik.Game.SelectionStates {
	/// <summary>
	/// A state for ship design analogous to selection states.
	/// </summary>
	abstract class BaseShipDesignState : Gui.ISelectionState {
		protected readonly GameState _game;

		/// <summary>
		/// Chooses both which ships GetCloseShip searches (physical or blueprint) and which
		/// interface every request method uses.
		/// </summary>
		protected readonly bool _matchPhysicalToBlueprints;

		/// <summary>
		/// Written only by Input(InputEventArgs). The draw hooks read whatever the latest input
		/// pass stored.
		/// </summary>
		protected Vector2D _worldMouseLoc;

		protected BaseShipDesignState(GameState game, bool matchPhysicalToBlueprints) {
			if(game == null) throw new ArgumentNullException("game");
			_game = game;
			_matchPhysicalToBlueprints = matchPhysicalToBlueprints;
		}

		#region ISelectionState Members

		public void DrawUnderlay(DrawEventArgs e) {
			DrawUnderlay();
		}

		public void DrawOverlay(DrawEventArgs e) {
			DrawOverlay();
		}

		public void Input(InputEventArgs e) {
			// The mouse is enabled only long enough to read its location, then disabled again.
			App.Mouse.Enable();
			_worldMouseLoc = _game.Viewport.TransformScreenPointToWorld((Vector2D)App.Mouse.Location);
			App.Mouse.Disable();

			if(App.Mouse.IsDisabled) return;
			Input();
		}

		#endregion

		#region Virtual Methods

		protected virtual void DrawUnderlay() { }

		protected virtual void DrawOverlay() { }

		protected virtual void Input() { }

		#endregion

		#region General Utility Methods

		/// <summary>
		/// Finds a (sandbox) ship touching the rect represented by the provided world point and part size.
		/// </summary>
		protected Ship GetCloseShip(Vector2D worldPoint, IntVector2D partSize) {
			// The rect is one unit larger than the part in each dimension. For a 1x1 part it is
			// 2x2 around the point, so a ship within one unit of the point on each axis is found.
			var shipRect = new Rect {
				Size = (Vector2D)(partSize + IntVector2D.One),
				Center = worldPoint
			};

			// Takes the first hit only. With no hit, it falls back to the single selected ship,
			// which may itself be null.
			var ship = _matchPhysicalToBlueprints ? _game.GameRoot.FindShipsIntersectingWith(shipRect).FirstOrDefault() : _game.GameRoot.FindBlueprintsIntersectingWith(shipRect).FirstOrDefault();
			return ship ?? _game.GetSingleSelectedShip();
		}

		/// <summary>
		/// Gets the location that a part of the given size would occupy at the given ship point.
		/// </summary>
		protected IntVector2D GetPartLoc(Vector2D shipPoint, IntVector2D partSize) {
			// This centers a part of the given size on the point. For a 3-wide part at x = 5.0, x
			// becomes 5 - 1.5 + 0.5 = 4.0 before conversion to a cell. For a 1x1 part the shift is
			// zero.
			var relPos = shipPoint;
			relPos.X += -partSize.X / 2f + 0.5f;
			relPos.Y += -partSize.Y / 2f + 0.5f;
			return Ship.GetCellFromShipLoc(relPos);
		}

		/// <summary>
		/// Gets the combination of door location and orientation which is closest to the given point, and which would work with the occupants on the given ship.
		/// Assumes a 1x1 size.
		/// </summary>
		protected DoorLocation? GetBlueprintDoorLocation(Ship ship, Vector2D worldPoint) {
			if(ship == null) throw new ArgumentNullException("ship");
			var localPoint = ship.TransformPointFromWorld(worldPoint);
			var partLoc = GetPartLoc(localPoint, IntVector2D.One);

			// There are four candidate edges of the cell under the point: one of each orientation
			// at the cell itself, a horizontal one at the cell one step up in Y, and a vertical
			// one at the cell one step up in X.
			var doorBottom = new DoorLocation(partLoc, DoorOrientation.Horizontal);
			var doorTop = new DoorLocation(partLoc, DoorOrientation.Vertical);
			var doorLeft = new DoorLocation(partLoc + new IntVector2D(0, 1), DoorOrientation.Horizontal);
			var doorRight = new DoorLocation(partLoc + new IntVector2D(1, 0), DoorOrientation.Vertical);

			return GetClosestValidBlueprintDoorLoc(ship, localPoint, doorBottom, doorTop, doorLeft, doorRight);
		}

		/// <summary>
		/// Gets one of the provided door locations which would connect cells which are occupied or external on the provided ship. Prefers a provided door closer to the provided point.
		/// </summary>
		static DoorLocation? GetClosestValidBlueprintDoorLoc(Ship ship, Vector2D shipPoint, params DoorLocation[] doors) {
			// Starting at float.MaxValue lets the first valid candidate win. Because the test is
			// strict, ties keep the earlier candidate, and null is returned when none are valid.
			DoorLocation? closestDoor = null;
			float closestDist = float.MaxValue;

			for(int i = 0; i < doors.Length; i++) {
				var door = doors[i];
				var partAtCell = ship.BlueprintParts[door.Cell];
				var partAtOppCell = ship.BlueprintParts[door.OppositeCell];

				// Don't allow nullspace door
				if(partAtCell == null && partAtOppCell == null) continue;
				// Prevent same-part subdivision
				if(partAtCell == partAtOppCell) continue;
				// When neither side is walled, a door is allowed only if exactly one side is empty
				// or external. For example, an internal part next to empty space passes, while two
				// internal parts do not. If either side is walled, this test is skipped.
				if((partAtCell == null || !partAtCell.Rules.IsWalled) && (partAtOppCell == null || !partAtOppCell.Rules.IsWalled)) {
					// Ensure that two cells are connected somehow
					if((partAtCell == null || partAtCell.Rules.IsExternal) == (partAtOppCell == null || partAtOppCell.Rules.IsExternal)) continue;
				}
				// Squared distance ranks candidates the same way as true distance.
				var doorDist = shipPoint.DistanceSquaredTo(door.Center);

				if(doorDist < closestDist) {
					closestDoor = door;
					closestDist = doorDist;
				}
			}

			return closestDoor;
		}

		#endregion

		#region Specific Drawing Methods

		/// <summary>
		/// Selects a material and draws the provided rect as an erase rect.
		/// </summary>
		protected void DrawEraseRect(Rect rect) {
			// Draws a filled quad in the rules' remove colors, then its four edges and both
			// diagonals, which gives a crossed-out box.
			var rectFillColor = _game.Rules.Blueprints.RemovePartColor;
			var rectLineColor = _game.Rules.Blueprints.RemovePartLineColor;

			App.Renderer.SetToMaterial(null);
			var quad = new Quad(rect, rectFillColor);
			App.Renderer.Draw(ref quad);

			var seg = new Seg(rect.LeftSegment, rectLineColor);
			App.Renderer.Draw(ref seg);
			seg = new Seg(rect.TopSegment, rectLineColor);
			App.Renderer.Draw(ref seg);
			seg = new Seg(rect.RightSegment, rectLineColor);
			App.Renderer.Draw(ref seg);
			seg = new Seg(rect.BottomSegment, rectLineColor);
			App.Renderer.Draw(ref seg);
			seg = new Seg(new Segment(rect.TopLeft, rect.BottomRight), rectLineColor);
			App.Renderer.Draw(ref seg);
			seg = new Seg(new Segment(rect.TopRight, rect.BottomLeft), rectLineColor);
			App.Renderer.Draw(ref seg);
		}

		#endregion

		#region Request Methods

		/// <summary>
		/// The Can* helpers only check the local ship state for previews. In sandbox mode, the RPC
		/// handler on the owner runs the same check again before changing anything.
		/// </summary>
		protected bool CanAddPart(Ship ship, PartRules part, IntVector2D loc, int rot, bool allowOverwrite) {
			if(_matchPhysicalToBlueprints) {
				return _game.Sandbox.GetSandboxInterfaceFor(ship).CanAddBlueprintPart(part, loc, rot, allowOverwrite);
			} else {
				return _game.GetShipInterfaceFor(ship).CanAddBlueprintPart(part, loc, rot, allowOverwrite);
			}
		}

		/// <summary>
		/// In sandbox mode, the edit goes by RPC to the ship's owner. The owner brackets the change
		/// with undo separators and may pause if the ship becomes discontiguous.
		/// </summary>
		protected void AddPart(Ship ship, PartRules part, IntVector2D loc, int rot, bool overwriteExisting) {
			if(_matchPhysicalToBlueprints) {
				_game.Sandbox.GetSandboxInterfaceFor(ship).RequestAddBlueprintPart(part, loc, rot, overwriteExisting, true);
			} else {
				_game.GetShipInterfaceFor(ship).RequestAddBlueprintPart(part, loc, rot, overwriteExisting);
			}
		}

		protected bool CanRemovePart(Ship ship, IntVector2D loc) {
			if(_matchPhysicalToBlueprints) {
				return _game.Sandbox.GetSandboxInterfaceFor(ship).CanRemoveBlueprintPart(loc);
			} else {
				return _game.GetShipInterfaceFor(ship).CanRemoveBlueprintPart(loc);
			}
		}

		protected void RemovePart(Ship ship, IntVector2D loc) {
			if(_matchPhysicalToBlueprints) {
				_game.Sandbox.GetSandboxInterfaceFor(ship).RequestRemoveBlueprintPart(loc, true);
			} else {
				_game.GetShipInterfaceFor(ship).RequestRemoveBlueprintPart(loc);
			}
		}

		/// <summary>
		/// In sandbox mode this is true if any cell in the rect holds a part, not only if all of
		/// them do.
		/// </summary>
		protected bool CanRemoveParts(Ship ship, IntRect partRect) {
			if(_matchPhysicalToBlueprints) {
				return _game.Sandbox.GetSandboxInterfaceFor(ship).CanRemoveBlueprintParts(partRect);
			} else {
				return _game.GetShipInterfaceFor(ship).CanRemoveBlueprintParts(partRect);
			}
		}

		protected void RemoveParts(Ship ship, IntRect rect) {
			if(_matchPhysicalToBlueprints) {
				_game.Sandbox.GetSandboxInterfaceFor(ship).RequestRemoveBlueprintParts(rect, true);
			} else {
				_game.GetShipInterfaceFor(ship).RequestRemoveBlueprintParts(rect);
			}
		}

		protected bool CanAddDoor(Ship ship, DoorLocation doorLoc) {
			if(_matchPhysicalToBlueprints) {
				return _game.Sandbox.GetSandboxInterfaceFor(ship).CanAddBlueprintDoor(doorLoc);
			} else {
				return _game.GetShipInterfaceFor(ship).CanAddBlueprintDoor(doorLoc);
			}
		}

		protected void AddDoor(Ship ship, DoorLocation doorLoc) {
			if(_matchPhysicalToBlueprints) {
				_game.Sandbox.GetSandboxInterfaceFor(ship).RequestAddBlueprintDoor(doorLoc, true);
			} else {
				_game.GetShipInterfaceFor(ship).RequestAddBlueprintDoor(doorLoc);
			}
		}

		protected bool CanRemoveDoor(Ship ship, DoorLocation doorLoc) {
			if(_matchPhysicalToBlueprints) {
				return _game.Sandbox.GetSandboxInterfaceFor(ship).CanRemoveBlueprintDoor(doorLoc);
			} else {
				return _game.GetShipInterfaceFor(ship).CanRemoveBlueprintDoor(doorLoc);
			}
		}

		protected void RemoveDoor(Ship ship, DoorLocation doorLoc) {
			if(_matchPhysicalToBlueprints) {
				_game.Sandbox.GetSandboxInterfaceFor(ship).RequestRemoveBlueprintDoor(doorLoc, true);
			} else {
				_game.GetShipInterfaceFor(ship).RequestRemoveBlueprintDoor(doorLoc);
			}
		}

		#endregion
	}
}
