/*
 * Serializes ValueTuple values of any length to and from binary, object-text and object-bits form
 * by walking their items in order. Tuples of eight or more items nest the tail in the Rest field.
 * CountItems, GetItem, GetItemType and SetItem recurse through Rest with the index shifted by
 * seven, so every Write and Read sees a flat 0-based index. Each Write visits the items in that
 * order, and each Read creates a default tuple and fills it in the same order, with one progress
 * step per item.
 */
using Halfling.Logging;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

using System;
using System.Diagnostics;
using System.IO;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class TupleSerializer : IBinarySerializer, IBinaryDeserializer, IOTNodeSerializer, IOTNodeDeserializer, IOBNodeSerializer, IOBNodeDeserializer
    {
        /// <summary>
        /// Accepts only closed ValueTuple types of one to eight arguments. With eight, the Rest
        /// argument must itself pass, so (T1..T7, int) is refused while (T1..T7,
        /// ValueTuple&lt;int&gt;) is accepted.
        /// </summary>
        public bool CanWrite(Type type)
        {
            if (!type.IsGenericType || type.ContainsGenericParameters || type.IsGenericTypeDefinition)
                return false;
            var baseTuple = type.GetGenericTypeDefinition();
            return baseTuple == typeof(ValueTuple<>)
                || baseTuple == typeof(ValueTuple<,>)
                || baseTuple == typeof(ValueTuple<,,>)
                || baseTuple == typeof(ValueTuple<,,,>)
                || baseTuple == typeof(ValueTuple<,,,,>)
                || baseTuple == typeof(ValueTuple<,,,,,>)
                || baseTuple == typeof(ValueTuple<,,,,,,>)
                || (baseTuple == typeof(ValueTuple<,,,,,,,>) && CanWrite(type.GetGenericArguments()[7]));
        }
        /// <summary>
        /// No count or type tag is written, so the reader must use the same tuple type to split the
        /// stream back into items.
        /// </summary>
        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            var itemCount = CountItems(type);
            using (progressTracker?.BeginSubOperation(itemCount))
            {
                for (var i = 0; i < itemCount; i++)
                {
                    var (item, itemType) = GetItem(obj, type, i);
                    s.Write(writer, item, itemType, progressTracker: progressTracker);
                    progressTracker?.IncreaseProgress();
                }
            }
        }
        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            var itemCount = CountItems(type);

            // list[i] below is the entry for item i; the object-text Read expects exactly this
            // many entries.
            var list = OTListNode.Replace(node, itemCount);

            using (progressTracker?.BeginSubOperation(itemCount))
            {
                for (var i = 0; i < itemCount; i++)
                {
                    var (item, itemType) = GetItem(obj, type, i);
                    s.Write(list[i], item, itemType, progressTracker: progressTracker);
                    progressTracker?.IncreaseProgress();
                }
            }
        }
        /// <summary>
        /// Adds one new child per item in order; the object-bits Read requires the child count to
        /// equal the item count.
        /// </summary>
        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            var itemCount = CountItems(type);
            using (progressTracker?.BeginSubOperation(itemCount))
            {
                for (var i = 0; i < itemCount; i++)
                {
                    var (item, itemType) = GetItem(obj, type, i);
                    var c = new OBNode();
                    node.AddChild(c);
                    s.Write(c, item, itemType, progressTracker: progressTracker);
                    progressTracker?.IncreaseProgress();
                }
            }
        }

        public bool CanRead(Type type) => CanWrite(type);
        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            var itemCount = CountItems(type);
            // Activator gives a boxed default tuple and SetItem writes into that box, so the items
            // filled in below are present in the returned object.
            var obj = Activator.CreateInstance(type);
            using (progressTracker?.BeginSubOperation(itemCount))
            {
                for (var i = 0; i < itemCount; i++)
                {
                    var itemType = GetItemType(type, i);
                    var item = s.Read(reader, itemType, progressTracker: progressTracker);
                    SetItem(obj, type, i, item);
                    progressTracker?.IncreaseProgress();
                }
            }
            return obj;
        }
        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            // The text node must be a list with exactly one entry per item, otherwise
            // DeserializeException is thrown.
            if (!(node is OTListNode list))
                throw new DeserializeException($"Cannot read array from non-List node at path \"{node.PathWithFile}\".");

            var itemCount = CountItems(type);

            if (list.Count != itemCount)
                throw new DeserializeException($"Expected {itemCount} items for tuple '{type}' but actually found {list.Count}.");

            var obj = Activator.CreateInstance(type);

            using (progressTracker?.BeginSubOperation(itemCount))
            {
                for (var i = 0; i < itemCount; i++)
                {
                    var itemType = GetItemType(type, i);
                    var item = s.Read(list[i], itemType, progressTracker: progressTracker);
                    SetItem(obj, type, i, item);
                    progressTracker?.IncreaseProgress();
                }
            }

            return obj;
        }
        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            // An Unset node is accepted here, but the count check below still requires ChildCount
            // to equal the item count.
            if (node.NodeType != OBNodeType.ChildList && node.NodeType != OBNodeType.Unset)
                throw new DeserializeException("Cannot read array from non-List/Unset node.");

            var itemCount = CountItems(type);

            if (node.ChildCount != itemCount)
                throw new DeserializeException($"Expected {itemCount} items for tuple '{type}' but actually found {node.ChildCount}.");

            var obj = Activator.CreateInstance(type);

            using (progressTracker?.BeginSubOperation(itemCount))
            {
                for (var i = 0; i < itemCount; i++)
                {
                    var itemType = GetItemType(type, i);
                    var item = s.Read(node[i], itemType, progressTracker: progressTracker);
                    SetItem(obj, type, i, item);
                    progressTracker?.IncreaseProgress();
                }
            }

            return obj;
        }

        /// <summary>
        /// Counts through the Rest chain. Example: a ten-item tuple is ValueTuple&lt;T1..T7,
        /// ValueTuple&lt;T8,T9,T10&gt;&gt;, so its 8 arguments give 7 + CountItems(Rest) = 7 + 3 =
        /// 10.
        /// </summary>
        private static int CountItems(Type type)
        {
            var types = type.GetGenericArguments();
            Debug.Assert(types.Length >= 1 && types.Length <= 8);
            if (types.Length < 8) return types.Length;
            else return 7 + CountItems(types[7]);
        }
        /// <summary>
        /// In that ten-item tuple, index 8 (the ninth item) moves to Rest with index 1 and reads
        /// Item2 there, which is T9. The returned type is the field's declared type, not the
        /// value's runtime type.
        /// </summary>
        private static (object obj, Type type) GetItem(object obj, Type type, int i)
        {
            if (i >= 7)
            {
                var rest = type.GetField("Rest");
                return GetItem(rest.GetValue(obj), rest.FieldType, i - 7);
            }
            else
            {
                var item = type.GetField($"Item{i + 1}");
                return (item.GetValue(obj), item.FieldType);
            }
        }
        private static Type GetItemType(Type type, int i)
        {
            if (i >= 7)
            {
                var rest = type.GetField("Rest");
                return GetItemType(rest.FieldType, i - 7);
            }
            else
            {
                var item = type.GetField($"Item{i + 1}");
                return item.FieldType;
            }
        }
        /// <summary>
        /// Rest holds a struct, so GetValue returns a boxed copy. The nested call changes that
        /// copy, and SetValue writes it back into the outer box; without the write-back, any item
        /// past the seventh would be lost.
        /// </summary>
        private static void SetItem(object obj, Type type, int i, object value)
        {
            if (i >= 7)
            {
                var rest = type.GetField("Rest");
                var restObj = rest.GetValue(obj);
                SetItem(restObj, rest.FieldType, i - 7, value);
                rest.SetValue(obj, restObj);
            }
            else
            {
                var item = type.GetField($"Item{i + 1}");
                item.SetValue(obj, value);
            }
        }
    }
}
