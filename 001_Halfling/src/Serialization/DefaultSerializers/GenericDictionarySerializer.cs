/*
 * Writes Dictionary or IDictionary values as an array of KeyValuePair elements. Reads them back by
 * reading that array, building a Dictionary and calling Add for each pair. The pairs themselves
 * are written and read by whichever serializer handles KeyValuePair, such as
 * KeyValuePairSerializer. Reflection is used throughout because the key and value types are known
 * only at run time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// This class is a generic serializer/deserializer for <see cref="Dictionary{TKey,TValue}"/> data.
    /// </summary>
    [DefaultSerializer]
    public class GenericDictionarySerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            // The type must be closed, with no unbound type parameters, and its definition must be
            // exactly one of the two listed. Other dictionary implementations do not match.
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (
                    type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
                    type.GetGenericTypeDefinition() == typeof(IDictionary<,>)
                );
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // Write dictionaries as a list of KeyValuePairs.
            Type[] genericArgs = type.GetGenericArguments();
            Type keyValPairType = typeof(KeyValuePair<,>).MakeGenericType(genericArgs);

            // KeyValuePairs will be written out as an array.
            int count = (int)typeof(ICollection<>).MakeGenericType(keyValPairType).GetProperty("Count").GetValue(obj, null);
            Array keyValPairArr = Array.CreateInstance(keyValPairType, count);

            // Enumerate KeyValuePairs
            IEnumerable objEnumerator = (IEnumerable)obj;
            int i = 0;
            // Pairs are stored in the dictionary's enumeration order, which is also the order Add
            // replays them on read.
            foreach (var kvp in objEnumerator)
            {
                keyValPairArr.SetValue(kvp, i);
                i++;
            }

            // Write array.
            writer.Write(keyValPairArr, progressTracker: progressTracker);
        }

        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (
                    type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
                    type.GetGenericTypeDefinition() == typeof(IDictionary<,>)
                );
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            // If dictionary type is an IDictionary, change to dictionary type.
            Type[] genericArgs = type.GetGenericArguments();
            if (type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
            {
                // An interface cannot be constructed, so an IDictionary-typed value is rebuilt as
                // a Dictionary with the same type arguments.
                type = typeof(Dictionary<,>).MakeGenericType(genericArgs);
            }

            // Read dictionaries as a list of KeyValuePairs.
            Type dictKeyType = genericArgs[0];
            Type dictValType = genericArgs[1];
            Type keyValPairType = typeof(KeyValuePair<,>).MakeGenericType(genericArgs);
            PropertyInfo keyImpl = keyValPairType.GetProperty("Key");
            PropertyInfo valImpl = keyValPairType.GetProperty("Value");

            // KeyValuePairs will be read in as an array.
            Type keyValPairArrType = keyValPairType.MakeArrayType();
            Array keyValPairArr = (Array)reader.Read(keyValPairArrType, ReadFlags.None, progressTracker: progressTracker);

            // Create an empty dictionary.
            ConstructorInfo defaultConstructor = type.GetConstructor(new Type[]{ });
            // Construct dictionary.
            object dict = defaultConstructor.Invoke(new object[] { });

            // Find add implementation
            MethodInfo addImpl = type.GetMethod("Add", new Type[] { dictKeyType, dictValType });

            // Add to dictionary.
            for (int i = 0; i < keyValPairArr.Length; i++)
            {
                object val = keyValPairArr.GetValue(i);
                object key = keyImpl.GetValue(val, null);
                object valF = valImpl.GetValue(val, null);
                // Dictionary.Add throws on a duplicate or null key. Through Invoke it surfaces as
                // a TargetInvocationException, so a stream with a repeated key fails the whole
                // read.
                addImpl.Invoke(dict, new object[] { key, valF });
            }

            // Return dict
            return dict;
        }
    }

}
