/*
 * Converts Int64 values for three formats: eight raw bytes through a BinaryWriter stream, the same
 * bytes in an ObjectBits node's data, and invariant-culture text in an ObjectText field. Reading
 * text parses a plain number when it can. Otherwise it evaluates the field as an expression.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class Int64Serializer : IBinarySerializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(Int64);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((Int64)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
            { 
                // The data writer is scoped to this one write and disposed when the using block
                // ends.
                writer.Write((Int64)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Formatting with the invariant culture gives the same digits on every machine, so the
            // Read below can parse them back.
            OTFieldNode.Replace(node, ((Int64)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(Int64);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadInt64();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            return node.GetDataReader().ReadInt64();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (node is OTFieldNode field)
            {
                // Text that is not a plain integer fails TryParse and goes to the evaluator. This
                // includes "9223372036854775808", which is one past Int64.MaxValue, and digits
                // with separators.
                if (Int64.TryParse(field.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out Int64 result))
                    return result;
                else
                    return ExpressionEvaluator.Evaluate<Int64>(field);
            }
            else
                throw new DeserializeException($"Cannot read long from non-Field node at path \"{node.PathWithFile}\".");
        }
    }
}
