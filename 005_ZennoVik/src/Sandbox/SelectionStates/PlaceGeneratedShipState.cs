/*
 * Placement state whose prototype comes from a ship generator. Randomize builds a ship into a
 * temporary Ship, clones a new ship from its blueprints as the prototype, and captures a 64 by 64
 * blueprint icon. The prototype stays null until Randomize is first called. Each placement selects
 * the new ship and then rolls another.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using ZennoVik.Ships;
using ZennoVik.Ships.Generators;

namespace ZennoVik.Game.Sandbox.SelectionStates
{
    class PlaceGeneratedShipState : PlaceShipState
    {
        readonly SandboxEditor _editor;
        readonly ShipGenerator _generator;

        public RenderTarget Icon {get; private set;}

        public PlaceGeneratedShipState(SandboxEditor editor, ShipGenerator generator) : base(editor, null)
        {
            if(editor == null)
                throw new ArgumentNullException(nameof(editor));
            if(generator == null)
                throw new ArgumentNullException(nameof(generator));
            
            _editor = editor;
            _generator = generator;
        }

        public void Randomize()
        {
            Ship ship;
            // The using block disposes the temporary ship, so only the blueprint clone outlives
            // it.
            using(Ship underConstruction = new Ship(ShipRules.Player, _generator.ShipName, 0))
            {
                _generator.GenerateShipInstantly(underConstruction, App.Rand, setSunkenState: true);
                ship = Ship.CloneFromBlueprints(underConstruction, 0, true, false);
            }
            SetShipPrototype(ship, true);
            Icon = App.Graphics.CreateRenderTarget(new IntVector2D(64,64));
            ship.BlueprintRenderer.CaptureScreenShot(Icon);
        }

        protected override void OnShipPlaced(Ship ship)
        {
            if(App.Keyboard.KeyIsDown(Key.LeftShift))
                _editor.GameState.SelectedShips.Add(ship);
            else
                _editor.GameState.SelectSingleShip(ship);
            Randomize();
        }
    }
}
