/*
 * Writes a ReadOnlyCollection as a plain element array copied out through Count and CopyTo. On
 * read, it reads the array back and wraps it with Array.AsReadOnly for the element type. Only
 * closed ReadOnlyCollection types are accepted.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// This class is a generic serializer/deserializer for <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}"/> data.
    /// </summary>
    [DefaultSerializer]
    public class GenericROCSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (
                    type.GetGenericTypeDefinition() == typeof(ReadOnlyCollection<>)
                )
                ;
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // Write generic list as array.

            Type genericType = type.GetGenericArguments()[0];

            // Create array.
            Array arr = Array.CreateInstance(genericType, (int)type.InvokeMember("Count", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty,
                null, obj, new object[0]));
            // Copy elements into array.
            type.InvokeMember("CopyTo", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                null, obj, new object[] { arr, 0 });
            // Write array.
            writer.Write(arr, arr.GetType(), progressTracker: progressTracker);
        }
        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (
                    type.GetGenericTypeDefinition() == typeof(ReadOnlyCollection<>)
                )
                ;
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            // collection element type.
            Type elementType = type.GetGenericArguments()[0];

            // AsReadOnly is generic, so it is closed over the run-time element type before it can
            // be invoked on the array.
            MethodInfo readOnlyImpl = typeof(Array).GetMethod("AsReadOnly", BindingFlags.Public | BindingFlags.Static).MakeGenericMethod(new Type[] { elementType });

            Array arr = (Array)reader.Read(elementType.MakeArrayType(), ReadFlags.None, progressTracker: progressTracker);

            // The wrapper is a view over the array just read, and no other code holds that array.
            object readOnly = readOnlyImpl.Invoke(null, new object[] { arr });

            return readOnly;
        }
    }
}
