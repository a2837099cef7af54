/*
 * Serializes ReadOnlyCollection<T> as a T array. Writing copies the elements out with Count and
 * CopyTo called by reflection. Reading turns the T array it reads into a collection with
 * Array.AsReadOnly<T>.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// Serializer for ReadOnlyCollections of any type.
    /// </summary>
    [DefaultSerializer]
    public class GenericROCSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ReadOnlyCollection<>);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            Type typeT = type.GetGenericArguments()[0];
            // Count is read by reflection because T is known only at run time, and an empty
            // collection gives a zero-length array.
            Array list = Array.CreateInstance(typeT, (int)type.InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public, null, obj, new object[0]));
            type.InvokeMember("CopyTo", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, obj, new object[]
            {
                list, 
                0
            });
            // The array's own type is passed, so the data goes out as T[], which matches the array
            // type Read asks for.
            writer.Write(list, list.GetType(), WriteFlags.None, progressTracker);
        }

        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ReadOnlyCollection<>);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            Type typeT = type.GetGenericArguments()[0];
            // AsReadOnly is a generic method, so it must be closed over T before Invoke can call
            // it.
            MethodInfo asReadOnlyMethod = typeof(Array).GetMethod("AsReadOnly", BindingFlags.Static | BindingFlags.Public).MakeGenericMethod(new Type[]
            {
                typeT
            });
            Array items = (Array)reader.Read(typeT.MakeArrayType(), ReadFlags.None, progressTracker);
            // AsReadOnly wraps the read array rather than copying it, so the returned collection
            // shows that array's elements in their stored order.
            object list = asReadOnlyMethod.Invoke(null, new object[]
            {
                items
            });
            return list;
        }
    }
}
