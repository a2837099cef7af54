/*
 * Gives scripts a read-only view of game state. Each member reads the wrapped GameRoot when
 * accessed rather than caching anything. Members that do not apply in the current mode or
 * selection give null, 0 or false.
 */
using System;
using System.Linq;
using Halfling;
using ZennoVik.Game.BountyMode;
using ZennoVik.Game.CreativeMode;
using ZennoVik.Game.Gui;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Game
{
	public class GameScriptAccess
	{
		readonly GameRoot _game;


		/// <summary>
		/// Initialize a new instance of the GameScriptAccess class
		/// </summary>
		/// <param name="game"></param>
		internal GameScriptAccess(GameRoot game)
		{
			if(game == null)
				throw new ArgumentNullException(nameof(game));
			_game = game;
		}




		public ShipScriptAccess SelectedShip => _game.PlayerInput.SingleSelectedShip?.ScriptAccess;

		public int PlayerSignificantShipCount => _game.Ships.LocalPlayerShips.Count(s => s.IsSignificant);

		public float ElapsedSeconds => (float)_game.Clock.Time;

		/// <summary>
		/// Gives 0 outside bounty mode.
		/// </summary>
		public int NumBountiesCompleted => (_game.Mode as BountyModeManager)?.NumBountiesCompleted ?? 0;

		public bool RepairUIOpen => ((Halfling.Gui.Widget)_game.Gui.ShipGui.RepairToolbox).WidgetActive;

		public bool BuildUIOpen => ((Halfling.Gui.Widget)_game.Gui.ShipGui.BuildToolbox).WidgetActive;

		public bool BlueprintsUIOpen => _game.Gui.ShipGui.BuildToolbox.IsEditingBlueprints;

		public string TutorialPageOpen => _game.Gui.TutorialGui.TutorialPageOpened?.ID;


		public bool IsBountyMode => _game.Mode is BountyModeManager;


		public bool IsCreativeMode => _game.Mode is CreativeModeManager;


		/// <summary>
		/// Returns true only while the current selection state is adding a part whose categories
		/// include the given name. Any other state gives false.
		/// </summary>
		public bool HasPartCategoryInHand(string category)
		{
			return (_game.Gui.GetSelectionState() as AddPartState)?.Part.TypeCategories.Contains(new PartCategory(category)) == true;
		}
	}
}
