/*
 * Serializes Dictionary<TKey,TValue> and IDictionary<TKey,TValue> by flattening the entries into a
 * KeyValuePair<TKey,TValue> array and handing that array to the generic writer, which does the
 * per-entry work. Reading asks for the same array type, creates an empty Dictionary and adds each
 * pair back in array order. The written form is therefore the same for both declared types.
 */
using System;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// Serializer for Dictionaries of any type.
    /// </summary>
    [DefaultSerializer]
    public partial class GenericDictionarySerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(IDictionary<,>));
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            Type[] typeArgs = type.GetGenericArguments();
            Type keyValuePairType = typeof(KeyValuePair<,>).MakeGenericType(typeArgs);
            // For a declared IDictionary<,> interface, GetProperty finds no Count because Count is
            // declared on ICollection<KeyValuePair<,>>, so the lookup falls back to that
            // interface.
            int count = (int)(type.GetProperty("Count") ?? typeof(ICollection<>).MakeGenericType(keyValuePairType).GetProperty("Count")).GetValue(obj, null);
            // The array is sized from Count before enumeration. For three entries it has indexes 0
            // to 2, filled in the dictionary's enumeration order.
            Array items = Array.CreateInstance(keyValuePairType, count);
            IEnumerable enumerable = (IEnumerable)obj;
            int i = 0;
            foreach (object current in enumerable)
            {
                items.SetValue(current, i);
                i++;
            }
            writer.Write(items, WriteFlags.None, progressTracker);
        }

        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(IDictionary<,>));
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            Type[] typeArgs = type.GetGenericArguments();
            // An interface has no constructor, so reading IDictionary<,> builds a concrete
            // Dictionary<,>, which the caller receives through the interface type.
            if (type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
            {
                type = typeof(Dictionary<,>).MakeGenericType(typeArgs);
            }
            Type keyType = typeArgs[0];
            Type valueType = typeArgs[1];
            Type keyValuePairType = typeof(KeyValuePair<,>).MakeGenericType(typeArgs);
            PropertyInfo keyProperty = keyValuePairType.GetProperty("Key");
            PropertyInfo valueProperty = keyValuePairType.GetProperty("Value");
            Type itemsType = keyValuePairType.MakeArrayType();
            Array items = (Array)reader.Read(itemsType, ReadFlags.None, progressTracker);
            // The parameterless constructor is used, so the rebuilt dictionary gets the default
            // key comparer whatever comparer the written one had.
            ConstructorInfo c = type.GetConstructor(new Type[0]);
            object dictionary = c.Invoke(new object[0]);
            MethodInfo addMethod = type.GetMethod("Add", new Type[]
            {
                keyType, 
                valueType
            });
            for (int i = 0; i < items.Length; i++)
            {
                object kvp = items.GetValue(i);
                object key = keyProperty.GetValue(kvp, null);
                object value = valueProperty.GetValue(kvp, null);
                // A duplicate key in the read array makes Add throw ArgumentException, which
                // Invoke passes on wrapped in a TargetInvocationException.
                addMethod.Invoke(dictionary, new object[]
                {
                    key, 
                    value
                });
            }
            return dictionary;
        }
    }
}
