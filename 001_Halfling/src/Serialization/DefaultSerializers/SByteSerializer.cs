/*
 * Converts SByte values for three formats: one raw byte through a BinaryWriter stream, the same
 * byte in an ObjectBits node's data, and invariant-culture text in an ObjectText field. Reading
 * text first tries a plain number in the range -128 to 127. Otherwise the field is passed to the
 * expression evaluator.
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
    public class SByteSerializer : IBinarySerializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(SByte);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((SByte)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
            {
                // The writer is disposed right after the single byte is written.
                writer.Write((SByte)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Invariant culture keeps the minus sign and digits the same regardless of the
            // machine's locale.
            OTFieldNode.Replace(node, ((SByte)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(SByte);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadSByte();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            return node.GetDataReader().ReadSByte();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (node is OTFieldNode field)
            {
                // A value outside -128..127, such as "200", makes TryParse fail, so that text
                // reaches ExpressionEvaluator rather than being read directly.
                if (SByte.TryParse(field.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out SByte result))
                    return result;
                else
                    return ExpressionEvaluator.Evaluate<sbyte>(field);
            }
            else
                throw new DeserializeException($"Cannot read sbyte from non-Field node at path \"{node.PathWithFile}\".");
        }
    }
}
