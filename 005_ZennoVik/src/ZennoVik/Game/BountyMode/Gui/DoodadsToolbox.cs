/*
 * Builds a window with a collapsible "Asteroids" category holding one icon button per asteroid
 * generator in the creative-mode rules. Each button joins the game GUI's StateSelectionManager and
 * is paired with its own asteroid placement state in SelectionStates. Selecting a button
 * randomizes its placer, and deselecting it clears the placer's prototype. While the window is
 * active, a hotkey re-randomizes the currently selected state, but only when that state is an
 * asteroid placer.
 */
using System;
using Halfling.Application;
using Halfling.Gui.Components.Selection;
using Halfling.Gui;
using Halfling.ObjectText;
using JetBrains.Annotations;
using ZennoVik.Game.CreativeMode;
using ZennoVik.Game.CreativeMode.SelectionStates;
using ZennoVik.Game.Gui;

namespace ZennoVik.Game.BountyMode.Gui
{
    class DoodadsToolbox : WindowBox
    {
        private readonly GameRoot _game;

        public DoodadsToolbox([NotNull] GameRoot game)
        {
            if(game == null) throw new ArgumentNullException("game");

            _game = game;


            TitleText = "Doodads";
            Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
            Children.BorderPadding = new Borders(10);
            Children.WidgetPadding = new Halfling.Geometry.Vector2D(10,10);

            
            // Only this one group is created, so every asteroid button lands in it.
            LayoutBox asteroidBox = AddGroup("Asteroids");
            foreach(var asteroidType in ZennoVikApp.Rules.CreativeMode.AsteroidGenerators)
                AddAsteroidButton(asteroidType, asteroidBox);


            // The hotkey handler runs after input processing, and only while this window is
            // active.
            this.AfterInputWhileActive(OnHandleHotkeys);
        }

        #region Creation

        private LayoutBox AddGroup(string groupName)
        {
            const int BUTTON_HEIGHT = 24;

            var groupHeader = new SelectableButton();
            // With deselect enabled, a second click on the header deselects it. That fires
            // Deselected below and collapses the group.
            groupHeader.SelectionController.EnableDeselect = true;
            groupHeader.StateNormalNineSlice.Flags = NineSliceFlags.Center;
            groupHeader.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
            groupHeader.StatePressedNineSlice.Flags = NineSliceFlags.Center;
            groupHeader.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
            groupHeader.Height = BUTTON_HEIGHT;
            groupHeader.Text = groupName;
            // Headers start out selected, which is the expanded state.
            groupHeader.IsSelected = true;
            groupHeader.ToolTips.Text = "A category. Click to expand or collapse.";

            AddChild(groupHeader);


            var doodadsBox = new LayoutBox();
            doodadsBox.NineSlice.Flags = NineSliceFlags.None;
            doodadsBox.AutoSize.AutoHeightMode = AutoSizeMode.RoundToIncrement;
            doodadsBox.Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
            doodadsBox.Children.WidgetPadding = new Halfling.Geometry.Vector2D(10, 10);

            AddChild(doodadsBox);


            // Selection state drives the content box's WidgetActive. Selected shows the items and
            // Deselected hides them.
            groupHeader.Selected += (a, b) => { doodadsBox.WidgetActive = true; };
            groupHeader.Deselected += (a,b) => { doodadsBox.WidgetActive = false; };


            // Returns the content box so that callers add items to it rather than to the window
            // itself.
            return doodadsBox;
        }

        private void AddAsteroidButton(AsteroidGeneratorRules rules, LayoutBox groupBox)
        {
            var asteroidButton = new ImageListItem(rules.EditorIcon);
            asteroidButton.ImageRectController.InnerRectMode = Halfling.Gui.Components.Rects.InnerRectMode.Stretch;
            asteroidButton.ImageSprite.ScaleMode = SpriteScaleMode.AsIs;
            asteroidButton.StateNormalNineSlice.Flags = (NineSliceFlags.Bottom | NineSliceFlags.Center | NineSliceFlags.Left | NineSliceFlags.Right | NineSliceFlags.Top);
            asteroidButton.StateHighlightedNineSlice.Flags = (NineSliceFlags.Bottom | NineSliceFlags.Center | NineSliceFlags.Left | NineSliceFlags.Right | NineSliceFlags.Top);
            asteroidButton.StatePressedNineSlice.Flags = (NineSliceFlags.Bottom | NineSliceFlags.Center | NineSliceFlags.Left | NineSliceFlags.Right | NineSliceFlags.Top);
            asteroidButton.StateDisabledNineSlice.Flags = (NineSliceFlags.Bottom | NineSliceFlags.Center | NineSliceFlags.Left | NineSliceFlags.Right | NineSliceFlags.Top);
            asteroidButton.Size = new Halfling.Geometry.IntVector2D(50,50);
            asteroidButton.ToolTips.Text = rules.Name;
            // Uses the same game-wide StateSelectionManager as the buttons in the other toolboxes.
            asteroidButton.SelectionController.SelectionManager = _game.Gui.StateSelectionManager;
            asteroidButton.SelectionController.DeselectWhenDeactivated = true;

            // One placer is created per button, up front. SelectionStates keys it by the button.
            var asteroidPlacer = new PlaceAsteroidState(_game, rules.Generator);
            _game.Gui.SelectionStates.Add(asteroidButton, asteroidPlacer);

            groupBox.AddChild(asteroidButton);


            // Each selection rolls a new random asteroid. Deselection calls SetShipPrototype(null,
            // true) to clear what the placer holds.
            asteroidButton.Selected += (a, b) => { asteroidPlacer.Randomize(); };
            asteroidButton.Deselected += (a, b) => { asteroidPlacer.SetShipPrototype(null, true); };
        }

        #endregion

        #region Events

        private void OnHandleHotkeys(object sender, EventArgs e)
        {
            if(Inputs.Randomize)
            {
                // The cast skips states of other kinds, so with a ship placer selected the hotkey
                // does nothing here.
                var state = _game.Gui.GetSelectionState() as PlaceAsteroidState;
                if(state != null)
                    state.Randomize();
            }
        }
        #endregion
    }
}
