/*
 * Serializes ValueTuple values of any arity as an ordered run of their items, in binary,
 * object-text and object-bits form. A tuple with more than seven items nests the remainder in its
 * eighth type argument, the Rest field, so the private helpers recurse into Rest to map a flat
 * index onto the nested fields. Every Write and Read walks indices 0 to count-1 in the same order,
 * which is why the binary form needs no item count. Each Read first creates a default tuple and
 * then fills its items one by one through reflection.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Halfling.Serialization.DefaultSerializers {
    /// <summary>
    /// CanRead just returns CanWrite, so every type accepted for writing is also accepted for
    /// reading.
    /// </summary>
    [DefaultSerializer]
    public class TupleSerializer : IBinarySerializer {
        public bool CanWrite(Type type) {
            if (!type.IsGenericType || type.ContainsGenericParameters || type.IsGenericTypeDefinition) {
                return false;
            }
            var g = type.GetGenericTypeDefinition();
            // An eight-argument tuple passes only if its Rest type is itself a writable tuple,
            // checked recursively: ValueTuple<int,int,int,int,int,int,int, ValueTuple<int,int>>
            // passes, but a Rest of int fails.
            return g == typeof(ValueTuple<>) || g == typeof(ValueTuple<,>) || g == typeof(ValueTuple<,,>) || g == typeof(ValueTuple<,,,>)
                || g == typeof(ValueTuple<,,,,>) || g == typeof(ValueTuple<,,,,,>) || g == typeof(ValueTuple<,,,,,,>)
                || (g == typeof(ValueTuple<,,,,,,,>) && CanWrite(type.GetGenericArguments()[7]));
        }

        /// <summary>
        /// Items are written back to back with no length prefix; the reader recomputes the count
        /// from the type, so both sides must use the same tuple type.
        /// </summary>
        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker) {
            var count = CountItems(type);
            using (progressTracker?.BeginSubOperation(count)) {
                for (int i = 0; i < count; i++) {
                    (var item, var itemType) = GetItem(obj, type, i);
                    s.Write(writer, item, itemType, WriteFlags.None, progressTracker);
                    progressTracker?.IncreaseProgress();
                }
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker) {
            var count = CountItems(type);
            // Replaces node with a list node of exactly count entries, and each item is then
            // written into its own slot.
            var list = OTListNode.Replace(node, count);
            using (progressTracker?.BeginSubOperation(count)) {
                for (int i = 0; i < count; i++) {
                    (var item, var itemType) = GetItem(obj, type, i);
                    s.Write(list[i], item, itemType, WriteFlags.None, progressTracker);
                    progressTracker?.IncreaseProgress();
                }
            }
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker) {
            var count = CountItems(type);
            using (progressTracker?.BeginSubOperation(count)) {
                for (int i = 0; i < count; i++) {
                    (var item, var itemType) = GetItem(obj, type, i);
                    // Each item gets its own child node, appended in index order; Read later finds
                    // items by that position.
                    var itemNode = new OBNode();
                    node.AddChild(itemNode);
                    s.Write(itemNode, item, itemType, WriteFlags.None, progressTracker);
                    progressTracker?.IncreaseProgress();
                }
            }
        }

        public bool CanRead(Type type) {
            return CanWrite(type);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker) {
            var count = CountItems(type);
            var obj = Activator.CreateInstance(type);
            using (progressTracker?.BeginSubOperation(count)) {
                for (int i = 0; i < count; i++) {
                    var itemType = GetItemType(type, i);
                    var item = s.Read(reader, itemType, ReadFlags.None, progressTracker);
                    SetItem(obj, type, i, item);
                    progressTracker?.IncreaseProgress();
                }
            }
            return obj;
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker) {
            if (!(node is OTListNode list)) {
                throw new DeserializeException($"Cannot read array from non-List node at path \"{node.PathWithFile}\".");
            }
            var count = CountItems(type);
            // The list length must equal the flattened item count, so a two-entry list read as a
            // three-item tuple fails instead of leaving an item at its default.
            if (list.Count != count) {
                throw new DeserializeException($"Expected {count} items for tuple '{type}' but actually found {list.Count}.");
            }
            var obj = Activator.CreateInstance(type);
            using (progressTracker?.BeginSubOperation(count)) {
                for (int i = 0; i < count; i++) {
                    var itemType = GetItemType(type, i);
                    var item = s.Read(list[i], itemType, ReadFlags.None, progressTracker);
                    SetItem(obj, type, i, item);
                    progressTracker?.IncreaseProgress();
                }
            }
            return obj;
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker) {
            // An Unset node is let through as well, but it still has to pass the child count check
            // below.
            if (node.NodeType != OBNodeType.ChildList && node.NodeType != OBNodeType.Unset) {
                throw new DeserializeException("Cannot read array from non-List/Unset node.");
            }
            var count = CountItems(type);
            if (node.ChildCount != count) {
                throw new DeserializeException($"Expected {count} items for tuple '{type}' but actually found {node.ChildCount}.");
            }
            var obj = Activator.CreateInstance(type);
            using (progressTracker?.BeginSubOperation(count)) {
                for (int i = 0; i < count; i++) {
                    var itemType = GetItemType(type, i);
                    var item = s.Read(node[i], itemType, ReadFlags.None, progressTracker);
                    SetItem(obj, type, i, item);
                    progressTracker?.IncreaseProgress();
                }
            }
            return obj;
        }

        /// <summary>
        /// Gives the flattened item count. For ValueTuple&lt;a,b,c,d,e,f,g,
        /// ValueTuple&lt;h,i&gt;&gt; the outer type has eight arguments, so the result is 7 + 2 =
        /// 9.
        /// </summary>
        private static int CountItems(Type type) {
            var args = type.GetGenericArguments();
            if (args.Length < 8) {
                return args.Length;
            } else {
                return 7 + CountItems(args[7]);
            }
        }

        /// <summary>
        /// In that nine-item tuple, index 8 moves into Rest as index 1 and returns the inner
        /// tuple's Item2 together with the field's declared type.
        /// </summary>
        private static (object, Type) GetItem(object obj, Type type, int i) {
            if (i >= 7) {
                var field = type.GetField("Rest");
                var value = field.GetValue(obj);
                return GetItem(value, field.FieldType, i - 7);
            } else {
                var field = type.GetField($"Item{i + 1}");
                return (field.GetValue(obj), field.FieldType);
            }
        }

        /// <summary>
        /// Follows the same path as GetItem but from the type alone, so it needs no instance and
        /// works before any item has been set.
        /// </summary>
        private static Type GetItemType(Type type, int i) {
            if (i >= 7) {
                var field = type.GetField("Rest");
                return GetItemType(field.FieldType, i - 7);
            } else {
                var field = type.GetField($"Item{i + 1}");
                return field.FieldType;
            }
        }

        private static void SetItem(object obj, Type type, int i, object value) {
            if (i >= 7) {
                var field = type.GetField("Rest");
                // Rest is a struct, so GetValue returns a boxed copy. The nested item is set on
                // that box, and the box is written back into Rest, or the change would be lost. At
                // the top level this works only because obj is itself a boxed tuple whose fields
                // SetValue changes in place.
                var temp = field.GetValue(obj);
                SetItem(temp, field.FieldType, i - 7, value);
                field.SetValue(obj, temp);
            } else {
                var field = type.GetField($"Item{i + 1}");
                field.SetValue(obj, value);
            }
        }
    }
}
