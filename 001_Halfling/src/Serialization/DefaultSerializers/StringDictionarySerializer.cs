/*
 * Serializes dictionaries keyed by string. On an ObjectText group node, each entry becomes a child
 * named by its key. When the node is not a group, every method falls back to a shared
 * GenericDictionarySerializer through a generic writer or reader made from that node. Write first
 * prunes children whose names are no longer keys, then writes every entry. Read builds a new
 * dictionary, while ReadContent clears and refills an existing one. Each entry is read inside a
 * SerialState operation that exposes its key.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Pooling;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;
using Halfling.Serialization.Generic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.Binary;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// Order -1 sets where this serializer stands among the default serializers. The others in this
    /// set use the attribute without an Order.
    /// </summary>
    [DefaultSerializer(Order = -1)]
    public class StringDictionarySerializer
    {
        /// <summary>
        /// One shared instance is the fallback for every non-group node in Write, Read and
        /// ReadContent.
        /// </summary>
        private static GenericDictionarySerializer s_genericSerializer = new GenericDictionarySerializer();

        /// <summary>
        /// Matches closed Dictionary, TempDictionary or IDictionary types whose key type is string.
        /// For example, Dictionary&lt;string,int&gt; matches and Dictionary&lt;int,string&gt; does
        /// not.
        /// </summary>
        public bool CanWrite(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
                type.GetGenericTypeDefinition() == typeof(TempDictionary<,>) ||
                type.GetGenericTypeDefinition() == typeof(IDictionary<,>)) &&
                type.GetGenericArguments()[0] == typeof(string);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            if (node is OTGroupNode groupNode)
            {
                Type[] args = type.GetGenericArguments();
                Type keyt = args[0];
                List<IOTNode> removeNodes = new List<IOTNode>();

                // ContainsKey is found by reflection because the concrete value type is known only
                // at run time.
                MethodInfo hasKeyMethod = type.GetMethod("ContainsKey", new Type[] { keyt });
                // Stale children are collected first and removed after the loop, so the collection
                // being enumerated is not changed mid-loop.
                foreach (IOTNode child in groupNode.LocalChildren)
                {
                    if (!(bool)hasKeyMethod.Invoke(obj, new object[] { child.Name }))
                        removeNodes.Add(child);
                }

                foreach (IOTNode remove in removeNodes)
                    groupNode.LocalChildren.Remove(remove);

                Type countType = typeof(KeyValuePair<,>).MakeGenericType(args);
                PropertyInfo keyprop = countType.GetProperty("Key");
                // The key type is string here because CanWrite accepts only types whose first
                // generic argument is string.
                Debug.Assert(keyprop.PropertyType == typeof(string));
                PropertyInfo valueprop = countType.GetProperty("Value");

                IEnumerable lobj = (IEnumerable)obj;

                // For an interface type, GetProperty does not search inherited interfaces. Count
                // is therefore read through ICollection<KeyValuePair<K,V>>; for example,
                // IDictionary<string,int> goes through ICollection<KeyValuePair<string,int>>.
                int count = (int)(type.IsInterface ? typeof(ICollection<>).MakeGenericType(countType) : type).GetProperty("Count").GetValue(obj, null);
                // Progress is split into one unit per entry. A null tracker skips every progress
                // call.
                using (IDisposable suboperation = progressTracker?.BeginSubOperation(count))
                {
                    foreach (object pair in lobj)
                    {
                        string childKey = (string)keyprop.GetValue(pair);
                        object childValue = valueprop.GetValue(pair);
                        // Each value is written under its key's path using the declared value
                        // type, not the value's runtime type.
                        s.WriteToPath(groupNode, childKey, childValue, valueprop.PropertyType);

                        progressTracker?.IncreaseProgress(1f);
                    }
                }
            }
            else
            {
                // Non-group nodes are written in the generic dictionary layout instead of as named
                // children.
                GenericSerialWriter writer = s.CreateGenericSerialWriter(node);
                s_genericSerializer.Write(writer, obj, type, progressTracker);
            }
        }

        /// <summary>
        /// Accepts only Dictionary and IDictionary with string keys. Unlike CanWrite and
        /// CanReadContent, TempDictionary is not accepted here.
        /// </summary>
        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
                type.GetGenericTypeDefinition() == typeof(IDictionary<,>)) &&
                type.GetGenericArguments()[0] == typeof(string);
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (node is OTGroupNode groupNode)
            {
                Type[] args = type.GetGenericArguments();
                // An interface cannot be constructed, so IDictionary<string,V> is swapped for
                // Dictionary<string,V> with the same type arguments.
                if (type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                    type = typeof(Dictionary<,>).MakeGenericType(args);

                Type keyt = args[0];
                Type valuet = args[1];

                // The target type needs a public parameterless constructor, which the Dictionary
                // chosen above has.
                ConstructorInfo info = type.GetConstructor(new Type[0]);
                object obj = info.Invoke(new object[0]);

                MethodInfo insertMethod = type.GetMethod("Add", new Type[] { keyt, valuet });

                using (IDisposable suboperation = progressTracker?.BeginSubOperation(groupNode.Count))
                {
                    foreach (IOTGroupedNode child in groupNode)
                    {
                        string childKey = child.Name;

                        // The key is stored as the "Key" custom object only while this value is
                        // read, so code running during that read can find it.
                        using (SerialState state = SerialState.BeginOperation())
                        {
                            state.SetCustomObject("Key", childKey);

                            object childValue = s.ReadFromPath(node, childKey, valuet);
                            // If two children share a name, Dictionary.Add throws, and through
                            // reflection the error reaches the caller wrapped in a
                            // TargetInvocationException.
                            insertMethod.Invoke(obj, new object[] { childKey, childValue });
                        }

                        progressTracker?.IncreaseProgress(1f);
                    }
                }

                return obj;
            }
            else
            {
                GenericSerialReader reader = s.CreateGenericSerialReader(node);
                return s_genericSerializer.Read(reader, type, progressTracker);
            }
        }

        public bool CanReadContent(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
                type.GetGenericTypeDefinition() == typeof(TempDictionary<,>) ||
                type.GetGenericTypeDefinition() == typeof(IDictionary<,>)) &&
                type.GetGenericArguments()[0] == typeof(string);
        }

        public void ReadContent(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            if (node is OTGroupNode groupNode)
            {
                Type[] args = type.GetGenericArguments();
                Type keyt = args[0];
                Type valuet = args[1];
                
                // For an interface type, Add(key, value) is declared on IDictionary<,> itself, so
                // this lookup works without going through ICollection.
                MethodInfo insertMethod = type.GetMethod("Add", new Type[] { keyt, valuet });

                // The dictionary is cleared before filling, so entries absent from the node do not
                // survive. For an interface type, Clear lives on ICollection<KeyValuePair<K,V>>,
                // so InvokeMember targets that type.
                using (IDisposable suboperation = progressTracker?.BeginSubOperation(groupNode.Count))
                {
                    (type.IsInterface ? typeof(ICollection<>).MakeGenericType(typeof(KeyValuePair<,>).MakeGenericType(args)) : type).InvokeMember("Clear", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, null);
                    foreach (IOTGroupedNode child in groupNode)
                    {
                        string childKey = child.Name;

                        using (SerialState state = SerialState.BeginOperation())
                        {
                            state.SetCustomObject("Key", childKey);

                            // Values are read by each child's name, with the dictionary's value
                            // type as the target type.
                            object childValue = s.ReadFromPath(node, childKey, valuet);
                            insertMethod.Invoke(obj, new object[] { childKey, childValue });
                        }

                        progressTracker?.IncreaseProgress(1f);
                    }
                }

                return;
            }
            else
            {
                GenericSerialReader reader = s.CreateGenericSerialReader(node);
                // Non-group nodes fill the existing dictionary from the generic layout instead.
                s_genericSerializer.ReadContent(reader, obj, type, progressTracker);
            }
        }
    }
}
