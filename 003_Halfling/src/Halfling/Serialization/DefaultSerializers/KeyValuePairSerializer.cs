/*
 * Serializes KeyValuePair<TKey,TValue> as two named entries, Key and then Value, each written
 * under its declared generic argument type. Reading reads both entries by name and rebuilds the
 * pair through its two-argument constructor. The pair arrays built by the dictionary serializer
 * have elements of this type.
 */
using System;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.ObjectText;
using System.Collections.Generic;
using System.Reflection;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// Serializer for generic KeyValuePairs.
    /// </summary>
    [DefaultSerializer]
    public class KeyValuePairSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            Type keyType = type.GetGenericArguments()[0];
            Type valueType = type.GetGenericArguments()[1];
            // The pair arrives boxed, and its Key and Value are read by reflection because TKey
            // and TValue are known only at run time.
            object key = type.GetProperty("Key").GetValue(obj, null);
            object value = type.GetProperty("Value").GetValue(obj, null);
            // The declared argument types are passed instead of the values' runtime types, so Read
            // can ask for the same types by name.
            writer.Write("Key", key, keyType, WriteFlags.None, progressTracker);
            writer.Write("Value", value, valueType, WriteFlags.None, progressTracker);
        }

        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            Type keyType = type.GetGenericArguments()[0];
            Type valueType = type.GetGenericArguments()[1];
            // Both entries are read under the names Write used, in the same order: Key, then
            // Value.
            object key = reader.Read("Key", keyType, ReadFlags.None, progressTracker);
            object value = reader.Read("Value", valueType, ReadFlags.None, progressTracker);
            // KeyValuePair's properties have no setters, so its public (TKey, TValue) constructor
            // is the way the pair is rebuilt.
            ConstructorInfo c = type.GetConstructor(new Type[]
            {
                keyType, 
                valueType
            });
            if (c == null)
            {
                throw new Exception("Unable to find constructor for KeyValuePair.");
            }
            object kvp = c.Invoke(new object[]
            {
                key, 
                value
            });
            return kvp;
        }
    }
}
