/*
 * Maps string-keyed dictionaries onto object-text group nodes, with one named child per entry so
 * that each key becomes a child name. Write, Read and ReadContent each check the node first, and
 * any node that is not a group goes to the shared generic dictionary serializer through a generic
 * serial writer or reader. For group nodes all work is done by reflection on the closed generic
 * type, so the same code serves every value type. CanWrite and CanReadContent accept
 * TempDictionary but CanRead does not, so a TempDictionary can be written and refilled but not
 * created by Read.
 */
using Halfling.ObjectText;
using Halfling.Pooling;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Halfling.Serialization.DefaultSerializers {
    /// <summary>
    /// Handles only types whose first generic argument is string, because each key is used directly
    /// as a child node name.
    /// </summary>
    [DefaultSerializer(Order = -1)]
    public class StringDictionarySerializer {
        /// <summary>
        /// A single static fallback instance that all three entry points share for nodes that are
        /// not groups.
        /// </summary>
        private static readonly GenericDictionarySerializer s_genericSerializer = new GenericDictionarySerializer();

        /// <summary>
        /// Requires a closed constructed type: Dictionary&lt;string, int&gt; passes, while an open
        /// Dictionary&lt;,&gt; or a Dictionary&lt;int, string&gt; returns false.
        /// </summary>
        public bool CanWrite(Type type) {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(TempDictionary<,>)
                || type.GetGenericTypeDefinition() == typeof(IDictionary<,>)) && type.GetGenericArguments()[0] == typeof(string);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker) {
            // Only a group node can hold named children, so any other node gets the generic
            // dictionary format instead.
            if (!(node is OTGroupNode g)) {
                var w = s.CreateGenericSerialWriter(node);
                s_genericSerializer.Write(w, obj, type, progressTracker);
                return;
            }

            // Get key-value types and remove non-existent keys
            var t = type.GetGenericArguments();
            var keyType = t[0];
            // Collects children whose names are not keys of obj, then removes them in a second
            // pass so LocalChildren is not changed while it is being enumerated. With keys a and b
            // and existing children a and c, only c is removed, and a is written over below.
            var existingNodes = new List<IOTNode>();
            var containsKey = type.GetMethod("ContainsKey", new[] { keyType });
            foreach (var n in g.LocalChildren) {
                if (!(bool) containsKey.Invoke(obj, new object[] { n.Name })) {
                    existingNodes.Add(n);
                }
            }
            foreach (var n in existingNodes) {
                g.LocalChildren.Remove(n);
            }
            // Entries are read through the Key and Value properties of KeyValuePair<string,
            // TValue>, because obj is known only as object.
            var kvType = typeof(KeyValuePair<,>).MakeGenericType(t);
            var keyProperty = kvType.GetProperty("Key");
            var valueProperty = kvType.GetProperty("Value");
            var collection = (IEnumerable) obj;
            // Count is read by reflection only to size the progress sub-operation.
            var count = (int) type.GetProperty("Count").GetValue(obj);

            // Write each entry
            using (progressTracker?.BeginSubOperation(count)) {
                foreach (var o in collection) {
                    var key = (string) keyProperty.GetValue(o);
                    var value = valueProperty.GetValue(o);
                    // Each value goes to the child path named by its key, and TValue is passed as
                    // its type, not the runtime type of the value.
                    s.WriteToPath(g, key, value, valueProperty.PropertyType, WriteFlags.None);
                    progressTracker?.IncreaseProgress();
                }
            }
        }

        /// <summary>
        /// Unlike CanWrite, this leaves out TempDictionary, so Read only ever constructs a
        /// Dictionary.
        /// </summary>
        public bool CanRead(Type type) {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(IDictionary<,>)) && type.GetGenericArguments()[0] == typeof(string);
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker) {
            if (!(node is OTGroupNode g)) {
                var r = s.CreateGenericSerialReader(node);
                return s_genericSerializer.Read(r, type, progressTracker);
            }

            // Get key-value types and create dictionary instance
            var t = type.GetGenericArguments();
            // An interface cannot be constructed, so IDictionary<string, T> is built as
            // Dictionary<string, T>; t keeps the same two arguments.
            if (type.GetGenericTypeDefinition() == typeof(IDictionary<,>)) {
                type = typeof(Dictionary<,>).MakeGenericType(t);
            }
            var keyType = t[0];
            var valueType = t[1];
            // Relies on a public parameterless constructor, which Dictionary has.
            var dict = type.GetConstructor(new Type[] { }).Invoke(new object[] { });
            var add = type.GetMethod("Add", new[] { keyType, valueType });

            // Read each entry
            using (progressTracker?.BeginSubOperation(g.Count)) {
                foreach (var n in g) {
                    var key = n.Name;
                    // Context lets the deserializer know the key name if it needs it
                    using (var ss = SerialState.BeginOperation()) {
                        // The SerialState scope is disposed after Add, so the value read for each
                        // entry sees only its own key.
                        ss.SetCustomObject("Key", key);
                        // node is the same object as g; the value is read from its child path
                        // named by the key.
                        var value = s.ReadFromPath(node, key, valueType, ReadFlags.None);
                        add.Invoke(dict, new object[] { key, value });
                    }
                    progressTracker?.IncreaseProgress();
                }
            }

            return dict;
        }

        /// <summary>
        /// TempDictionary is accepted again here because ReadContent fills an instance that already
        /// exists instead of creating one.
        /// </summary>
        public bool CanReadContent(Type type) {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition &&
                (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(TempDictionary<,>)
                || type.GetGenericTypeDefinition() == typeof(IDictionary<,>)) && type.GetGenericArguments()[0] == typeof(string);
        }

        public void ReadContent(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker) {
            if (!(node is OTGroupNode g)) {
                var r = s.CreateGenericSerialReader(node);
                s_genericSerializer.ReadContent(r, obj, type, progressTracker);
                return;
            }

            // Get key-value types to add entries
            var t = type.GetGenericArguments();
            var keyType = t[0];
            var valueType = t[1];
            var add = type.GetMethod("Add", new[] { keyType, valueType });

            // Read each entry
            using (progressTracker?.BeginSubOperation(g.Count)) {
                // Clears the target first so that afterwards it holds exactly the group's entries;
                // on a Dictionary, Add would otherwise throw for any key that is already present.
                type.InvokeMember("Clear", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, null);
                foreach (var n in g) {
                    var key = n.Name;
                    // Context lets the deserializer know the key name if it needs it
                    using (var ss = SerialState.BeginOperation()) {
                        ss.SetCustomObject("Key", key);
                        var value = s.ReadFromPath(node, key, valueType, ReadFlags.None);
                        add.Invoke(obj, new object[] { key, value });
                    }
                    progressTracker?.IncreaseProgress();
                }
            }
        }
    }
}
