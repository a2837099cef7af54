/*
 * Builds a list window with one button per generator file found in the ship generators folder.
 * Each button is paired with a generated-ship placement state in the GUI's SelectionStates.
 * Selecting a button randomizes its placer, and deselecting clears the placer's prototype. A
 * hotkey re-randomizes the selected placer while the window is active.
 */
using System;
using System.IO;
using Halfling;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Gui.Components.Selection;
using Halfling.ObjectText;
using JetBrains.Annotations;
using ZennoVik.Game.CreativeMode.SelectionStates;
using ZennoVik.Game.Gui;
using ZennoVik.Ships.Generators;

namespace ZennoVik.Game.BountyMode.Gui
{
    class RandomShipsToolbox : WindowBox<SelectableButton>
    {
        private readonly GameRoot _game;

        public RandomShipsToolbox([NotNull] GameRoot game)
        {
            if(game == null) throw new ArgumentNullException("game");
            _game = game;


            TitleText = "Random Ships";
            Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;


            // Only files ending in ".generator.txt" are loaded. Buttons appear in the order
            // Directory.GetFiles returns them.
            foreach(string path in Directory.GetFiles(Paths.ShipGeneratorsFolder, "*.generator.txt"))
            {
                var file = new ObjectTextFile(path);
                ShipGenerator generator = App.ObjectTextSerializer.Read<ShipGenerator>(file);
                // The display name comes from the file name and overwrites whatever ShipName the
                // file itself set.
                generator.ShipName = ShipGenerator.GetNameFromFilename(path);
                AddGeneratorItem(generator);
            }


            this.AfterInputWhileActive(OnHandlingHotkeys);
        }

        private void AddGeneratorItem(ShipGenerator generator)
        {
            // Each generator gets its own placer, stored in SelectionStates and keyed by its
            // button.
            var shipPlacer = new PlaceGeneratedShipState(_game, generator);
            var btn = new ListItem();
            btn.Text = generator.ShipName;
            btn.SelectionController.SelectionManager = _game.Gui.StateSelectionManager;
            btn.SelectionController.DeselectWhenDeactivated = true;
            _game.Gui.SelectionStates.Add(btn, shipPlacer);

            AddChild(btn);

            btn.Selected += (a, b) => { shipPlacer.Randomize(); };
            btn.Deselected += (a, b) => { shipPlacer.SetShipPrototype(null, true); };
        }

        private void OnHandlingHotkeys(object sender, EventArgs e)
        {
            if(Inputs.Randomize)
            {
                // The cast ignores states of other kinds, such as asteroid placers.
                var state = _game.Gui.GetSelectionState() as PlaceGeneratedShipState;
                if(state != null)
                    state.Randomize();
            }
        }
    }
}
