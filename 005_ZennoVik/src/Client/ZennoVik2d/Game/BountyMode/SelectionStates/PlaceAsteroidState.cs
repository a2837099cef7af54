/*
 * Places random asteroids: each prototype comes from the asteroid generator with a random
 * rotation, and every placement swaps in a new one, disposing the old prototype.
 */
namespace ZennoVik.Game.BountyMode.SelectionStates {
	using System;
	using Doodads;
	using Halfling;
	using Ships;

	class PlaceAsteroidState : PlaceShipState {
		readonly AsteroidGenerator _asteroidGenerator;

		public PlaceAsteroidState(GameState gameState, AsteroidGenerator asteroidGenerator) : base(gameState, null) {
			if(asteroidGenerator == null) {
				throw new ArgumentNullException(nameof(asteroidGenerator));
			}

			_asteroidGenerator = asteroidGenerator;
			Randomize();
		}

		public void Randomize() {
			SetShipPrototype(_asteroidGenerator.GenerateAsteroid(ShipRules.Asteroids), true);
			// Must follow SetShipPrototype, which resets Rotation to zero.
			Rotation = App.Rand.Direction();
		}

		protected override int GetShipPlayerIndex() {
			// Asteroids get owner index -1, while the base class maps negative indices to 0.
			return -1;
		}

		protected override void OnShipPlaced(Ship ship) {
			Randomize();
		}
	}
}
