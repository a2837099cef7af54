/*
 * Holds the game design data read from an object-text file. The [Serial] fields are filled by
 * reflective reading. Ship and bullet rules met during that read are also recorded by id in two
 * private dictionaries through custom deserializers. Deserialize must run before the id or color
 * lookups.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Audio;
using Halfling.Graphics;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using ZennoVik.Bullets;
using ZennoVik.Game;
using ZennoVik.Game.BountyMode;
using ZennoVik.Game.CreativeMode;
using ZennoVik.Menus;
using ZennoVik.Ships;
using ZennoVik.Ships.AI;

namespace ZennoVik {

    /// <summary>
    /// Game rules. All numerical game design choices are read from this file.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    internal class Rules {
        [Serial] public ShipRules PlayerShips;
        [Serial] public ShipRules Asteroids;
        [Serial] public GameRules Game;
        [Serial] public MenuRules Menus;
        [Serial] public BountyModeRules BountyMode;
        [Serial] public CreativeModeRules CreativeMode;
        [Serial] public Dictionary<string, ShipAIRules> ShipAIs;
        [Serial] public Color[] AllegianceColors;

        private readonly Dictionary<string, ShipRules> _shipRulesById = new Dictionary<string, ShipRules>();
        private readonly Dictionary<string, BulletRules> _bulletRulesById = new Dictionary<string, BulletRules>();

        public void Deserialize(GenericSerialReader reader, ProgressTracker pt) {
            if (reader == null) { throw new ArgumentNullException(nameof(reader)); }

            // Must register the deserializers in the proper order
            reader = reader.GetReaderWithCustomDeserializers(new IGenericDeserializer[] {
                new ShipRulesDeserializer(_shipRulesById),
                new BulletRulesDeserializer(_bulletRulesById) });

            reader.ReflectiveRead(this, false, pt);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an id not seen during
        /// deserialization.
        /// </summary>
        public ShipRules GetShipRules(string id) { return _shipRulesById[id]; }

        public BulletRules GetBulletRules(string id) { return _bulletRulesById[id]; }

        public Color GetAllegianceColor(int playerIndex) {
            // Entry 0 is the fallback and player i uses entry i+1. With five colors, players 0–3
            // map to entries 1–4, and -1 or 4 get entry 0.
            if (playerIndex >= 0 && playerIndex < AllegianceColors.Length - 1) {
                return AllegianceColors[playerIndex + 1];
            }
            return AllegianceColors[0];
        }
    }
}
