/*
 * Lets the player place blueprint doors. Each input pass looks for a player ship near the mouse,
 * snaps to the nearest valid door edge and, on left click, sends the add request through the base
 * class. The draw pass previews the door at that same edge. Holding Q hands both drawing and input
 * to a RemoveDoorState it owns, so the same tool also erases doors.
 */
using System;

using Halfling;
using Halfling.Input;
using Halfling.Scene.Dim2;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Game.SelectionStates {
	/// <summary>
	/// Selection state for adding blueprint doors.
	/// </summary>
	class AddDoorState : BaseShipDesignState {
		readonly RemoveDoorState _removeDoorState;

		readonly DoorRules _rules;

		public AddDoorState(GameState game, bool matchBlueprintsToPhysical, DoorRules rules) : base(game, matchBlueprintsToPhysical) {
			if(rules == null) throw new ArgumentNullException("rules");
			// The eraser gets the same flag, so removals go to the same kind of interface (sandbox
			// or regular) as additions.
			_removeDoorState = new RemoveDoorState(game, matchBlueprintsToPhysical);
			_rules = rules;
		}

		protected override void DrawOverlay() {
			// Erasing
			if(App.Keyboard.KeyIsDown(Key.Q)) {
				_removeDoorState.DrawOverlay(null);
				return;
			}

			var ship = base.GetCloseShip(_worldMouseLoc, IntVector2D.One);
			if(ship != null && ship.IsPlayerShip) {
				var blueprintDoorLoc = base.GetBlueprintDoorLocation(ship, _worldMouseLoc);
				if(blueprintDoorLoc != null) {
					// The door location is in ship-local coordinates, so the ship's transform is
					// applied for this draw. The old transform is restored so later drawing stays
					// in world space.
					var oldWorldTransform = App.Renderer.WorldTransform;
					App.Renderer.WorldTransform = ship.WorldTransform;
					_rules.DrawBlueprint(blueprintDoorLoc.Value.Center, 0, blueprintDoorLoc.Value.Orientation, Halfling.Graphics.Color.White, CanAddDoor(ship, blueprintDoorLoc.Value));
					App.Renderer.WorldTransform = oldWorldTransform;
					return;
				}
			}

			// With no usable ship or edge, the preview follows the raw mouse point and passes
			// false where the ship case passes the CanAddDoor result.
			_rules.DrawBlueprint(_worldMouseLoc, 0, DoorOrientation.Vertical, Halfling.Graphics.Color.White, false);
		}

		protected override void Input() {
			// Erasing
			if(App.Keyboard.KeyIsDown(Key.Q)) {
				// The null arguments are unused by the base Input, which still refreshes the
				// eraser's own cached mouse location before running its input.
				_removeDoorState.Input(null);
				return;
			}

			var ship = base.GetCloseShip(_worldMouseLoc, IntVector2D.One);
			if(ship == null || !ship.IsPlayerShip) return;

			if(App.Mouse.ButtonIsDown(MouseButton.Left)) {
				var blueprintDoorLoc = base.GetBlueprintDoorLocation(ship, _worldMouseLoc);
				if(blueprintDoorLoc != null) {
					if(CanAddDoor(ship, blueprintDoorLoc.Value)) {
						// In physical-matching mode, a ship whose physical state has drifted from
						// its blueprints gets the repair-or-reset dialog instead of the door.
						if(_matchPhysicalToBlueprints && !ship.PhysicalMatchesBlueprints) {
							_game.Sandbox.ShowRepairOrResetDialog(ship);
							return;
						}
						base.AddDoor(ship, blueprintDoorLoc.Value);
						_game.SelectSingleShip(ship);
					}
				}
			}
		}
	}
}
