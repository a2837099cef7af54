/*
 * Writes blueprint part references so that each part's body is stored once per serializer
 * instance. The first write of a part assigns the next id counting up from int.MinValue
 * (-2147483648, then -2147483647) and writes that id followed by the part. Later writes of the
 * same part write only the id, and null writes int.MaxValue.
 */
namespace ZennoVik.Ships.Blueprints
{
    using System;
    using System.Collections.Generic;
    using Halfling.Serialization;
    using Halfling.Serialization.Generic;

    internal class SaveGameBlueprintPartSerializer
        : IGenericSerializer
    {
        private readonly Dictionary<BlueprintPart, int> _idsByPart = new Dictionary<BlueprintPart, int>();

        public bool CanWrite(Type type)
        {
            return type == typeof(BlueprintPart);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            var part = (BlueprintPart)obj;
            if (part != null)
            {
                int id;
                if (!_idsByPart.TryGetValue(part, out id))
                {
                    id = int.MinValue + _idsByPart.Count;
                    // The id is recorded before the body is written. A reference back to this part
                    // from inside its own data therefore writes just the id.
                    _idsByPart.Add(part, id);
                    writer.Write("UniqueID", id);
                    writer.Write(part, true, false, progressTracker);
                }
                else
                    writer.Write("UniqueID", id);
            }
            else
                writer.Write("UniqueID", int.MaxValue);
        }
    }
}
