/*
 * Handles sbyte values in three forms: raw bytes through a BinaryWriter or BinaryReader, the data
 * stream of an object-bits node, and object-text field nodes. Text is written and parsed with the
 * invariant culture. Reading falls back to ExpressionEvaluator when the text is not a plain
 * in-range integer. A node that is not a field node is rejected with a DeserializeException.
 */
using System;
using System.Globalization;
using System.IO;

using Halfling.ObjectBits;
using Halfling.ObjectText;

using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class SByteSerializer : IBinarySerializer, IBinaryDeserializer
    {
        //BINARY

        public bool CanWrite(Type type)
        {
            return type == typeof(sbyte);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((sbyte)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The writer is disposed after the single byte is written into the node's data.
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write((sbyte)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Invariant formatting writes plain digits, for example -128 becomes "-128".
            OTFieldNode.Replace(node, ((sbyte)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(sbyte);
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
            if (node is OTFieldNode fieldNode)
            {
                // Only -128 to 127 parse here; text such as "200" or "0x10" fails and goes to the
                // evaluator.
                if (sbyte.TryParse(fieldNode.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out sbyte result))
                {
                    return result;
                }
                else
                {
                    // Any text that does not parse directly is evaluated as an expression
                    // producing an sbyte.
                    return ExpressionEvaluator.Evaluate<sbyte>(fieldNode);
                }
            }
            // A node that is not a field node cannot hold an sbyte, and the error message names
            // its path and file.
            throw new DeserializeException($"Cannot read sbyte from non-Field node at path \"{node.PathWithFile}\".");
        }
    }
}
