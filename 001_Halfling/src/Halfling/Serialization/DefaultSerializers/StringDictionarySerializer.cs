/*
 * Serializes dictionaries whose key type is string to and from object-text, turning each entry
 * into a child of a group node named by its key. When the target node is not a group node, every
 * method passes the work to one shared generic dictionary serializer. Write first removes existing
 * children whose names are no longer keys, then writes each pair through reflection on the
 * KeyValuePair Key and Value properties. Read builds a new dictionary and adds one entry per
 * child, while ReadContent clears an existing instance and refills it. During each entry's value
 * read, the key is published on a SerialState as the custom object "Key".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Halfling.ObjectText;
using Halfling.Pooling;

using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer(Order = -1)]
    public class StringDictionarySerializer : IObjectTextSerializer, IObjectTextDeserializer, IObjectTextContentDeserializer
    {
        /// <summary>
        /// One instance is shared by every fallback path that handles a node that is not a group
        /// node.
        /// </summary>
        private static readonly GenericDictionarySerializer s_genericSerializer;

        static StringDictionarySerializer()
        {
            s_genericSerializer = new GenericDictionarySerializer();
        }

        public bool CanWrite(Type type)
        {
            // Accepts only closed constructed generics, so an open definition such as
            // Dictionary<,> itself is rejected before GetGenericArguments is read.
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition)
            {
                if (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
                    type.GetGenericTypeDefinition() == typeof(TempDictionary<,>) ||
                    type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    // Only the key type is checked; the value type can be anything that
                    // WriteToPath can handle.
                    return type.GetGenericArguments()[0] == typeof(string);
                }
            }
            return false;
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // A node that is not a group node is wrapped in a generic writer, and the whole
            // dictionary goes through the fallback serializer.
            if (node is not OTGroupNode groupNode)
            {
                GenericSerialWriter writer = s.CreateGenericSerialWriter(node);
                s_genericSerializer.Write(writer, obj, type, progressTracker);
                return;
            }

            Type[] arguments = type.GetGenericArguments();
            Type keyType = arguments[0];

            // Stale children are collected first and removed in a second pass, so LocalChildren is
            // not changed while its foreach is running. For example, with children a and b and
            // keys b and c, a is removed, and b and c are then written below.
            List<IOTNode> toRemove = new List<IOTNode>();
            // ContainsKey is resolved on the declared type with a string parameter, so it works
            // for Dictionary, TempDictionary and the IDictionary interface.
            MethodInfo checkKeyMethod = type.GetMethod("ContainsKey", new Type[] { keyType });
            foreach (IOTNode child in groupNode.LocalChildren)
            {
                if (!(bool)checkKeyMethod.Invoke(obj, new object[] { child.Name }))
                {
                    toRemove.Add(child);
                }
            }

            foreach (IOTNode node2 in toRemove)
            {
                groupNode.LocalChildren.Remove(node2);
            }

            // The pair type is built from the same type arguments as the dictionary, so the Key
            // and Value getters match the items the dictionary enumerates.
            Type pairType = typeof(KeyValuePair<,>).MakeGenericType(arguments);
            PropertyInfo keyProp = pairType.GetProperty("Key");
            PropertyInfo valProp = pairType.GetProperty("Value");

            IEnumerable pairs = (IEnumerable)obj;
            // GetProperty on the IDictionary<,> interface does not find the Count it inherits from
            // ICollection<KeyValuePair<,>>, so in that case the lookup falls back to that
            // interface.
            int count = (int)(type.GetProperty("Count") ?? typeof(ICollection<>).MakeGenericType(pairType).GetProperty("Count")).GetValue(obj, null);
            // Progress is sized by the entry count and advances by one unit per pair written.
            using (progressTracker?.BeginSubOperation(count))
            {
                foreach (object pair in pairs)
                {
                    string dictKey = (string)keyProp.GetValue(pair);
                    object v = valProp.GetValue(pair);

                    // The declared value type, the second generic argument, is passed rather than
                    // the runtime type of v.
                    s.WriteToPath(groupNode, dictKey, v, valProp.PropertyType);

                    progressTracker?.IncreaseProgress(1.0f);
                }
            }

            return;
        }

        public bool CanRead(Type type)
        {
            // Unlike CanWrite and CanReadContent, this check leaves out TempDictionary, so that
            // type is only written or filled in place.
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition)
            {
                if (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
                    type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    return type.GetGenericArguments()[0] == typeof(string);
                }
            }
            return false;
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (node is not OTGroupNode groupNode)
            {
                GenericSerialReader reader = s.CreateGenericSerialReader(node);
                return s_genericSerializer.Read(reader, type, progressTracker);
            }

            Type[] arguments = type.GetGenericArguments();
            // An interface cannot be constructed, so a Dictionary with the same arguments is
            // created instead, and that Dictionary is what gets returned.
            if (type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
            {
                type = typeof(Dictionary<,>).MakeGenericType(arguments);
            }

            Type keyType = arguments[0];
            Type valType = arguments[1];

            // Requires a public parameterless constructor on the concrete type.
            ConstructorInfo constructor = type.GetConstructor(new Type[] { });
            object obj = constructor.Invoke(new object[] { });

            // Entries are added with Add, so if two children share a name, Dictionary.Add throws
            // on the duplicate key.
            MethodInfo addMethod = type.GetMethod("Add", new Type[] { keyType, valType });

            using (progressTracker?.BeginSubOperation(groupNode.Count))
            {
                foreach (IOTGroupedNode child in groupNode)
                {
                    string keyString = child.Name;
                    // The key stays on the SerialState only for this value's read and is released
                    // when the using block ends.
                    using (SerialState state = SerialState.BeginOperation())
                    {
                        state.SetCustomObject("Key", keyString);
                        // The value is looked up by its key as a path under the group node, not
                        // read from child directly.
                        object read = s.ReadFromPath(node, keyString, valType);
                        addMethod.Invoke(obj, new object[] { keyString, read });
                    }

                    progressTracker?.IncreaseProgress(1.0f);
                }
            }

            return obj;
        }

        public bool CanReadContent(Type type)
        {
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition)
            {
                if (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
                    type.GetGenericTypeDefinition() == typeof(TempDictionary<,>) ||
                    type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    return type.GetGenericArguments()[0] == typeof(string);
                }
            }
            return false;
        }

        public void ReadContent(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            if (node is not OTGroupNode groupNode)
            {
                GenericSerialReader reader = s.CreateGenericSerialReader(node);
                s_genericSerializer.ReadContent(reader, obj, type, progressTracker);
                return;
            }

            Type[] arguments = type.GetGenericArguments();
            Type keyType = arguments[0];
            Type valType = arguments[1];

            // Add is resolved on the declared type, so for IDictionary<,> it is the interface's
            // Add(key, value).
            MethodInfo addMethod = type.GetMethod("Add", new Type[] { keyType, valType });

            // Existing entries are cleared before refilling, so afterwards obj holds only the
            // node's children. For an interface type, Clear is invoked through
            // ICollection<KeyValuePair<,>>, because InvokeMember does not search the interfaces
            // that IDictionary<,> inherits.
            using (progressTracker?.BeginSubOperation(groupNode.Count))
            {
                (type.IsInterface ? typeof(ICollection<>).MakeGenericType(typeof(KeyValuePair<,>).MakeGenericType(arguments)) : type).InvokeMember("Clear", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, obj, null);
                foreach (IOTGroupedNode child in groupNode)
                {
                    string keyString = child.Name;
                    using (SerialState state = SerialState.BeginOperation())
                    {
                        state.SetCustomObject("Key", keyString);
                        object read = s.ReadFromPath(node, keyString, valType);
                        addMethod.Invoke(obj, new object[] { keyString, read });
                    }

                    progressTracker?.IncreaseProgress(1.0f);
                }
            }
        }
    }
}
