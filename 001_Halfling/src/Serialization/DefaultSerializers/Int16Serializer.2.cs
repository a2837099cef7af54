/*
 * Converts Int16 values for three formats: two raw bytes through a BinaryWriter stream, the same
 * bytes in an ObjectBits node's data, and invariant-culture text in an ObjectText field. Reading
 * text first tries a plain number. If that fails, the field is handed to the expression evaluator.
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
    public class Int16Serializer : IBinarySerializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(Int16);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((Int16)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
            { 
                // The node's data writer lives only for this single write and is disposed by the
                // using block.
                writer.Write((Int16)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Invariant culture keeps the text free of locale-specific symbols, so it parses back
            // identically on any machine.
            OTFieldNode.Replace(node, ((Int16)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(Int16);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadInt16();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            return node.GetDataReader().ReadInt16();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (node is OTFieldNode field)
            {
                // NumberStyles.Integer allows surrounding whitespace and a leading sign but no
                // group separators. Text such as "1,000", or the out-of-range "40000", fails here
                // and falls through to ExpressionEvaluator.
                if (Int16.TryParse(field.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out Int16 result))
                    return result;
                else
                    return ExpressionEvaluator.Evaluate<Int16>(field);
            }
            else
                throw new DeserializeException($"Cannot read short from non-Field node at path \"{node.PathWithFile}\".");
        }
    }
}
