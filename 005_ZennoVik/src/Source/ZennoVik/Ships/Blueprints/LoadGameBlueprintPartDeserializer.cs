/*
 * Rebuilds blueprint parts from a save so that every reference carrying the same ID resolves to
 * one shared object, while a reserved ID stands for a null part.
 */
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
      int id = reader.Read<int>("UniqueID");
      // int.MaxValue is the marker the matching serializer writes for a null part.
      if (id == int.MaxValue)
        return null;
      BlueprintPart blueprintPart;
      // A known ID returns the part already built during this load. Read never adds to the
      // dictionary itself, but the constructor receives it.
      if (!this._partsById.TryGetValue(id, out blueprintPart))
        blueprintPart = new BlueprintPart(reader, id, this._partsById);
      return blueprintPart;
    }
  }
}
