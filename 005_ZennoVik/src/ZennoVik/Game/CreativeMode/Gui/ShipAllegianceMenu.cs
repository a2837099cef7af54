/*
 * Offers one button per player (1 to 4) that reassigns the allegiance of every currently selected
 * ship. Before input each frame the buttons are refreshed from the selection, so each shows
 * whether any selected ship belongs to that player.
 */
using System;
using Halfling.Gui;
using ZennoVik.Game.Gui;
using ZennoVik.Ships;
using System.Linq;

namespace ZennoVik.Game.CreativeMode.Gui
{
	internal class ShipAllegianceMenu : MenuSubCategory
	{
		private readonly GameRoot _game;
		private readonly MenuToggleItem[] _playerButtons;

		public ShipAllegianceMenu(GameRoot game)
		{
			// Validate our inputs.
			if (game == null) throw new ArgumentNullException("game");

			_game = game;
			Text = "Allegiance";

			// Create a menu item for each player.
			_playerButtons = new MenuToggleItem[4];
			for (int k = 0; k < 4; k++)
			{
				_playerButtons[k] = CreatePlayerButton(k);
				MenuBox.AddChild(_playerButtons[k]);
			}

			this.BeforeInputWhileActive(OnUpdatingUIState);
		}

		private MenuToggleItem CreatePlayerButton(int playerIndex)
		{
			MenuToggleItem button = new MenuToggleItem();
			button.Text = $"Player {(playerIndex + 1)}";
			button.ToolTips.Text = $"Sets the allegiance of the selected ship(s) to Player {(playerIndex + 1)}.";
			button.Clicked +=
				(a, b) =>
				{
					// Clicking applies to all selected ships at once; an empty selection changes
					// nothing.
					foreach (Ship ship in _game.PlayerInput.SelectedShips)
						ship.Metadata.PlayerIndex = playerIndex;
				};
			return button;
		}

		private void OnUpdatingUIState(object sender, EventArgs e)
		{
			for (int k = 0; k < 4; k++)
			{
				// Several buttons can light at once for a mixed selection; with nothing selected,
				// none do.
				_playerButtons[k].IsSelected = _game.PlayerInput.SelectedShips.Any((ship) => ship.Metadata.PlayerIndex == k);
			}
		}
	}
}
