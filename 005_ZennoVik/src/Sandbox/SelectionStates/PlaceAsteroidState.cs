/*
 * Placement state for asteroids whose prototype is a freshly generated asteroid at a random
 * rotation, rerolled after each placement; placed asteroids get player index -1.
 */
using System;
using Halfling;
using ZennoVik.Doodads;
using ZennoVik.Ships;

namespace ZennoVik.Game.Sandbox.SelectionStates
{
    class PlaceAsteroidState : PlaceShipState
    {
        private readonly AsteroidGenerator _asteroidGenerator;

        /// <summary>
        /// The base sets a null prototype, which Randomize replaces before the constructor returns.
        /// </summary>
        public PlaceAsteroidState(SandboxEditor editor, AsteroidGenerator asteroidGenerator) : base(editor, null)
        {
            if(editor == null) throw new ArgumentNullException(nameof(editor));
            if(asteroidGenerator == null) throw new ArgumentNullException(nameof(asteroidGenerator));

            _asteroidGenerator = asteroidGenerator;
            Randomize();
        }

        public void Randomize()
        {
            SetShipPrototype(_asteroidGenerator.GenerateAsteroid(ShipRules.Asteroids), true);
            // SetShipPrototype resets Rotation to zero, so the random rotation has to come after
            // it.
            Rotation = App.Rand.Direction();
        }

        protected override int GetShipPlayerIndex() => -1;

        protected override void OnShipPlaced(Ship ship)
        {
            Randomize();
        }
    }
}
