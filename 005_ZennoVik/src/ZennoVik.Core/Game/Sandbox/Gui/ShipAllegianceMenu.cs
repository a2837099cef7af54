/*
 * Builds an "Allegiance" submenu of four toggle buttons that set which player owns the ship by
 * writing Ship.Metadata.PlayerIndex. Clicking a button writes the index, and the game state's
 * hotkey event lets Alt plus a digit do the same. On each UI-state update, every button is
 * reselected from the stored index, so the metadata, not the toggles, holds the real value.
 */
using System;
using Halfling.Gui;
using ZennoVik.Ships;

namespace ZennoVik.Game.Sandbox.Gui
{
    class ShipAllegianceMenu : MenuSubCategory
    {
        private readonly Ship _ship;
        private readonly MenuToggleItem[] _playerButtons;

        public ShipAllegianceMenu(Ship ship, SandboxEditor editor)
        {
            if (ship == null) throw new ArgumentNullException("ship");
            if (editor == null) throw new ArgumentNullException("editor");

            _ship = ship;

            Text = "Allegiance";

            // Array position equals player index; both event handlers rely on this mapping.
            _playerButtons = new MenuToggleItem[4];

            for (int pi = 0; pi < 4; pi++)
            {
                _playerButtons[pi] = CreatePlayerButton(pi);
                MenuBox.AddChild(_playerButtons[pi]);
            }

            editor.GameState.HandlingHotkeys += OnHandlingHotkeys;
            editor.GameState.UpdatingUIState += OnUpdatingUIState;
        }


        private MenuToggleItem CreatePlayerButton(int playerIndex)
        {
            var ret = new MenuToggleItem()
            {
                Text = String.Format("Player {0}", playerIndex + 1),

                ToolTips = { Text = String.Format(
                    "Sets the allegiance of the selected ship(s) to Player {0}.\n\nHotkey: Alt-{0}",
                    playerIndex + 1) },
            };

            // playerIndex is this method's own parameter, so each lambda keeps its own value
            // rather than sharing the caller's loop variable.
            ret.Clicked += (a, b) => _ship.Metadata.PlayerIndex = playerIndex;

            return ret;
        }

        private void OnHandlingHotkeys(object sender, EventArgs e)
        {
            for (int pi = 0; pi < _playerButtons.Length; pi++)
            {
                var btn = _playerButtons[pi];

                // Buttons with input disabled get no hotkey.
                if (!btn.IsInputEnabled)
                    continue;

                var k1 = Halfling.Input.Key.Alt;
                // The digit key is an offset from D1: pi 0 gives D1 and pi 3 gives D1 + 3,
                // matching the Alt-n shown in the tooltip.
                var k2 = Halfling.Input.Key.D1 + pi;

                if (Halfling.App.Keyboard.KeysWerePressed(k1, k2))
                {
                    btn.IsSelected = true;
                    _ship.Metadata.PlayerIndex = pi;
                }
            }
        }

        private void OnUpdatingUIState(object sender, EventArgs e)
        {
            for (int pi = 0; pi < 4; pi++)
            {
                // A button is selected only on an exact match, so an index outside 0–3 leaves
                // every button unselected.
                _playerButtons[pi].IsSelected = (_ship.Metadata.PlayerIndex == pi);
            }
        }
    }
}
