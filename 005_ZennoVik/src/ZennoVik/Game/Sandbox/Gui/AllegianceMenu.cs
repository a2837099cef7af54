/*
 * Builds a vertical column of four check buttons that set which player a ship belongs to in the
 * sandbox editor. Clicks and Alt-digit hotkeys both go through OnPlayerButtonClicked, which turns
 * the button into a player index and passes it to the editor's sandbox interface for the ship. On
 * each UI update, only the button matching the ship's stored player index is shown as selected.
 * The constructor subscribes both game-state handlers, and they unsubscribe on the first hotkey
 * pass after the menu has no parent.
 */
using Halfling;
using Halfling.Gui;
using Halfling.Input;
using ZennoVik.Ships;
using System;

namespace ZennoVik.Game.Sandbox.Gui
{
    internal class AllegianceMenu : Box
    {
        private readonly Ship _ship;
        private readonly SandboxEditor _editor;

        /// <summary>
        /// A button's position in this array is its zero-based player index, while its label shows
        /// index + 1.
        /// </summary>
        private readonly CheckButton[] _playerButtons;

        public AllegianceMenu(Ship ship, SandboxEditor editor)
        {
            if (ship == null) { throw new ArgumentNullException("ship"); }
            if (editor == null) { throw new ArgumentNullException("editor"); }

            _ship = ship;
            _editor = editor;
            AutoHeight = true;
            // Only the width of 100 matters here, because AutoHeight sizes the height to fit the
            // buttons.
            Size = new Halfling.Geometry.IntVector2D(100, 0);
            LayoutMode = LayoutMode.VerticalColumn;
            LayoutStretchedMode = LayoutStretchedMode.ExpandToParentWidth;
            UseStencil = true;

            _playerButtons = new CheckButton[4];
            for (int i = 0; i < 4; i++)
            {
                _playerButtons[i] = CreatePlayerButton(i);
                Add(_playerButtons[i]);
            }

            editor.GameState.HandlingHotkeys += OnHandlingHotkeys;
            editor.GameState.UpdatingUIState += OnUpdatingUIState;
        }

        #region Create

        private CheckButton CreatePlayerButton(int playerIndex)
        {
            CheckButton b = new CheckButton()
            {
                Size = new Halfling.Geometry.IntVector2D(0, 24),
                Text = "Player " + (playerIndex + 1),
                ToolTipText =
                    "Sets the allegiance of the selected ship(s) to " +
                    "Player " + (playerIndex + 1) + "." +
                    "\n\n" +
                    "Hotkey: Alt-" + (playerIndex + 1),
                ToolTip = _editor.GameState.ToolTipLabel,
                DrawFlags = DrawFlags.CenterHorizontally,
            };
            b.Clicked += OnPlayerButtonClicked;

            return b;
        }

        #endregion
        #region Event Handlers

        #region Buttons

        private void OnPlayerButtonClicked(object sender, EventArgs e)
        {
            // The sender's position in the array gives the player index, so the "Player 3" button
            // yields 2.
            int index = Array.IndexOf(_playerButtons, (CheckButton)sender);
            _editor.GetSandboxInterfaceFor(_ship)
                .RequestSetPlayerIndex(index);
        }
        private void OnHandlingHotkeys(object sender, EventArgs e)
        {
            // The context menu removes this menu from the gui when it closes.
            if (Parent == null)
            {
                // Both handlers are removed here because this is the only place the detached menu
                // is detected. Without it, the game state would keep calling into the closed menu.
                _editor.GameState.HandlingHotkeys -= OnHandlingHotkeys;
                _editor.GameState.UpdatingUIState -= OnUpdatingUIState;
                return;
            }
            for (int i = 0; i < _playerButtons.Length; i++)
            {
                CheckButton b = _playerButtons[i];
                if (b.Enabled)
                {
                    // Disabled buttons are skipped. For i = 2 this checks Alt plus the key two
                    // after Num1, the Alt-3 promised by the tooltip.
                    if (App.Keyboard.KeysWerePressed(Key.LeftAlt, Key.Num1 + i))
                    {
                        OnPlayerButtonClicked(b, EventArgs.Empty);
                    }
                }
            }
        }

        #endregion
        #region Game

        private void OnUpdatingUIState(object sender, EventArgs e)
        {
            for (int i = 0; i < 4; i++)
            {
                // The selection follows the ship's stored index, not the click itself, so an index
                // outside 0–3 leaves every button unselected.
                _playerButtons[i].Selected =
                    _ship.Metadata.PlayerIndex == i;
            }
        }

        #endregion

        #endregion
    }
}
