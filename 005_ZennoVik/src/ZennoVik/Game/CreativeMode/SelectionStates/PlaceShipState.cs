/*
 * Lets the user place copies of a prototype ship in the world. Each frame Input converts the mouse
 * to world space: while the place button is up the anchor follows the mouse, while held it stays
 * fixed and dragging sets the rotation, and on release a clone is added if the prototype's
 * bounding circle at the anchor overlaps no ship. DrawOverlay previews the blueprint at the anchor
 * with its validity and zooms out to fit it; subclasses override the player index, overlap test
 * and after-placement hook.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Pooling;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Ships;

namespace ZennoVik.Game.CreativeMode.SelectionStates
{
	internal class PlaceShipState : BaseSelectionState
	{
		private Vector2D _worldMouseLoc;

		public event EventHandler<EventArgs> Executed;

		public Direction Rotation
		{
			get;
			set;
		}

		public Ship ShipPrototype
		{
			get;
			private set;
		}

		public Vector2D PotentialShipLoc
		{
			get;
			private set;
		}

		public PlaceShipState(GameRoot game, Ship shipPrototype)
			: base(game)
		{
			if (game == null) throw new ArgumentNullException("game");

			SetShipPrototype(shipPrototype, false);
		}

		public void SetShipPrototype(Ship ship, bool disposeOld)
		{
			if (ShipPrototype != ship)
			{
				if (disposeOld) ShipPrototype?.Dispose();

				ShipPrototype = ship;
				ShipPrototype?.UpdateBlueprintValidity();
				// Each new prototype starts unrotated; a same-reference call does nothing, not
				// even resetting rotation.
				Rotation = Direction.Zero;
			}
		}

		public override void DrawOverlay()
		{
			if (ShipPrototype == null) return;

			ShipPrototype.BlueprintRenderer.DrawBlueprintsAt(
				PotentialShipLoc,
				Rotation,
				IsShipLocValid(PotentialShipLoc),
				true);

			if (ShipPrototype.BlueprintParts.Count > 0)
			{
				_game.Camera.ViewController.ZoomOutToFit(
					(Vector2D)ShipPrototype.BlueprintParts.BoundingRect.Value.Size * 1.5f);
			}
		}

		public override void Input()
		{
			_worldMouseLoc = _game.Viewport.TransformScreenPointToWorld((Vector2D)App.Mouse.Location);

			if (ShipPrototype == null) return;

			if (Inputs.PlaceShip)
			{
				// Only turns once the mouse is more than one unit from the anchor; the quarter
				// turn (π/2) is added to the pointing direction.
				if (_worldMouseLoc.DistanceSquaredTo(PotentialShipLoc) > 1)
				{
					// Update our rotation to fit the mouse location.
					Rotation = PotentialShipLoc.DirectionTo(_worldMouseLoc) + 1.5707964f;
				}
			}
			else if (Inputs.PlaceShip.WasReleased)
			{
				if (IsShipLocValid(PotentialShipLoc))
				{
					// Clone a new ship off of our blueprint.
					Ship clone = Ship.CloneFromBlueprints(ShipPrototype, GetShipPlayerIndex(), false, true);

					// Set up the new Ship to be centered on the mouse location.
					Vector2D bpCenter = ShipPrototype.BlueprintParts.BoundingCircle.Value.Center;
					bpCenter = bpCenter.Rotate(Rotation);
					// Offsets by the rotated circle center so that center lands on the anchor:
					// center (2,0) unrotated with anchor (100,50) gives location (98,50).
					clone.Location = PotentialShipLoc - bpCenter;
					clone.Rotation = Rotation;

					// Add our clone to the world.
					_game.Ships.Add(clone);

					OnShipPlaced(clone);

					Executed?.Invoke(this, EventArgs.Empty);
				}
			}
			else PotentialShipLoc = _worldMouseLoc;
		}

		protected virtual int GetShipPlayerIndex()
		{
			int playerIndex = _game.PlayerState.LocalPlayerIndex;
			// -1 (all players) gives player 0; 2 stays 2.
			return playerIndex >= 0 ? playerIndex : 0;
		}

		protected virtual bool IsShipLocValid(Vector2D loc)
		{
			// Determine if we're overlapping another Ship.
			Circle shipLimits = ShipPrototype.BlueprintParts.BoundingCircle ?? Circle.Zero;
			shipLimits.Center = loc;

			using (var ships = TempList<Ship>.Alloc())
			{
				_game.Ships.FindIntersectingWith(shipLimits, ships);
				return ships.Count == 0;
			}
		}

		protected virtual void OnShipPlaced(Ship ship)
		{
			if (Inputs.AppendShipSelection)
			{
				_game.PlayerInput.SelectedShips.Add(ship);
			}
			else
			{
				_game.PlayerInput.SelectSingleShip(ship, false);
				_game.Gui.StateSelectionManager.ClearSelected();
			}
		}
	}
}
