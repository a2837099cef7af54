/*
 * Turns serialized ship records back into Ship objects while a saved game loads, and turns
 * ship-rule records into ShipRules entries. Each ship record starts with a "UniqueID".
 * int.MaxValue stands for a null reference, and an ID already in _shipsById gives back that same
 * instance. Any other ID has its Ship built from the reader, with the owner ID and the dictionary
 * passed along. ShipRulesDeserializer reads each rule set and registers it by its ID in a
 * dictionary the caller owns.
 */
using System;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Parts;
using System.Collections.Generic;

namespace ZennoVik.Ships
{
    /// <summary>
    /// Deserializes ships as part of a LoadGameSerializer.
    /// </summary>
    internal class LoadGameShipDeserializer : IGenericDeserializer
    {
        /// <summary>
        /// Owner ID passed to every Ship this deserializer constructs.
        /// </summary>
        private readonly int _defaultOwnerID;
        /// <summary>
        /// Ships decoded so far, keyed by their serialized ID; this class only looks entries up and
        /// never adds to it, but hands it to the Ship constructor.
        /// </summary>
        private readonly Dictionary<int, Ship> _shipsById
            = new Dictionary<int,Ship>();

        public LoadGameShipDeserializer(int defaultOwnerID)
        {
            _defaultOwnerID = defaultOwnerID;
        }

        public bool CanRead(Type type)
        {
            return type == typeof(Ship);
        }

        public object
        Read(
            GenericSerialReader reader,
            Type type,
            ProgressTracker progressTracker)
        {
            int uniqueID = reader.Read<int>("UniqueID");
            // int.MaxValue is the null marker written by SaveGameShipSerializer, so such a record
            // yields null.
            if (uniqueID != int.MaxValue)
            {
                Ship existing;
                // A repeated ID reuses the earlier instance, so two references to one ship still
                // point to one object after loading.
                if (!_shipsById.TryGetValue(uniqueID, out existing))
                {
                    existing
                        = new Ship(
                            reader,
                            _defaultOwnerID,
                            uniqueID,
                            _shipsById);
                }
                return existing;
            }
            return null;
        }
    }

    internal class ShipRulesDeserializer : IGenericDeserializer
    {
        /// <summary>
        /// Shared with the caller, who sees every rule set this deserializer reads.
        /// </summary>
        private readonly IDictionary<string, ShipRules> _rulesById;

        public ShipRulesDeserializer(IDictionary<string, ShipRules> rulesById)
        {
            if (rulesById == null)
            {
                throw new ArgumentNullException("rulesById");
            }
            _rulesById = rulesById;
        }

        public bool CanRead(Type type)
        {
            return type == typeof(ShipRules);
        }

        public object
        Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            var rules = reader.Read<ShipRules>(true, false, false, progressTracker);
            // IDictionary.Add throws ArgumentException when the key is already present, so two
            // rule sets with the same ID make the read fail.
            _rulesById.Add(rules.ID, rules);
            return rules;
        }
    }
}
