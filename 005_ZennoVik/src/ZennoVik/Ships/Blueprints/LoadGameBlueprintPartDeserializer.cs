/*
 * Reads blueprint part references in the format SaveGameBlueprintPartSerializer writes, turning
 * the sentinel id int.MaxValue into null. An id already in _partsById returns the stored instance
 * without reading further. Otherwise the BlueprintPart constructor reads the part, receiving the
 * reader, the id and the map.
 */
namespace ZennoVik.Ships.Blueprints
{
    using System;
    using System.Collections.Generic;
    using Halfling.Serialization;
    using Halfling.Serialization.Generic;

    internal class LoadGameBlueprintPartDeserializer
        : IGenericDeserializer
    {
        private readonly Dictionary<int, BlueprintPart> _partsById = new Dictionary<int, BlueprintPart>();

        public bool CanRead(Type type)
        {
            return type == typeof(BlueprintPart);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            int id = reader.Read<int>("UniqueID");
            if (id == int.MaxValue)
                return null;
            else
            {
                BlueprintPart obj;
                if (!_partsById.TryGetValue(id, out obj))
                    obj = new BlueprintPart(reader, id, _partsById);

                return obj;
            }
        }
    }
}
