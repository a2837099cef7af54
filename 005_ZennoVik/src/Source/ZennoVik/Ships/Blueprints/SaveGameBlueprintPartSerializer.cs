/*
 * Writes blueprint parts so each distinct part's data goes out once and later references write
 * only its ID, matching the UniqueID field and null marker the load-side deserializer reads.
 */
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using System;
using System.Collections.Generic;

namespace ZennoVik.Ships.Blueprints
{
  internal class SaveGameBlueprintPartSerializer : IGenericSerializer
  {
    private readonly Dictionary<BlueprintPart, int> _idsByPart = new Dictionary<BlueprintPart, int>();

    public bool CanWrite(Type type)
    {
      return type == typeof(BlueprintPart);
    }

    public void Write(
      GenericSerialWriter writer,
      object obj,
      Type type,
      ProgressTracker progressTracker)
    {
      BlueprintPart part = (BlueprintPart) obj;
      if (part != null)
      {
        int id;
        if (this._idsByPart.TryGetValue(part, out id))
        {
          writer.Write("UniqueID", id);
        }
        else
        {
          // IDs count up from int.MinValue, so the third part gets int.MinValue + 2. Even at Count
          // = int.MaxValue the result is -1, so the null marker is never reached.
          int newId = int.MinValue + this._idsByPart.Count;
          // The part is registered before its body is written, so any reference back to this part
          // met while writing it emits only the ID.
          this._idsByPart.Add(part, newId);
          writer.Write("UniqueID", newId);
          writer.Write(part, WriteFlags.NoGenericMetadata, progressTracker);
        }
      }
      else
        writer.Write("UniqueID", int.MaxValue);
    }
  }
}
