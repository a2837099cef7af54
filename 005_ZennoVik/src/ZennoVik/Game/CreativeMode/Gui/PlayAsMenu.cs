/*
 * Builds a toggle menu for choosing which local player the user controls, with one button for all
 * players and one each for players 1 to 4. Buttons write the choice into the game's player state
 * when selected; before input each frame the toggles are re-synced from that state, and after
 * input the PlayAs hotkeys select the matching button.
 */
using System;
using Halfling.Gui;
using ZennoVik.Game.Gui;

namespace ZennoVik.Game.CreativeMode.Gui
{
	internal class PlayAsMenu : MenuCategory
	{
		private readonly GameRoot _game;
		private readonly MenuToggleItem[] _indexButtons;

		public PlayAsMenu(GameRoot game)
		{
			if (game == null) throw new ArgumentNullException("game");

			// Adjust our styling for this menu.
			StateNormalNineSlice.Flags = NineSliceFlags.Edges;
			StateHighlightedNineSlice.Flags = NineSliceFlags.Edges;
			StatePressedNineSlice.Flags = NineSliceFlags.Edges;
			StateDisabledNineSlice.Flags = NineSliceFlags.Edges;

			_game = game;
			Text = "Play As...";
			ToolTips.Text = "Change which player you control.";

			// Create a menu item for each player.
			_indexButtons = new MenuToggleItem[5];
			// Slot k+1 holds local index k, so slot 0 is All Players (-1) and slots 1 to 4 are
			// players 0 to 3.
			for (int k = -1; k < 4; k++)
			{
				_indexButtons[k + 1] = CreateIndexButton(k);
				MenuBox.AddChild(_indexButtons[k + 1]);
			}

			this.BeforeInputWhileActive(OnUpdatingUIState);
			this.AfterInputWhileActive(OnHandlingHotkeys);
		}

		private MenuToggleItem CreateIndexButton(int localPlayerIndex)
		{
			MenuToggleItem button = new MenuToggleItem();
			button.Text = localPlayerIndex >= 0 ? $"Player {(localPlayerIndex + 1)}" : "All Players";
			button.ToolTips.Text = localPlayerIndex >= 0 ?
				$"Enables you to control the ships of Player {(localPlayerIndex + 1)}.\n\nNewly-placed ships will be given to Player {(localPlayerIndex + 1)}.\n\nHotkey Ctrl-Alt-{(localPlayerIndex + 1)}" :
				$"Enables you to control the ships of all players.\n\nNewly-placed ships will be given to Player 1.\n\nHotkey Ctrl-Alt-{(localPlayerIndex + 1)}";

			button.Selected +=
				(a, b) =>
				{
					_game.PlayerState.LocalPlayerIndex = localPlayerIndex;
				};
			return button;
		}

		private void OnHandlingHotkeys(object sender, EventArgs e)
		{
			for (int k = 0; k < _indexButtons.Length; k++)
			{
				MenuToggleItem button = _indexButtons[k];
				// Hotkey k maps to slot k, so the first hotkey picks All Players; disabled buttons
				// ignore their hotkey.
				if (button.IsInputEnabled && Inputs.PlayAs[k].WasPressed)
					button.IsSelected = true;
			}
		}

		private void OnUpdatingUIState(object sender, EventArgs e)
		{
			for (int k = -1; k < 4; k++)
			{
				_indexButtons[k + 1].IsSelected = _game.PlayerState.LocalPlayerIndex == k;
			}
		}
	}
}
