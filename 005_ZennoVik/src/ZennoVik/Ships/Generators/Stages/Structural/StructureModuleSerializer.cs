/*
 * Serializes StructureModule values polymorphically. Writing stores the concrete class's short
 * name under "Type" and then writes the object. Reading looks that name up in
 * GetAllStructureModuleTypes and reads the object as that type. Both sides match only the exact
 * StructureModule type, not its subclasses.
 */
using System;
using System.Linq;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Generators.Stages.Structural
{
    internal class StructureModuleSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(StructureModule);
        }
        public void Write(GenericSerialWriter writer, object obj, Type type,
                          ProgressTracker progressTracker)
        {
            writer.Write("Type", obj.GetType().Name);
            writer.Write(obj);
        }

        public bool CanRead(Type type)
        {
            return type == typeof(StructureModule);
        }
        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            string typename = reader.Read<string>("Type");
            // First throws if no type has the name. Matching ignores namespaces, so two modules
            // with the same short name resolve to whichever is listed first.
            Type fulltype = StructureModule.GetAllStructureModuleTypes().First(t => t.Name == typename);
            return reader.Read(fulltype);
        }
    }
}
