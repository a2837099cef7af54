/*
 * Shows a column of five check buttons that choose which local player the sandbox user controls,
 * and writes the choice to GameRoot.LocalPlayerIndex. Index -1 means all players, and 0 to 3 mean
 * Players 1 to 4. Each button is stored at index + 1, so its array position matches its digit
 * hotkey. UI state updates keep the check marks in step with LocalPlayerIndex.
 */
using System;
using static Halfling.App;
using Halfling.Gui;

namespace ZennoVik.Game.Sandbox.Gui {
    class PlayerMenu : Box {
        private readonly SandboxEditor _editor;
        /// <summary>
        /// Optional. When set, it is hidden along with this menu after a choice is made.
        /// </summary>
        private readonly Box _parentMenu;
        private readonly CheckButton[] _indexButtons;

        public PlayerMenu(SandboxEditor editor, Box parentMenu) {
            if (editor == null) { throw new ArgumentNullException("editor"); }

            _editor = editor;
            _parentMenu = parentMenu;

            AutoHeight = true;
            Size = new Halfling.Geometry.IntVector2D(100, 0);
            LayoutMode = LayoutMode.Stretched;
            LayoutStretchedMode = LayoutStretchedMode.AutoHeight;
            UseStencil = true;

            _indexButtons = new CheckButton[5];

            // i runs from -1 to 3: position 0 holds All Players, and position 2 holds Player 2
            // (index 1).
            for (int i = -1; i < 4; i++) {
                _indexButtons[i + 1] = CreateIndexButton(i);
                Add(_indexButtons[i + 1]);
            }

            editor.GameState.HandlingHotkeys += OnHandlingHotkeys;
            editor.GameState.UpdatingUIState += OnUpdatingUIState;
        }

        private CheckButton CreateIndexButton(int localPlayerIndex) {
            // The All Players button gets digit 0 and Player n gets digit n, so Player 2 uses Key0
            // + 2. The All Players tooltip likewise shows Ctrl-Alt-0.
            CheckButton btn = new CheckButton {
                Size = new Halfling.Geometry.IntVector2D(0, 24),
                Text = localPlayerIndex >= 0 ? "Player " + (localPlayerIndex + 1) : "All Players",
                ToolTipText =
                    localPlayerIndex >= 0 ? string.Format("Enables you to control the ships of Player {0}.\n\nNewly-placed ships will be given to Player {0}.\n\nHotkey Ctrl-Alt-{0}", localPlayerIndex + 1)
                    : string.Format("Enables you to control the ships of all players.\n\nNewly-placed ships will be given to Player 1.\n\nHotkey Ctrl-Alt-{0}", localPlayerIndex + 1),
                ToolTip = _editor.GameState.ToolTipLabel,
                HotkeyCombo = new Halfling.Input.Key[] { Halfling.Input.Key.LeftAlt, Halfling.Input.Key.Key0 + (localPlayerIndex + 1) },
                DrawFlags = Halfling.Gui.DrawFlags.Border
            };
            btn.Clicked += OnIndexButtonClicked;
            return btn;
        }

        private void OnIndexButtonClicked(object sender, EventArgs e) {
            Visible = false;
            // Recovers the player index from the button's array position; for example, position 0
            // gives -1, meaning all players.
            int index = Array.IndexOf(_indexButtons, (CheckButton)sender) - 1;

            _editor.GameState.GameRoot.LocalPlayerIndex = index;

            if (_parentMenu != null) { _parentMenu.Visible = false; }
        }

        private void OnHandlingHotkeys(object sender, EventArgs e) {
            for (int i = 0; i < _indexButtons.Length; i++) {
                CheckButton button = _indexButtons[i];
                // Position i maps to Ctrl-Alt plus digit i, which matches the buttons' indices.
                // Disabled buttons are skipped.
                if (button.Enabled && Keyboard.KeysWerePressed(Halfling.Input.Key.LeftControl, Halfling.Input.Key.LeftAlt, Halfling.Input.Key.Key0 + i)) { OnIndexButtonClicked(button, EventArgs.Empty); }
            }
        }

        private void OnUpdatingUIState(object sender, EventArgs e) {
            // Exactly one button is checked when LocalPlayerIndex is between -1 and 3; any other
            // value leaves all of them unchecked.
            for (int i = -1; i < 4; i++) { _indexButtons[i + 1].Selected = _editor.GameState.GameRoot.LocalPlayerIndex == i; }
        }
    }
}
