/*
 * Serializes Nullable values. The generic path writes a "HasValue" flag and, only when it is true,
 * the inner value under "Value" as the underlying type. The object-text path writes the inner
 * value straight into the node, or replaces the node with a Dummy for null. Reading treats a Dummy
 * node, or a false flag, as null.
 */
using System;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// This class is a generic serializer/deserializer for <see cref="Nullable{T}"/> data.
    /// </summary>
    [DefaultSerializer]
    public class NullableSerializer : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (
                    type.GetGenericTypeDefinition() == typeof(Nullable<>)
                )
                ;
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // Determine if value is null.
            bool hasValue = (obj != (object)null);

             // Write out flags.
            writer.Write("HasValue", hasValue);
            // Write out value.
            if (hasValue)
            {
                // Example: an int? holding 5 is written as an int under "Value".
                writer.Write("Value", obj, Nullable.GetUnderlyingType(type), progressTracker: progressTracker);
            }
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Determine if value is null.
            bool hasValue = (obj != (object)null);

            if (hasValue)
            {
                s.Write(node, obj, Nullable.GetUnderlyingType(type));
            }
            else
            {
                // The Dummy node is the only null marker in text form; Read checks for exactly
                // this node kind.
                Dummy.Replace(node);
            }
        }

        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (
                    type.GetGenericTypeDefinition() == typeof(Nullable<>)
                )
                ;
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            // Read out hasValue
            bool hasValue = reader.Read<bool>("HasValue");
            // Only read value if hasvalue is true.
            if (hasValue)
            {
                return reader.Read("Value", Nullable.GetUnderlyingType(type), progressTracker: progressTracker);
            }
            else
            {
                return null;
            }
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            // Get HasValue
            bool hasValue = !(node is Dummy);
            if (hasValue)
            {
                return s.Read(node, Nullable.GetUnderlyingType(type));
            }
            else
            {
                return null;
            }
        }
    }
}
