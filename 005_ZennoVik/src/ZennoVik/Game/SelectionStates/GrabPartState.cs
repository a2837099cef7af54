/*
 * Lets the player pick up a door or part from the selected player ship and hold it as a new
 * placement tool. While nothing is held, it highlights the door under the cursor, or else the
 * part, and shows the cost of removing it. A press removes the item through TryApplyUpdate, unless
 * GrabDontDelete is held, and grabs it only if that succeeded. Grabbing installs an AddDoorState
 * or AddPartState as GrabbedState, which then receives all drawing and input, with an
 * ExecuteInteraction that places on release only after a drag. When the held state reports a
 * successful placement through Executed, the grab is dropped unless GrabDontClear is held.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using ZennoVik.Game.Gui;
using ZennoVik.Ships;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Parts.Weapons;

namespace ZennoVik.Game.SelectionStates {
	internal class GrabPartState : BaseBuildState {
		private readonly bool _clearOnEscape;
		/// <summary>
		/// Rotators, escape handling and HUD text follow the held state when one exists.
		/// </summary>
		public override bool ShowRotators => this.GrabbedState?.ShowRotators ?? false;

		public override bool ClearOnEscape => this.GrabbedState?.ClearOnEscape ?? _clearOnEscape;
		public bool ShowTrashcan => this.GrabbedState != null;

		public override string HudInfo => GrabbedState?.HudInfo;

		public BaseBuildState GrabbedState {
			get {
				return p_grabbedState;
			}
			// Swapping deselects and unsubscribes the old state before selecting and subscribing
			// the new one; assigning the same value does nothing, so OnSelected is not fired
			// twice.
			set {
				if (value != p_grabbedState) {
					if (p_grabbedState != null) {
						p_grabbedState.OnDeselected();
						p_grabbedState.Executed -= this.OnGrabStateExecuted;
					}
					p_grabbedState = value;
					if (p_grabbedState != null) {
						p_grabbedState.OnSelected();
						p_grabbedState.Executed += this.OnGrabStateExecuted;
					}
				}
			}
		}

		private BaseBuildState p_grabbedState;

		public GrabPartState (GameRoot game, IBuildModeProvider buildModeProvider, bool clearOnEscape) :
			base(game, buildModeProvider) {
			_clearOnEscape = clearOnEscape;
		}

		public override void OnDeselected () {
			// Clearing the held state also deselects it and detaches the Executed handler.
			this.GrabbedState = null;
		}

		public override void DrawUnderlay () {
			GrabbedState?.DrawUnderlay();
		}

		public override void DrawOverlay () {
			if (this.GrabbedState != null) this.GrabbedState.DrawOverlay();
			else {
				Ship ship = _game.PlayerInput.SingleSelectedShip;
				if (ship?.IsPlayerShip == true) {
					using (App.Graphics.PushTransform(ship.WorldTransform)) {
						// Doors
						BlueprintDoor door = ship.BlueprintDoors.GetDoorUnderWorldPoint(_game.WorldMouseLoc);
						// Doors take priority over parts; when a door is hovered, the part check
						// is skipped by returning.
						if (door != null) {
							Rect rect = Rect.CenteredOn(door.Location.Center, door.Rules.GetDoorSize(door.Location.Orientation));
							this.DrawRect(rect, this.Rules.GrabPartLineColor, this.Rules.GrabPartColor);
							using (ShipUpdateInfo sui = ShipUpdateInfo.Alloc()) {
								// The removal is built in a throwaway update only to price it and
								// is never applied.
								sui.RemoveBlueprintDoor(door, !this.IsEditingBlueprints);
								int cost = this.GetCost(sui);
								this.DrawCostTextUnderCursor(cost);
							}
							return;
						}

						// Parts
						var partLoc = this.GetPartLoc(ship.TransformPointFromWorld(_game.WorldMouseLoc), IntVector2D.One);
						BlueprintPart part = ship.BlueprintParts[partLoc, PartRectType.Selection];
						if (part != null) {
							this.DrawRect(part.SelectionRect, this.Rules.GrabPartLineColor, this.Rules.GrabPartColor);
							using (ShipUpdateInfo sui = ShipUpdateInfo.Alloc()) {
								sui.TryRemoveBlueprintPart(part, !this.IsEditingBlueprints, true);
								int cost = this.GetCost(sui);
								this.DrawCostTextUnderCursor(cost);
							}
						}
					}
				}
			}
		}

		public override void Input () {
			if (this.GrabbedState != null) this.GrabbedState.Input();
			else {
				App.Window.Cursors.CurrentCursor = this.Rules.GrabPartCursor;
				Ship ship = _game.PlayerInput.SingleSelectedShip;
				if (ship?.IsPlayerShip == true) {
					BlueprintDoor door = ship.BlueprintDoors.GetDoorUnderWorldPoint(_game.WorldMouseLoc);
					var shipPoint = ship.TransformPointFromWorld(_game.WorldMouseLoc);
					var partLoc = this.GetPartLoc(shipPoint, IntVector2D.One);
					// The part lookup is skipped when a door is under the cursor, so only one of
					// the two can be grabbed or given a tooltip.
					BlueprintPart part = door == null ? ship.BlueprintParts[partLoc, PartRectType.Selection] : null;
					if (Settings.PartToolTips) {
						_game.Gui.GameObjectForToolTip = (IGameObjectToolTip)door ?? part;
					}

					if (Inputs.ExecuteSelectionState.WasPressed) {
						if (door != null && door.Rules.IsBuildable) {
							bool allowSwitch = true;
							if (!Inputs.GrabDontDelete) { //Unless we are grabbing for overwriting purposes...
                                using (var sui = ShipUpdateInfo.Alloc()) {
									sui.RemoveBlueprintDoor(door, !this.IsEditingBlueprints);
									// If the removal is refused, as when illegal or unaffordable,
									// nothing is grabbed.
									allowSwitch = this.TryApplyUpdate(ship, sui, door.WorldCenter);
								}
							}
							if (allowSwitch) {
								this.GrabbedState = new AddDoorState(_game, _buildModeProvider, door.Rules);
								this.GrabbedState.ExecuteInteraction = this.GetGrabbedStateExecuteInteraction(ship);
							}
						}
						else if (part != null && part.Rules.IsBuildable) {
							bool allowSwitch = true;
							if (!Inputs.GrabDontDelete) {
								using (var sui = ShipUpdateInfo.Alloc()) {
									// A part that cannot be removed is flashed and the error sound
									// plays.
									if (sui.TryRemoveBlueprintPart(part, !this.IsEditingBlueprints, false)) allowSwitch = this.TryApplyUpdate(ship, sui, part.WorldCenter);
									else {
										this.FlashProhibitingPart(part, false);
										this.PlayErrorSound();
										allowSwitch = false;
									}
								}
							}
							if (allowSwitch) {
								this.GrabbedState = new AddPartState(_game, _buildModeProvider, part.Rules);
								this.GrabbedState.ExecuteInteraction = this.GetGrabbedStateExecuteInteraction(ship);
								// The grabbed part keeps its current rotation for placement.
								_game.Gui.PartRotation = part.Rotation;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Remembers the cell under the cursor at grab time. Until the first release, each call
		/// returns false. On the release frame it returns true only if the cursor moved to another
		/// cell. For example, pressing at (2,3) and releasing at (4,3) places the item there, while
		/// releasing at (2,3) does not. After that frame, any new press counts. Comparing against
		/// the recorded frame keeps repeated calls within that frame consistent.
		/// </summary>
		private Func<bool> GetGrabbedStateExecuteInteraction (Ship ship) {
			IntVector2D originalMouseCell = Ship.GetCellFromShipLoc(ship.TransformPointFromWorld(_game.WorldMouseLoc));
			int? firstReleaseFrame = null;
			return () => {
				if (firstReleaseFrame == null || firstReleaseFrame == App.Director.FrameCount) {
					if (Inputs.ExecuteSelectionState.WasReleased) {
						firstReleaseFrame = App.Director.FrameCount;
						var grabbedMouseCell = Ship.GetCellFromShipLoc(ship.TransformPointFromWorld(_game.WorldMouseLoc));
						return grabbedMouseCell != originalMouseCell;
					}
					return false;
				}
				return Inputs.ExecuteSelectionState.WasPressed;
			};
		}

		private void OnGrabStateExecuted (object sender, EventArgs e) {
			// Executed fires after each successful apply in the held state, which ends the grab by
			// default.
			if (!Inputs.GrabDontClear) this.GrabbedState = null; //Unless we are grabbing for overwriting purposes...
		}
	}
}
