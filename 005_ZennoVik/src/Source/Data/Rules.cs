/*
 * Holds the game's rule data, read reflectively from a generic serial reader. Fields marked Serial
 * are read from it, and those also marked PortableHash take part in a portable hash, which
 * AllegianceColors does not. Before reading, the constructor adds custom deserializers for ship
 * and bullet rules that are given the by-id dictionaries. The id lookups then read from those
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Assets;
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Bullets;
using ZennoVik.Game;
using ZennoVik.Game.Campaign;
using ZennoVik.Game.Sandbox;
using ZennoVik.Ships;
using ZennoVik.Menus;

namespace ZennoVik
{
	[ReflectivePortableHashable]
	[ReflectiveSerializable(Explicit = true)]
	internal class Rules
	{
		[ObjectSaver]
		public IObjectSaver Saver;

		[PortableHash]
		[Serial]
		public ShipRules PlayerShips;

		[PortableHash]
		[Serial]
		public ShipRules Asteroids;
        
		[PortableHash, Serial]
		public GameRules Game;
        
		[PortableHash, Serial] 
		public MenuRules Menus;

		[PortableHash, Serial] 
		public CampaignRules Campaign;

		[PortableHash, Serial]
		public SandboxRules Sandbox;

        [Serial]
        public Color[] AllegianceColors;

		/// <summary>
		/// Handed to the custom deserializers during construction. GetShipRules and GetBulletRules
		/// throw KeyNotFoundException for an unknown id.
		/// </summary>
		readonly Dictionary<string, ShipRules> _shipRulesById;
		readonly Dictionary<string, BulletRules> _bulletRulesById;

		public Rules(GenericSerialReader reader, ProgressTracker pt)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			_shipRulesById = new Dictionary<string, ShipRules>();
			_bulletRulesById = new Dictionary<string, BulletRules>();

			// The dictionaries must exist before this call because the deserializers receive them
			// here.
			reader = reader.GetReaderWithCustomDeserializers(new IGenericDeserializer[]
			{
				new ShipRulesDeserializer(_shipRulesById),
				new BulletRulesDeserializer(_bulletRulesById),
			});

			reader.ReflectiveRead(this, false, pt);
		}

		public ShipRules GetShipRules(string id)
		{
			return _shipRulesById[id];
		}

		public BulletRules GetBulletRules(string id)
		{
			return _bulletRulesById[id];
		}

        /// <summary>
        /// Entry 0 is the fallback, and player i uses entry i+1. For example, with 4 colours,
        /// players 0 to 2 get entries 1 to 3, while player 3 or -1 gets entry 0.
        /// </summary>
        public Color GetAllegianceColor(int playerIndex)
        {
            if (playerIndex >= 0 && playerIndex < AllegianceColors.Length - 1) return AllegianceColors[playerIndex + 1];
            return AllegianceColors[0];
        }
	}
}
