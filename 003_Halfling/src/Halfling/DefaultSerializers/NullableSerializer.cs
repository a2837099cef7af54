/*
 * Serializes Nullable<T> by handing the underlying value to whatever serializer handles T. The
 * generic format writes a HasValue flag, and only when it is true a Value entry, and Read reads
 * them back in that order. In object text an absent value becomes a Dummy node and a present one
 * is written in place as a plain T, so Read tells the two cases apart by node type.
 */
using System;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.Binary;
using Halfling.ObjectText;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// Handles serialization of nullable types.
    /// </summary>
    [DefaultSerializer]
    public class NullableSerializer : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // A boxed nullable with no value arrives as null, and one with a value arrives as a
            // boxed T. That is why a null check on obj is enough, and why obj can be passed on
            // under the underlying type.
            bool hasValue = obj != null;
            writer.Write("HasValue", hasValue, false, false, null);
            if (hasValue)
            {
                writer.Write("Value", obj, Nullable.GetUnderlyingType(type), false, false, progressTracker);
            }
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            bool hasValue = obj != null;
            if (hasValue)
            {
                // The value is written directly into this node, so the text form of a present
                // value looks the same as a non-nullable T.
                s.Write(node, obj, Nullable.GetUnderlyingType(type), false, false, null);
            }
            else
            {
                Dummy.Replace(node);
            }
        }

        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            bool hasValue = reader.Read<bool>("HasValue", false, false, false, null);
            if (hasValue)
            {
                return reader.Read("Value", Nullable.GetUnderlyingType(type), false, false, false, progressTracker);
            }
            // Returning null, or a boxed T from the branch above, unboxes into the caller's
            // Nullable<T> as no value or that value.
            return null;
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            bool hasValue = !(node is Dummy);
            if (hasValue)
            {
                return s.Read(node, Nullable.GetUnderlyingType(type), false, false, false, null);
            }
            return null;
        }
    }
}
