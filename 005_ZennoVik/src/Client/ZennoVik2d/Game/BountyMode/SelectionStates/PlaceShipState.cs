/*
 * Lets the player place copies of a prototype ship. The preview follows the mouse, holding the
 * left button rotates it, and releasing adds a clone if no ship overlaps that spot. Subclasses
 * choose the owner index and what follows a placement, and Executed fires after each placement.
 */
namespace ZennoVik.Game.BountyMode.SelectionStates {
	using System;
	using System.Linq;
	using Gui;
	using Halfling;
	using Halfling.Geometry;
	using Halfling.Input;
	using Halfling.Scene.Dim2;
	using Ships;

	class PlaceShipState : ISelectionState {
		public event EventHandler<EventArgs> Executed;
		readonly GameState _gameState;
		Vector2D _worldMouseLoc;
		Vector2D _shipLoc;

		public Direction Rotation { get; set; }
		public Ship ShipPrototype { get; private set; }

		bool ISelectionState.ShowRotators { get { return false; } }
		bool ISelectionState.ClearOnEscape { get { return true; } }
		Func<bool> ISelectionState.ExecuteInteraction { get; set; }
		string ISelectionState.HudInfo { get { return null; } }

		public PlaceShipState(GameState gameState, Ship shipPrototype) {
			if(gameState == null) {
				throw new ArgumentNullException(nameof(gameState));
			}

			_gameState = gameState;
			SetShipPrototype(shipPrototype, false);
		}

		/// <summary>
		/// Passing the current instance again does nothing, so it is neither disposed nor has its
		/// rotation reset.
		/// </summary>
		public void SetShipPrototype(Ship ship, bool disposeOld) {
			if(!ReferenceEquals(ShipPrototype, ship)) {
				if(disposeOld) {
					ShipPrototype?.Dispose();
				}
				ShipPrototype = ship;
				ShipPrototype?.UpdateBlueprintValidity();
				Rotation = Direction.Zero;
			}
		}

		void ISelectionState.OnSelected() { }
		void ISelectionState.OnDeselected() { }

		public virtual void DrawUnderlay(DrawEventArgs e) { }
		/// <summary>
		/// The preview is marked with whether its current spot is free.
		/// </summary>
		public virtual void DrawOverlay(DrawEventArgs e) {
			if(ShipPrototype == null) { return; }
			ShipPrototype.BlueprintRenderer.DrawBlueprintsAt(
				_shipLoc, Rotation, IsShipLocValid(_shipLoc), true);
			if(ShipPrototype.BlueprintParts.Count > 0) {
				// The camera zooms out to 1.5 times the blueprint size; an empty blueprint has no
				// bounding rectangle, hence the guard.
				_gameState.GameRoot.Camera.ViewController.ZoomOutToFit(
					ShipPrototype.BlueprintParts.BoundingRect.Value.Size * 1.5f);
			}
		}
		
		public virtual void Input(InputEventArgs e) {
			App.Mouse.Enable();
			_worldMouseLoc = _gameState.Viewport.TransformScreenPointToWorld(App.Mouse.Location);
			App.Mouse.Disable();

			if(ShipPrototype == null) { return; }

			if(App.Mouse.ButtonIsDown(MouseButton.Left) && !App.Mouse.IsDisabled) {
				// While the button is held, _shipLoc stays fixed and the ship turns to face the
				// cursor. Within one unit of it, the rotation is left unchanged.
				if(_worldMouseLoc.DistanceSquaredTo(_shipLoc) > 1) {
					Rotation = _shipLoc.DirectionTo(_worldMouseLoc) + (float)(Math.PI * 0.5);
				}
			} else if(App.Mouse.ButtonWasReleased(MouseButton.Left) && !App.Mouse.IsDisabled) {
				if(IsShipLocValid(_shipLoc)) {
					var newShip = Ship.CloneFromBlueprints(ShipPrototype, GetShipPlayerIndex(), false, true);
					// Offsets the ship so its bounding circle's center lands on _shipLoc. Example:
					// center (10,0), rotation zero, _shipLoc (100,50) gives Location (90,50).
					var toRotate = ShipPrototype.BlueprintParts.BoundingCircle.Value.Center;
					toRotate = toRotate.Rotate(Rotation);
					newShip.Location = _shipLoc - toRotate;
					newShip.Rotation = Rotation;
					_gameState.GameRoot.AddShip(newShip, true);
					OnShipPlaced(newShip);
					Executed?.Invoke(this, EventArgs.Empty);
				}
			} else {
				// With no button action, the preview follows the cursor.
				_shipLoc = _worldMouseLoc;
			}
		}

		protected virtual int GetShipPlayerIndex() {
			int playerIndex = _gameState.GameRoot.PlayerState.LocalPlayerIndex;
			// Example: a local index of -1 gives owner 0.
			if(playerIndex < 0) {
				return 0;
			} else {
				return playerIndex;
			}
		}

		bool IsShipLocValid(Vector2D loc) {
			// Checks the prototype's bounding circle moved to loc against existing ships; an empty
			// blueprint is tested as a zero circle.
			var tempCircle = ShipPrototype.BlueprintParts.BoundingCircle ?? Circle.Zero;
			tempCircle.Center = loc;
			return !_gameState.GameRoot.FindShipsIntersectingWith(tempCircle).Any();
		}

		protected virtual void OnShipPlaced(Ship ship) {
			// Holding left Control adds the ship to the selection and keeps placing; otherwise
			// only it is selected and the state selection is cleared.
			if(App.Keyboard.KeyIsDown(Halfling.Input.Key.LeftControl)) {
				_gameState.SelectedShips.Add(ship);
			} else {
				_gameState.SelectSingleShip(ship, false);
				_gameState.StateSelectionManager.ClearSelected();
			}
		}
	}
}
