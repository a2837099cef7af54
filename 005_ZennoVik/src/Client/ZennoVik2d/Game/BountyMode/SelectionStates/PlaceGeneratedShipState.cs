/*
 * Places ships built by a ship generator, keeping a 64 by 64 icon of the current prototype. No
 * prototype exists until Randomize is first called, so until then the base class draws nothing and
 * ignores input. After each placement it updates the selection and generates the next ship.
 */
namespace ZennoVik.Game.BountyMode.SelectionStates {
	using System;
	using Halfling;
	using Halfling.Geometry;
	using Halfling.Graphics;
	using Ships;
	using Ships.Generators;

	class PlaceGeneratedShipState : PlaceShipState {
		readonly GameState _gameState;
		readonly ShipGenerator _generator;
		public RenderTarget Icon { get; private set; }

		public PlaceGeneratedShipState(GameState gameState, ShipGenerator generator) : base(gameState, null) {
			if(gameState == null) {
				throw new ArgumentNullException(nameof(gameState));
			}
			if(generator == null) {
				throw new ArgumentNullException(nameof(generator));
			}

			_gameState = gameState;
			_generator = generator;
		}

		public void Randomize() {
			Ship tempShip, copyShip;

			// The generated ship is cloned from its blueprints and then disposed; only the clone
			// stays as the prototype, and the old prototype is disposed.
			using(tempShip = new Ship(ShipRules.Player, _generator.ShipName, 0)) {
				_generator.GenerateShipInstantly(tempShip, App.Rand, true);
				copyShip = Ship.CloneFromBlueprints(tempShip, 0, true, false);
			}
			SetShipPrototype(copyShip, true);
			Icon = App.Graphics.CreateRenderTarget(new IntVector2D(64, 64));
			copyShip.BlueprintRenderer.CaptureScreenShot(Icon);
		}

		/// <summary>
		/// Unlike the base class, this never clears the state selection manager, so placement can
		/// go on with the next generated ship.
		/// </summary>
		protected override void OnShipPlaced(Ship ship) {
			if(App.Keyboard.KeyIsDown(Halfling.Input.Key.LeftControl)) {
				_gameState.SelectedShips.Add(ship);
			} else {
				_gameState.SelectSingleShip(ship, false);
			}
			Randomize();
		}
	}
}
