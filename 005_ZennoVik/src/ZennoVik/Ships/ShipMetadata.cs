using System;
using System.Linq;
using Halfling.Gui.Dialogs;
using Halfling.Input;
using Halfling.Serialization;

namespace ZennoVik.Ships
{
	/// <summary>
	/// A serializable component of a ship that represents the ship's name and which player owns it.
	/// </summary>
	internal class ShipMetadata : ShipComponent
	{
		private string p_shipName;

		public ShipMetadata(string shipName, int playerIndex)
		{
			if (shipName == null)
			{
				throw new ArgumentNullException("shipName");
			}

			p_shipName = shipName;
			PlayerIndex = playerIndex;
		}

		/// <summary>
		/// Gets/sets the name of this ship.
		/// </summary>
		[Serial]
		public string ShipName
		{
			get { return p_shipName; }
			set
			{
				if (!IsValidShipName(value))
				{
					throw new System.InvalidOperationException(string.Format("Ship name '{0}' is not a valid ship name.", value));
				}
				if (value != p_shipName)
				{
					p_shipName = value;
					Ship.Name = string.Format("Ship: {0}", value);
				}
			}
		}

		/// <summary>
		/// Gets/sets which player owns this ship.
		/// </summary>
		[Serial]
		public int PlayerIndex
		{
			get;
			set;
		}

		public async void ShowRenameDialog()
		{
			string s = await TwoButtonTextEntryDialog.Show("\"What should we christen her, captain?\"", ShipName);
			if (s != null && IsValidShipName(s))
			{
				ShipName = s;
			}
		}

		public static bool IsValidShipName(string shipName)
		{
			if (shipName == null)
			{
				throw new ArgumentNullException("shipName");
			}

			return shipName.All(c => CharFilters.FileName(c) != 0);
		}
	}
}
