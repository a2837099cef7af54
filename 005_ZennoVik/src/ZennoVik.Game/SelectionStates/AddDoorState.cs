/*
 * Places a door blueprint on the selected player ship, at the wall nearest the cursor, and hands
 * control to an inner RemovePartState while erase mode is on. DrawOverlay builds a trial update
 * each frame. It pulses every valid door spot, then previews the door at the snapped wall with
 * that update's cost. If no wall is near, it draws the door at the raw mouse point with the door's
 * listed cost. Input applies the same kind of update through the base TryApplyUpdate. It remembers
 * the placed locations for the current interaction, so holding the input places only one door per
 * wall.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Game.SelectionStates {
	internal class AddDoorState : BaseBuildState {
		private readonly RemovePartState _removePartState;
		private readonly DoorRules _door;
		private Time _timeSelected;
		/// <summary>
		/// Holds the walls filled during the current interaction. Input empties it on any frame
		/// where ExecuteInteraction returns false.
		/// </summary>
		private readonly HashSet<DoorLocation> _addedDoors = new HashSet<DoorLocation>();

		public AddDoorState (GameRoot game, IBuildModeProvider buildModeProvider, DoorRules door) :
			base(game, buildModeProvider) {
			#region Contract
			if (door == null) throw new ArgumentNullException(nameof(door));
			#endregion
			_removePartState = new RemovePartState(game, buildModeProvider);
			_door = door;
		}

		public override void OnSelected () {
			// Restarts the colour wave in DrawValidDoorLocations from zero each time this state is
			// selected.
			_timeSelected = App.Clock.Time;
		}

		public override void DrawOverlay () {
			if (Inputs.EraseMode) _removePartState.DrawOverlay();
			else {
				var ship = _game.PlayerInput.SingleSelectedShip;
				if (ship?.IsPlayerShip == true) {
					this.DrawValidDoorLocations(ship);
					var doorLoc = this.GetBlueprintDoorLocation(ship, _game.WorldMouseLoc);
					if (doorLoc != null) {
						// Door locations are in ship space, so the preview is drawn under the
						// ship's world transform.
						using (App.Graphics.PushTransform(ship.WorldTransform)) {
							using (var sui = ShipUpdateInfo.Alloc()) {
								// On success the cost shown is the trial update's cost (physical
								// or blueprint, per GetCost); on failure it is the door's own
								// listed cost.
								if (sui.TryAddBlueprintDoor(ship, _door, doorLoc.Value, !this.IsEditingBlueprints, Settings.BuildAllowOverwrite)) {
									_door.DrawBlueprint(doorLoc.Value.Center, 0.0f, doorLoc.Value.Orientation, Color.White, true);
									this.DrawCostTextUnderCursor(this.GetCost(sui));
								}
								else {
									_door.DrawBlueprint(doorLoc.Value.Center, 0.0f, doorLoc.Value.Orientation, Color.White);
									this.DrawCostTextUnderCursor(_door.Cost);
								}
							}
						}
						return;
					}
				}
				// Reached when no player ship is singly selected or no wall is close enough; the
				// door is drawn vertically at the raw mouse point.
				_door.DrawBlueprint(_game.WorldMouseLoc, 0.0f, DoorOrientation.Vertical, Color.White);
				this.DrawCostTextUnderCursor(_door.Cost);
			}
		}

		public override void Input () {
			// ExecuteInteraction is evaluated again below in the same frame, so a replaced
			// delegate must give the same answer for repeated calls within one frame.
			if (!this.ExecuteInteraction()) _addedDoors.Clear();
			if (Inputs.EraseMode) {
				_removePartState.Input();
			}
			else {
				// While not erasing, the remove state is deselected every frame.
				_removePartState.OnDeselected();
				Ship ship = _game.PlayerInput.SingleSelectedShip;
				if (ship?.IsPlayerShip == true) {
					if (this.ExecuteInteraction()) {
						using (var sui = ShipUpdateInfo.Alloc()) {
							DoorLocation? doorLoc = this.GetBlueprintDoorLocation(ship, _game.WorldMouseLoc);
							// Skips walls already filled during this interaction. The error sound
							// plays only when the add fails and nothing has been placed yet, so
							// dragging over bad walls after a success stays silent.
							if (doorLoc != null && !_addedDoors.Contains(doorLoc.Value) && sui.TryAddBlueprintDoor(ship, _door, doorLoc.Value, !this.IsEditingBlueprints, Settings.BuildAllowOverwrite)) {
								// The location is recorded only if the update was actually
								// applied; its center is converted to world space for the floating
								// cost text.
								if (this.TryApplyUpdate(ship, sui, ship.TransformPointToWorld(doorLoc.Value.Center))) _addedDoors.Add(doorLoc.Value);
							}
							else if (_addedDoors.Count == 0) this.PlayErrorSound();
						}
					}
				}
			}
		}

		private void DrawValidDoorLocations (Ship ship) {
			using (App.Graphics.PushTransform(ship.WorldTransform)) {
				foreach (DoorLocation doorLoc in ship.BlueprintDoors.GetAllValidDoorLocations()) {
					// The colour blends the two rule colours by Mathx.Wave of the time since
					// OnSelected and the rule interval, so every spot pulses in step.
					Color color = Color.Lerp(this.Rules.LegalDoorLocationColor1, this.Rules.LegalDoorLocationColor2, Mathx.Wave(App.Clock.Time - _timeSelected, this.Rules.LegalDoorLocationInterval));
					// Valid spots are drawn with the ship's default door rules rather than the
					// door being placed.
					ship.Rules.DefaultDoor.DrawBlueprint(doorLoc.Center, 0.0f, doorLoc.Orientation, color, true);
				}
			}
		}
	}
}
