using Halfling.Serialization;
using Halfling.Serialization.Generic;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZennoVik.Ships.Blueprints
{
  internal class LoadGameBlueprintPartDeserializer : IGenericDeserializer
  {
    private readonly Dictionary<int, BlueprintPart> _partsById = new Dictionary<int, BlueprintPart>();

    public bool CanRead(Type type)
    {
      return type == typeof(BlueprintPart);
    }

    public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
    {
      int num = reader.Read<int>("UniqueID");
      if (num == int.MaxValue)
        return null;
      BlueprintPart blueprintPart;
      if (!this._partsById.TryGetValue(num, out blueprintPart))
        blueprintPart = new BlueprintPart(reader, num, this._partsById);
      return blueprintPart;
    }
  }
}
