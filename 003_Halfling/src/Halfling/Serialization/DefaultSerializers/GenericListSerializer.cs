/*
 * Serializes List<T> and IList<T> as a plain T array. Writing copies the elements out through
 * ICollection<T>. Reading asks the generic reader for a T array and passes it to the List<T>
 * constructor that takes IEnumerable<T>.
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
    /// Serializer for Lists of any type.
    /// </summary>
    [DefaultSerializer]
    public class GenericListSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(IList<>));
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // Count and CopyTo are reached through ICollection<T> so that the same calls work for
            // List<T> and for any IList<T> implementation, whose concrete type may implement them
            // explicitly.
            Type collectionType = typeof(ICollection<>).MakeGenericType(type.GetGenericArguments());
            // The array is sized from Count, so an empty list gives a zero-length array and CopyTo
            // copies nothing.
            Array list = Array.CreateInstance(type.GetGenericArguments()[0], (int)collectionType.GetProperty("Count").GetValue(obj));
            collectionType.InvokeMember("CopyTo", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.Public, null, obj, new object[]
            {
                list, 
                0
            });
            // Passing the array's own type makes the data go out as T[], which matches the array
            // type Read asks for.
            writer.Write(list, list.GetType(), WriteFlags.None, progressTracker);
        }

        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(IList<>));
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            // An interface cannot be constructed, so IList<T> is read back as a List<T>.
            if (type.GetGenericTypeDefinition() == typeof(IList<>))
            {
                type = typeof(List<>).MakeGenericType(type.GetGenericArguments());
            }
            Type typeT = type.GetGenericArguments()[0];
            Type typeIEnumerableOfT = typeof(IEnumerable<>).MakeGenericType(new Type[] { typeT });
            Array list = (Array)reader.Read(typeT.MakeArrayType(), ReadFlags.None, progressTracker);
            // The IEnumerable<T> constructor copies the elements, so the returned list keeps its
            // own storage apart from the read array.
            ConstructorInfo c = type.GetConstructor(new Type[] { typeIEnumerableOfT });
            if (c == null)
            {
                throw new Exception("Unable to find constructor for generic List.");
            }
            object l = c.Invoke(new object[] { list });
            return l;
        }
    }
}
