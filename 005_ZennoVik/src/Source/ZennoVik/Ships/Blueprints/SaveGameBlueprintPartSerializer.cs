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
      BlueprintPart key = (BlueprintPart) obj;
      if (key != null)
      {
        int num;
        if (this._idsByPart.TryGetValue(key, out num))
        {
          writer.Write("UniqueID", num);
        }
        else
        {
          int count = int.MinValue + this._idsByPart.Count;
          this._idsByPart.Add(key, count);
          writer.Write("UniqueID", count);
          writer.Write(key, WriteFlags.NoGenericMetadata, progressTracker);
        }
      }
      else
        writer.Write("UniqueID", int.MaxValue);
    }
  }
}
