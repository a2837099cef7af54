/*
 * Deserializes BulletRules from object text and records each one in a caller-supplied dictionary
 * keyed by its ID. Lookups by ID can then find every rule read so far.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Collections;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace ZennoVik.Bullets {

    /// <summary>
    /// Reads in BulletRules from object text and caches them.
    /// </summary>
    internal class BulletRulesDeserializer : IGenericDeserializer {
        private readonly IDictionary<string, BulletRules> _rulesById;

        public BulletRulesDeserializer(IDictionary<string, BulletRules> rulesById) {
            if (rulesById == null) { throw new ArgumentNullException(nameof(rulesById)); }
            _rulesById = rulesById;
        }

        public bool CanRead(Type type) { return type == typeof(BulletRules); }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
            var bulletRules = reader.Read<BulletRules>(ReadFlags.SkipOtherDeserializers, progressTracker);
            // IDictionary.Add throws when the key already exists, so two rules that share an ID
            // fail the read instead of one overwriting the other.
            _rulesById.Add(bulletRules.ID, bulletRules);
            return bulletRules;
        }
    }
}
