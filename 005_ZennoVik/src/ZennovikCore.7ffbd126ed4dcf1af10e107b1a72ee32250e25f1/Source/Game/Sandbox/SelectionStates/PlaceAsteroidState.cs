/*
 * Turns ship placement into asteroid placement. The constructor checks its arguments and calls
 * Randomize, which builds a new asteroid prototype owned by the editor messenger's unique ID and
 * picks a random rotation. Each placement calls Randomize again, so every click drops a different
 * asteroid, and placed asteroids get player index -1.
 */
using System;
using ZennoVik.Doodads;
using ZennoVik.Networking;
using ZennoVik.Ships;

namespace ZennoVik.Game.Sandbox.SelectionStates
{
    class PlaceAsteroidState : PlaceShipState
    {
        #region Fields

        private readonly SandboxEditor _editor;
        private readonly AsteroidGenerator _asteroidGenerator;

        #endregion

        /// <summary>
        /// The base gets null as its second argument, and the asteroid prototype comes from
        /// Randomize at the end of this constructor.
        /// </summary>
        public PlaceAsteroidState(SandboxEditor editor, AsteroidGenerator asteroidGenerator)
            : base(editor, null)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");
            if (asteroidGenerator == null)
                throw new ArgumentNullException("asteroidGenerator");

            _editor = editor;
            _asteroidGenerator = asteroidGenerator;

            Randomize();
        }

        #region Methods

        public void Randomize()
        {
            SetShipPrototype(_asteroidGenerator.GenerateAsteroid(ShipRules.Asteroids, (OwnerID)_editor.GameState.Messenger.UniqueID));
            Rotation = Halfling.Geometry.Extensions.Direction(Halfling.App.Rand);
        }

        protected override int GetShipPlayerIndex()
        {
            return -1; //Player index -1 for asteroids
        }

        protected override void OnShipPlaced(Ship ship)
        {
            Randomize();
        }

        #endregion
    }
}
