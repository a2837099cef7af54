/*
 * Serializes a value whose declared type is exactly object by writing its runtime type under
 * "Type" and then the value under "Value", so Read can learn the concrete type before reading the
 * value. Null is recorded as the NullType marker with no "Value" entry, and Read returns null when
 * it finds that marker.
 */
using System;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// This class is a generic serializer/deserializer for any the most basic type of object: <see cref="Object"/> itself.
    /// </summary>
    [DefaultSerializer]
    public partial class ObjectSerializer : IGenericSerializer, IGenericDeserializer
    {
        /// <summary>
        /// Only object itself matches; subclasses and other declared types are left to other
        /// serializers.
        /// </summary>
        public bool CanWrite(Type type)
        {
            return type == typeof(object);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            if (obj != null)
            {
                writer.Write("Type", (object)obj.GetType());
                // Written only after "Type", so Read always finds the type before the value.
                writer.Write("Value", obj, progressTracker: progressTracker);
            }
            else
            {
                writer.Write("Type", (object)typeof(NullType));
            }
        }

        public bool CanRead(Type type)
        {
            return type == typeof(object);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            // Read type out.
            Type objType = reader.Read<Type>("Type");
            // Read value as type.
            if (objType != typeof(NullType))
            {
                return reader.Read("Value", objType, progressTracker: progressTracker);
            }
            else
            {
                return null;
            }
        }
    }

}
