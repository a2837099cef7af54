/*
 * Writes a KeyValuePair as two named entries, "Key" then "Value", each under the declared generic
 * argument type. Read takes them back in the same order and builds the pair with its two-argument
 * constructor. Each half runs inside its own pushed progress slice, which is popped right after.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// This class is a generic serializer/deserializer for <see cref="KeyValuePair{TKey,TValue}"/> data.
    /// </summary>
    [DefaultSerializer]
    public class KeyValuePairSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (
                    type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>)
                );
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // Read out fields and write.
            Type[] genericArgs = type.GetGenericArguments();
            // Both type arguments are passed on as declared types, so an object-typed key or value
            // goes through the serializer chosen for object, not for its run-time type.
            Type keyType = genericArgs[0];
            Type valueType = genericArgs[1];

            object key = type.GetProperty("Key").GetValue(obj, null);
            object val = type.GetProperty("Value").GetValue(obj, null);

            // The null-conditional calls skip progress tracking entirely when no tracker is
            // supplied. Each push is matched by a pop before the next push.
            progressTracker?.PushSlice(0.5f, 1.0f);
            writer.Write("Key", key, keyType, progressTracker: progressTracker);
            progressTracker?.PopSlice();

            progressTracker?.PushSlice(0.5f, 1.0f);
            writer.Write("Value", val, valueType, progressTracker: progressTracker);
            progressTracker?.PopSlice();
        }
        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (
                    type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>)
                );
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            Type[] genericArgs = type.GetGenericArguments();
            Type keyType = genericArgs[0];
            Type valueType = genericArgs[1];

            // Read out fields.
            progressTracker?.PushSlice(0.5f, 1.0f);
            // Key is read before Value, the same order Write uses.
            object key = reader.Read("Key", keyType, progressTracker: progressTracker);
            progressTracker?.PopSlice();

            progressTracker?.PushSlice(0.5f, 1.0f);
            object val = reader.Read("Value", valueType, progressTracker: progressTracker);
            progressTracker?.PopSlice();

            // Now use reflection to create KeyValuePair
            ConstructorInfo defaultConstructor = type.GetConstructor(new Type[] { keyType, valueType });
            if (defaultConstructor == null)
            {
                throw new Exception("Unable to find constructor for KeyValuePair.");
            }
            // Construct KeyValuePair.
            object result = defaultConstructor.Invoke(new object[] { key, val });

            return result;
        }
    }

}
