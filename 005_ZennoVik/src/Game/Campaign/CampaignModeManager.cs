using System;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Networking;
using ZennoVik.Ships;

namespace ZennoVik.Game.Campaign
{
	/// <summary>
	/// Manages the state specific to campaign mode.
	/// </summary>
	class CampaignModeManager : GameModeManager
	{
		/// <summary>
		/// Gets the campaign rules.
		/// </summary>
		public CampaignRules Rules { get { return ZennoVikApp.Rules.Campaign; } }



		/// <summary>
		/// Creates a campaign mode manager.
		/// </summary>
		public CampaignModeManager() {}

		/// <summary>
		/// Deserializes a campaign mode manager.
		/// </summary>
		/// <exception cref="ArgumentNullException">reader is null.</exception>
		public CampaignModeManager(GenericSerialReader reader)
			: base(reader) {}



		/// <summary>
		/// Adds the local player's starting ship.
		/// </summary>
		protected override void InitializeModeState()
		{
			Ship ship = Ship.CloneFromBlueprints((Ship)Rules.StartingShip,
				(OwnerID)GameState.Messenger.UniqueID, GameState.GameRoot.LocalPlayerIndex, false);
			ship.Center = Vector2D.Zero;
			GameRoot.AddShip(ship, true, false);
		}
	}

	/// <summary>
	/// The rules for campaign mode.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	class CampaignRules
	{
		/// <summary>
		/// The object saver that was used to load these rules.
		/// </summary>
		[ObjectSaver]
		public IObjectSaver Saver;

		/// <summary>
		/// The ship the player starts the campaign with.
		/// </summary>
		[Serial]
		[PortableHash]
		public SerialSavedShip StartingShip;
	}
}
