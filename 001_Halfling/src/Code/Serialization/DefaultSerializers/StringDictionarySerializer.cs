/*
 * Reads and writes string-keyed dictionaries in ObjectText form, using each key directly as the
 * name of a child node under a group node. Writing accepts Dictionary, TempDictionary and
 * IDictionary with a string key, while reading accepts only Dictionary with a string key. When the
 * target node is not a group node, both directions hand off to a shared
 * GenericDictionarySerializer through an ObjectText serial writer or reader. All member access
 * goes through reflection on the closed generic type, so one instance serves every value type.
 */
using Halfling.ObjectText;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer(Order = -1)]
    public class StringDictionarySerializer : IObjectTextSerializer, IObjectTextDeserializer
    {
        /// <summary>
        /// One fallback instance, shared by every call that meets a non-group node.
        /// </summary>
        private static readonly GenericDictionarySerializer s_genericSerializer = new GenericDictionarySerializer();

        public bool CanWrite(Type type)
        {
            // Only closed constructed generic types reach the key check; an open type such as
            // Dictionary<,> itself is refused.
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition)
            {
                Type genTypeDef = type.GetGenericTypeDefinition();
                if (genTypeDef == typeof(Dictionary<,>) ||
                    genTypeDef == typeof(Halfling.Pooling.TempDictionary<,>) ||
                    genTypeDef == typeof(IDictionary<,>))
                {
                    Type[] genArgs = type.GetGenericArguments();
                    return genArgs[0] == typeof(string);
                }
            }
            return false;
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            var groupNode = node as OTGroupNode;
            if (groupNode == null)
            {
                Generic.GenericSerialWriter w = new ObjectTextSerialWriter(node.FileRoot, node.PathInFile, s);
                s_genericSerializer.Write(w, obj, type, progressTracker);
                return;
            }

            Type[] genericArguments = type.GetGenericArguments();
            Type keyType = genericArguments[0];
            // Children whose name is no longer a key are removed first, so the group ends up
            // holding only current entries. They are collected into a list rather than removed
            // inside the loop, which would change LocalChildren while it is being enumerated.
            List<IOTNode> removes = new List<IOTNode>();
            var containsKey = type.GetMethod("ContainsKey", new Type[] { keyType });
            foreach (var child in groupNode.LocalChildren)
            {
                if ((bool)containsKey.Invoke(obj, new object[] { child.Name }) == false)
                    removes.Add(child);
            }

            foreach (var child in removes)
                groupNode.LocalChildren.Remove(child);

            var kvType = typeof(KeyValuePair<,>).MakeGenericType(genericArguments);
            var kvKeyProperty = kvType.GetProperty("Key");
            var kvValueProperty = kvType.GetProperty("Value");
            IEnumerable e = (IEnumerable)obj;
            // For the IDictionary interface, GetProperty finds no Count because Count is declared
            // on the inherited ICollection<KeyValuePair<K,V>>, so the lookup falls back to that
            // interface.
            int count = (int)(type.GetProperty("Count") ?? typeof(ICollection<>).MakeGenericType(kvType).GetProperty("Count")).GetValue(obj);

            // Progress is sized to the entry count and advanced by one per entry; a null tracker
            // skips both.
            using (progressTracker?.BeginSubOperation(count))
            {
                foreach (object child in e)
                {
                    string key = (string)kvKeyProperty.GetValue(child);
                    object value = kvValueProperty.GetValue(child);
                    // Each value goes under a child named by its key, passing the dictionary's
                    // declared value type from the Value property.
                    s.Write(groupNode, key, value, kvValueProperty.PropertyType, WriteFlags.None, null);
                    progressTracker?.IncreaseProgress(1);
                }
            }
        }

        public bool CanRead(Type type)
        {
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition)
            {
                if (type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    Type[] genArgs = type.GetGenericArguments();
                    return genArgs[0] == typeof(string);
                }
            }
            return false;
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            var groupNode = node as OTGroupNode;
            if (groupNode == null)
            {
                Generic.GenericSerialReader r = new ObjectTextSerialReader(node, s);
                return s_genericSerializer.Read(r, type, progressTracker);
            }

            Type[] genericArguments = type.GetGenericArguments();
            if (type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                type = type.MakeGenericType(genericArguments);
            Type keyType = genericArguments[0];
            Type valueType = genericArguments[1];

            // The type must offer a public parameterless constructor and an Add(key, value)
            // method, both found by reflection.
            var ctor = type.GetConstructor(new Type[0]);
            var output = ctor.Invoke(new object[0]);
            var outputAdd = type.GetMethod("Add", new Type[] { keyType, valueType });

            using (progressTracker?.BeginSubOperation(groupNode.Count))
            {
                foreach (IOTGroupedNode child in groupNode)
                {
                    string name = child.Name;
                    // While each value is read, the current key is exposed as the "Key" custom
                    // object of a SerialState operation, which ends with the using block.
                    using (var state = SerialState.BeginOperation())
                    {
                        state.SetCustomObject("Key", name);
                        object cVal = s.Read(node, name, valueType, ReadFlags.None);
                        // Dictionary.Add throws on a key it already holds, so two children with
                        // the same name make the read fail.
                        outputAdd.Invoke(output, new object[] { name, cVal });
                    }
                    progressTracker?.IncreaseProgress(1);
                }
            }
            return output;
        }
    }
}
