/*
 * Sets up Bounty Mode. A new game places the starting ship at the origin, grants the starting
 * money and seeds the first bounties. State setup builds the GUI, hooks the per-frame bounty
 * update and may auto-select the player's ships.
 */
using System.Linq;
using ZennoVik.Ships;

namespace ZennoVik.Game.BountyMode
{
	partial class BountyModeManager
	{
		protected override void InitializeNewGame()
		{
			Ship ship = 
				Ship.CloneFromBlueprints(Rules.StartingShip, Game.PlayerState.LocalPlayerIndex, 
				                         false, false);
			
			ship.WorldCenter = Halfling.Geometry.Vector2D.Zero;

			Game.Ships.Add(ship);

			ship.InitializeToMax();
			
			Game.PlayerState.Money = Rules.StartingMoney;

			AddNewBounties(Rules.InitialBounties);
		}

		protected override void InitializeState()
		{
			CreateModeSpecificGui(Game.Gui);

			Game.AfterUpdate += OnAfterUpdate;

			if (!Settings.AllowShipDeselection)
			{
				// Auto select local player ships
				foreach (var ship in Game.Ships.LocalPlayerShips.Where(s => s.IsSignificant))
				{
					Game.PlayerInput.SelectedShips.Add(ship);
				}
			}
		}
	}
}
