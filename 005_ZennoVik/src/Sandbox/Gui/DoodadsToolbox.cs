/*
 * Builds the sandbox's doodad window: a collapsible "Asteroids" group holding one selectable icon
 * button per asteroid generator in the editor rules. Each button is registered with the game state
 * as the trigger for its own asteroid-placement state, so selecting it switches the editor into
 * placing that generator's asteroids. Selecting a button rerolls its placer and deselecting clears
 * the placer's prototype. The constructor also hooks the game state's UI update so the plus key
 * rerolls whichever placer is active.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Gui.Dialogs;
using Halfling.Input;
using Halfling.Timing;

namespace ZennoVik.Game.Sandbox.Gui
{
    class DoodadsToolbox : WindowBox
    {
        public DoodadsToolbox(SandboxEditor editor)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");

            _editor = editor;

            TitleText = "Doodads";
            // Group toggles and their content boxes stack vertically, each toggle directly above
            // its box.
            Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
            Children.BorderPadding = new Borders(10);
            Children.WidgetPadding = new Vector2D(10, 10);

            // Add GROUPS
            LayoutBox groupBox = AddGroup("Asteroids");

            // Add BUTTONS for AsteroidGenerators
            foreach (AsteroidGeneratorRules rules in editor.Rules.AsteroidGenerators)
            {
                AddAsteroidButton(rules, groupBox);
            }

            // Lets the plus key reroll the asteroid while the toolbox exists.
            editor.GameState.UpdatingUIState += OnUpdatingUIState;
        }

        /// <summary>
        /// Adds a toggle button followed by a content box and returns the box, which callers fill
        /// with buttons. The toggle starts selected, so the group starts expanded; EnableDeselect
        /// lets a second click collapse it.
        /// </summary>
        private LayoutBox AddGroup(string groupName)
        {
            SelectableButton groupToggle = new SelectableButton();
            groupToggle.SelectionController.EnableDeselect = true;
            groupToggle.StateNormalNineSlice.Flags = NineSliceFlags.VertCrop;
            groupToggle.StateHighlightedNineSlice.Flags = NineSliceFlags.VertCrop;
            groupToggle.StatePressedNineSlice.Flags = NineSliceFlags.VertCrop;
            groupToggle.StateDisabledNineSlice.Flags = NineSliceFlags.VertCrop;
            groupToggle.Height = 24;
            groupToggle.Text = groupName;
            groupToggle.IsSelected = true;
            groupToggle.ToolTips.Text = "A category. Click to expand or collapse.";

            AddChild(groupToggle);

            LayoutBox doodadsBox = new LayoutBox();
            doodadsBox.NineSlice.Flags = NineSliceFlags.None;
            // Height follows the wrapped rows of icons, so the box grows as buttons are added.
            doodadsBox.AutoSize.AutoHeightMode = AutoSizeMode.FitToChildren;
            doodadsBox.Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
            doodadsBox.Children.WidgetPadding = new Vector2D(10, 10);
            AddChild(doodadsBox);

            // Collapsing a group deactivates its content box; expanding reactivates it.
            groupToggle.Selected += (sender, e) => doodadsBox.WidgetActive = true;
            groupToggle.Deselected += (sender, e) => doodadsBox.WidgetActive = false;

            return doodadsBox;
        }

        /// <summary>
        /// Creates one placement state per generator, kept for the life of the button and reused
        /// each time it is selected.
        /// </summary>
        private void AddAsteroidButton(AsteroidGeneratorRules rules, LayoutBox groupBox)
        {
            ImageListItem button = new ImageListItem(rules.EditorIcon);
            button.ImageRectController.InnerRectMode = Halfling.Gui.Components.Rects.InnerRectMode.Cropped;
            button.ImageSprite.ScaleMode = SpriteScaleMode.ScaleDown;
            button.StateNormalNineSlice.Flags = NineSliceFlags.Border | NineSliceFlags.Shadow;
            button.StateHighlightedNineSlice.Flags = NineSliceFlags.Border | NineSliceFlags.Shadow;
            button.StatePressedNineSlice.Flags = NineSliceFlags.Border | NineSliceFlags.Shadow;
            button.StateDisabledNineSlice.Flags = NineSliceFlags.Border | NineSliceFlags.Shadow;
            button.Size = new IntVector2D(50, 50);
            button.ToolTips.Text = rules.Name;
            // Shares the game state's selection manager, so this button takes part in the same
            // selection as the other state buttons.
            button.SelectionController.SelectionManager = _editor.GameState.StateSelectionManager;
            button.SelectionController.DeselectWhenDeactivated = true;

            SelectionStates.PlaceAsteroidState asteroidPlacer = 
                new SelectionStates.PlaceAsteroidState(_editor, rules.Generator);
            // Maps the button to its placer, so selecting the button makes the placer the active
            // selection state.
            _editor.GameState.SelectionStates.Add(button, asteroidPlacer);

            groupBox.AddChild(button);

            // Each selection starts from a new random asteroid; deselection drops the prototype so
            // nothing stays ready to place.
            button.Selected += (sender, e) => asteroidPlacer.Randomize();
            button.Deselected += (sender, e) => asteroidPlacer.SetShipPrototype(null);
        }

        private void OnUpdatingUIState(object sender, EventArgs e)
        {
            if (App.Keyboard.KeyWasPressed(Key.OemPlus))
            {
                // The cast yields null when another kind of state is active, and the
                // null-conditional call then does nothing.
                var placeState = _editor.GameState.GetSelectionState() as SelectionStates.PlaceAsteroidState;
                placeState?.Randomize();
            }
        }

        private readonly SandboxEditor _editor;
    }
}
