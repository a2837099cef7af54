/*
 * Writes List, ListDataSource or IList values as an element array, copied out through Count and
 * CopyTo. Reads an element array and passes it to the target type's constructor that takes an
 * IEnumerable of the element type. A value declared as IList is rebuilt as a List.
 */
using System;
using System.Collections.Generic;
using Halfling.Gui.Components.DataBinding;
using Halfling.Serialization.Generic;
using System.Reflection;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// This class is a generic serializer/deserializer for <see cref="System.Collections.Generic.List{T}"/> data.
    /// </summary>
    [DefaultSerializer]
    public class GenericListSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (
                    type.GetGenericTypeDefinition() == typeof(List<>) ||
                    type.GetGenericTypeDefinition() == typeof(ListDataSource<>) ||
                    type.GetGenericTypeDefinition() == typeof(IList<>)
                );
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // Write generic list as array.

            // If type is an IList, Count and CopyTo are declared on ICollection.
            if (type.GetGenericTypeDefinition() == typeof(IList<>))
            {
                // Reflection lookups on an interface type do not search its base interfaces, so
                // Count and CopyTo would not be found on IList itself.
                type = typeof(ICollection<>).MakeGenericType(type.GetGenericArguments());
            }

            // Create array.
            Array arr = Array.CreateInstance(type.GetGenericArguments()[0], (int)type.GetProperty("Count").GetValue(obj));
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
                    type.GetGenericTypeDefinition() == typeof(List<>) ||
                    type.GetGenericTypeDefinition() == typeof(ListDataSource<>) ||
                    type.GetGenericTypeDefinition() == typeof(IList<>)
                );
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            // If type is an IList, redefine type as List.
            if (type.GetGenericTypeDefinition() == typeof(IList<>))
            {
                // An interface cannot be constructed, so a List with the same element type stands
                // in.
                type = typeof(List<>).MakeGenericType(type.GetGenericArguments());
            }

            // collection element type.
            Type elementType = type.GetGenericArguments()[0];
            Type constructorArgType = typeof(IEnumerable<>).MakeGenericType(new Type[] { elementType });

            Array arr = (Array)reader.Read(elementType.MakeArrayType(), ReadFlags.None, progressTracker: progressTracker);

            // Both List and ListDataSource must expose a public constructor taking an IEnumerable
            // of the element type. If none is found, the read fails with the exception below.
            ConstructorInfo constructor = type.GetConstructor(new Type[] { constructorArgType });
            if (constructor == null)
            {
                throw new Exception("Unable to find constructor for generic List.");
            }
            object list = constructor.Invoke(new object[] { arr });

            return list;
        }
    }

}
