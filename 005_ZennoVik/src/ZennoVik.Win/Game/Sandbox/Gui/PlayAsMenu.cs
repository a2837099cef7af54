/*
 * Lets the local user pick which player they control: one toggle button for "all players" and one
 * for each of four player slots. Selecting a button, by click or by its Ctrl-Alt digit hotkey,
 * writes that slot's index into the game's player state. On every UI-state update the buttons are
 * set again from that index, so the menu follows changes made anywhere else. The constructor
 * subscribes to both game-state events, so no other setup call is needed.
 */
using System;
using static Halfling.App;
using Halfling.Input;
using Halfling.Game;
using Halfling.Gui;

namespace ZennoVik.Game.Sandbox.Gui
{
    /// <summary>
    /// A menu that changes which player the local user can control.
    /// </summary>
    class PlayAsMenu : MenuSubCategory
    {
        #region Fields

        /// <summary>
        /// Menu button for each local player index, starting with all players.
        /// </summary>
        readonly MenuToggleItem[] _indexButtons;

        /// <summary>
        /// The state to control.
        /// </summary>
        readonly SandboxEditor _editor;

        #endregion

        #region Constructors

        public PlayAsMenu(SandboxEditor editor)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");
            _editor = editor;

            Text = "Play As";

            // Five slots cover local player indices -1 to 3, where -1 means all players. Array
            // position is always the player index plus one.
            _indexButtons = new MenuToggleItem[5];
            for (int i = -1; i < 4; i++)
            {
                // The loop variable is the player index, not the array position. For example, i =
                // 2 fills slot 3, which is labelled "Player 3".
                _indexButtons[i + 1] = CreateIndexButton(i);
                MenuBox.AddChild(_indexButtons[i + 1]);
            }

            editor.GameState.HandlingHotkeys += OnHandlingHotkeys;
            editor.GameState.UpdatingUIState += OnUpdatingUIState;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a button for choosing the specified index.
        /// </summary>
        /// <returns>The selectable button corresponding to the specified
        /// index.</returns>
        private MenuToggleItem CreateIndexButton(int localPlayerIndex)
        {
            MenuToggleItem button = new MenuToggleItem();
            // A negative index is the all-players case. Its hotkey digit works out to 0, because
            // -1 + 1 = 0.
            button.Text = localPlayerIndex >= 0?
                $"Player {localPlayerIndex + 1}" : "All Players";
            button.ToolTips.Text = localPlayerIndex >= 0?
                $"Enables you to control the ships of Player {localPlayerIndex + 1}.\n\nNewly-placed ships will be given to Player {localPlayerIndex + 1}.\n\nHotkey Ctrl-Alt-{localPlayerIndex + 1}"
                : $"Enables you to control the ships of all players.\n\nNewly-placed ships will be given to Player 1.\n\nHotkey Ctrl-Alt-{localPlayerIndex + 1}";
            button.Selected += (a, b) =>
            {
                // The lambda captures its own localPlayerIndex parameter, so each button writes
                // the index it was created for.
                _editor.GameState.GameRoot.PlayerState.LocalPlayerIndex = localPlayerIndex;
            };
            return button;
        }

        private void OnHandlingHotkeys(object? sender, EventArgs e)
        {
            // Here i is the array position, so Key.D0 + i matches the digit shown in each tooltip.
            // For example, Player 3 sits at position 3 and answers to Ctrl-Alt-3.
            for (int i = 0; i < _indexButtons.Length; i++)
            {
                MenuToggleItem button = _indexButtons[i];
                // Buttons whose input is disabled ignore their hotkey. Selecting a button through
                // IsSelected is meant to reach the same Selected handler that a click does.
                if (button.IsInputEnabled &&
                    Keyboard.KeysWerePressed(
                        Key.Control, Key.Alt, Key.D0 + i))
                {
                    button.IsSelected = true;
                }
            }
        }

        private void OnUpdatingUIState(object? sender, EventArgs e)
        {
            for (int i = -1; i < 4; i++)
            {
                // Exactly one button matches an index from -1 to 3. Any other value leaves every
                // button unselected.
                _indexButtons[i + 1].IsSelected =
                    _editor.GameState.GameRoot.PlayerState.LocalPlayerIndex == i;
            }
        }

        #endregion
    }
}
