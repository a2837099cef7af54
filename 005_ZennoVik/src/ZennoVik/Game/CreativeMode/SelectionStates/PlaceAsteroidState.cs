/*
 * Places randomly generated asteroids, replacing the prototype with a fresh randomly rotated one
 * after each placement; asteroids get player index -1.
 */
using System;
using Halfling;
using Halfling.Graphics;
using Halfling.Geometry;
using ZennoVik.Ships;
using ZennoVik.Doodads;

namespace ZennoVik.Game.CreativeMode.SelectionStates
{
	internal class PlaceAsteroidState : PlaceShipState
	{
		private readonly AsteroidGenerator _asteroidGenerator;

		public PlaceAsteroidState(GameRoot game, AsteroidGenerator asteroidGenerator)
			: base(game, null)
		{
			if (asteroidGenerator == null) throw new ArgumentNullException("asteroidGenerator");

			_asteroidGenerator = asteroidGenerator;
			Randomize();
		}

		public void Randomize()
		{
			SetShipPrototype(_asteroidGenerator.GenerateAsteroid(ShipRules.Asteroids), true);
			// Set after the prototype because SetShipPrototype resets Rotation to zero.
			Rotation = App.Rand.Direction();
		}

		protected override int GetShipPlayerIndex()
		{
			return -1;
		}

		protected override void OnShipPlaced(Ship ship)
		{
			// Skips the base selection behaviour, so placed asteroids stay unselected.
			Randomize();
		}
	}
}
