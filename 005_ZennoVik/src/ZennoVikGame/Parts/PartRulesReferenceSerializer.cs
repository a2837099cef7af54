/*
 * Writes PartRules as a reference made of ids instead of the full rules, in one of two formats.
 * With a ShipRules context given to the constructor, only the part id is written and it is
 * resolved within that context. Without one, the owning ship rules id and the part id are written
 * as named fields, and the ship rules are found through the global rules. A reader must be built
 * with the same null or non-null context as the writer, since the two formats differ.
 */
using System;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Parts
{
    internal class PartRulesReferenceSerializer
        : IGenericSerializer, IGenericDeserializer
    {
        private readonly ShipRules _shipRules;
        public PartRulesReferenceSerializer(ShipRules shipRules)
        {
            // Allowed to be null.
            _shipRules = shipRules; 
        }

        public bool CanWrite(Type type)
        {
            return type == typeof(PartRules);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            PartRules partRules = (PartRules)obj;
            if (_shipRules == null)
            {
                // Without a context the ship rules id is stored too, so the part can be found
                // among all rule sets.
                writer.Write("ShipRules", partRules.ShipRules.ID);
                writer.Write("PartRules", partRules.IDString);
            }
            else
            {
                writer.Write(partRules.IDString);
            }
        }

        public bool CanRead(Type type)
        {
            return type == typeof(PartRules);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            if (_shipRules == null)
            {
                string datName = reader.Read<string>("ShipRules");
                string partID = reader.Read<string>("PartRules");
                // The named ship rules are looked up globally, then the part inside them.
                ShipRules shipRules = ZennoVikApp.Rules.GetShipRules(datName);

                return shipRules.GetPartByID(partID);

            }
            else
            {
                string partID = reader.Read<string>();

                // Context mode assumes the part belongs to the ship rules given at construction.
                return _shipRules.GetPartByID(partID);
            }
        }
    }
}
