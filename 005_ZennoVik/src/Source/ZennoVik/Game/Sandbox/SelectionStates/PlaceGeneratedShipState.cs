using System;
using Halfling;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Scene.Dim2;
using ZennoVik.Game.Gui;
using ZennoVik.Networking;
using ZennoVik.Ships.Generators;
using Halfling.Geometry;
using ZennoVik.Ships;

namespace ZennoVik.Game.Sandbox.SelectionStates
{
    /// <summary>
    /// A state to place randomly generated ships.
    /// </summary>
    internal class PlaceGeneratedShipState : PlaceShipState
    {
        #region Fields

        /// <summary>
        /// Gets the editor this state belongs to.
        /// </summary>
        private readonly SandboxEditor _editor;

        /// <summary>
        /// The generator to use for creating random ships.
        /// </summary>
        private readonly ShipGenerator _generator;

        /// <summary>
        /// Gets the texture that is to be used as the Icon for this Selection State.
        /// </summary>
        public RenderTarget Icon { get; private set; }

        #endregion

        #region Constructors

        public PlaceGeneratedShipState(SandboxEditor editor, ShipGenerator generator)
            : base(editor, null)
        {
            if (editor == null)
                throw new ArgumentNullException(nameof(editor));
            if (generator == null)
                throw new ArgumentNullException(nameof(generator));

            _editor = editor;
            _generator = generator;

            Randomize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Processes input events.
        /// </summary>
        public override void Input(InputEventArgs e)
        {
            base.Input(e);
        }

        /// <summary>
        /// Randomizes the ship, creating a rough prototype of the ship it would build.
        /// </summary>
        public void Randomize()
        {
            var ship = new Ship(ShipRules.Player, 
                                _generator.ShipName,
                                (OwnerID)_editor.GameState.Messenger.UniqueID,
                                0);

            _generator.GenerateShipInstantly(ship, App.Rand);

            SetShipPrototype(ship);

            Icon = App.Renderer.CreateRenderTarget(new IntVector2D(64, 64));
            ship.Renderer.CaptureScreenShot(Icon);
        }

        protected override void OnShipPlaced(Ship ship)
        {
            if (App.Keyboard.KeyIsDown(Key.ControlLeft))
            {
                _editor.GameState.SelectedShips.Add(ship);
            }
            else
            {
                _editor.GameState.SelectSingleShip(ship);
            }

            Randomize();
        }

        #endregion
    }
}
