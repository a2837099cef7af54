/*
 * Builds a toolbox window with one selectable list item per ship generator file in the generators
 * folder, each paired with a PlaceGeneratedShipState that the game state can look up from the
 * item. Selecting an item rolls a new ship for its placer, and deselecting it drops and disposes
 * that ship. While the UI updates, pressing R rolls again for the active selection state if it is
 * a PlaceGeneratedShipState.
 */
using System;
using System.IO;
using Halfling;
using Halfling.Gui;
using Halfling.Gui.Components.Selection;
using Halfling.ObjectText;
using Halfling.Serialization;
using ZennoVik.Game.Sandbox.SelectionStates;
using ZennoVik.Ships.Generators;

namespace ZennoVik.Game.Sandbox.Gui
{
    class RandomShipsToolbox : WindowBox<SelectableButton>
    {
        readonly SandboxEditor _editor;

        public RandomShipsToolbox(SandboxEditor editor)
        {
            if(editor == null) throw new ArgumentNullException(nameof(editor));

            _editor = editor;
            TitleText = "Random Ships";
            Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
            // Only files ending in .generator.txt are read; each becomes a ShipGenerator whose
            // ship name comes from the file name, not the file content.
            foreach(string generatorPath in Directory.GetFiles(Paths.ShipGeneratorsFolder, "*.generator.txt"))
            {
                var file = new ObjectTextFile(generatorPath);
                var generator = App.ObjectTextSerializer.Read<ShipGenerator>(file, ReadFlags.None);
                generator.ShipName = ShipGenerator.GetNameFromFilename(generatorPath);
                AddGeneratorItem(generator);
            }
            editor.GameState.UpdatingUIState += OnUpdatingUIState;
        }

        void AddGeneratorItem(ShipGenerator generator)
        {
            var shipPlacer = new PlaceGeneratedShipState(_editor, generator);

            var libraryItem = new Halfling.Gui.ListItem {
                Text = generator.ShipName,
                SelectionController = { SelectionManager = _editor.GameState.StateSelectionManager,
                DeselectWhenDeactivated = true }
            };
            _editor.GameState.SelectionStates.Add(libraryItem, shipPlacer);

            AddChild(libraryItem);
            libraryItem.Selected += (a, b) => 
                shipPlacer.Randomize();
            // Passing true for disposeOld disposes the generated ship, so nothing is held while
            // the item is unselected; the next selection builds a fresh one.
            libraryItem.Deselected += (a, b) => 
                shipPlacer.SetShipPrototype(null, true);
        }

        void OnUpdatingUIState(object sender, EventArgs e)
        {
            if(App.Keyboard.KeyWasPressed(Halfling.Input.Key.R))
            {
                // The cast gives null when another kind of state is active, so R then does
                // nothing.
                var shipPlacer = _editor.GameState.GetSelectionState() as PlaceGeneratedShipState;
                shipPlacer?.Randomize();
            }
        }
    }
}
