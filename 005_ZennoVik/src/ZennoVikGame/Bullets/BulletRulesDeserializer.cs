/*
 * Reads BulletRules reflectively and, as a side effect, records each result in the caller's
 * dictionary under its ID. The caller can use that dictionary as a lookup once loading is done.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Bullets
{
    internal class BulletRulesDeserializer : IGenericDeserializer
    {
        private readonly IDictionary<string, BulletRules> _rulesById;
        public BulletRulesDeserializer(IDictionary<string, BulletRules> rulesById)
        {
            if (rulesById == null)
                throw new ArgumentNullException("rulesById");

            _rulesById = rulesById;
        }

        public bool CanRead(Type type)
        {
            return type == typeof(BulletRules);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            BulletRules rules = reader.Read<BulletRules>(reflective: true, progressTracker: progressTracker);

            // Add, unlike the indexer, throws when the ID is already present, so two rules sharing
            // an ID fail the read.
            _rulesById.Add(rules.ID, rules);

            return rules;
        }
    }
}
