/*
 * Places procedurally generated ships, rolling a new design and a 64x64 icon after each placement.
 * The constructor leaves the prototype empty, so nothing draws or places until Randomize runs.
 */
using System;
using Halfling;
using Halfling.Graphics;
using Halfling.Geometry;
using ZennoVik.Ships;
using ZennoVik.Ships.Generators;

namespace ZennoVik.Game.CreativeMode.SelectionStates
{
	internal class PlaceGeneratedShipState : PlaceShipState
	{
		private readonly ShipGenerator _generator;

		public RenderTarget Icon
		{
			get;
			private set;
		}

		public PlaceGeneratedShipState(GameRoot game, ShipGenerator generator)
			: base(game, null)
		{
			if (game == null) throw new ArgumentNullException("game");
			if (generator == null) throw new ArgumentNullException("generator");

			_generator = generator;
		}

		public void Randomize()
		{
			Ship ship;
			// A throwaway ship is generated, then cloned into the prototype and disposed when the
			// using block ends.
			using (Ship idealizedShip = new Ship(ShipRules.Player, _generator.ShipName, 0))
			{
				_generator.GenerateShipInstantly(idealizedShip, App.Rand, true);
				ship = Ship.CloneFromBlueprints(idealizedShip, 0, true, false);
			}

			SetShipPrototype(ship, true);

			Icon = App.Graphics.CreateRenderTarget(new IntVector2D(64, 64));
			ship.BlueprintRenderer.CaptureScreenShot(Icon);
		}

		protected override void OnShipPlaced(Ship ship)
		{
			// Like the base, but without clearing the GUI selection state.
			if (Inputs.AppendShipSelection) _game.PlayerInput.SelectedShips.Add(ship);
			else _game.PlayerInput.SelectSingleShip(ship, false);
			
			Randomize();
		}
	}
}
