/*
 * Handles short values in three forms: raw bytes through a BinaryWriter or BinaryReader, the data
 * stream of an object-bits node, and object-text field nodes. Text is written and parsed with the
 * invariant culture. Text that does not parse as a plain integer is passed to ExpressionEvaluator.
 * A node that is not a field node is rejected with a DeserializeException.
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
    public class Int16Serializer : IBinarySerializer, IBinaryDeserializer
    {
        //BINARY

        public bool CanWrite(Type type)
        {
            return type == typeof(short);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((short)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The writer is disposed once the two-byte value has been written to the node's data.
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write((short)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The invariant culture fixes the digits and the '-' sign, for example -5 becomes
            // "-5".
            OTFieldNode.Replace(node, ((short)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(short);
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
            if (node is OTFieldNode fieldNode)
            {
                // NumberStyles.Integer allows surrounding whitespace and a leading sign but no
                // decimal point or separators. Text outside -32768 to 32767, such as "40000",
                // fails here and goes to the evaluator.
                if (short.TryParse(fieldNode.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out short result))
                {
                    return result;
                }
                else
                {
                    // Any text that is not a plain in-range integer is evaluated as an expression
                    // producing a short.
                    return ExpressionEvaluator.Evaluate<short>(fieldNode);
                }
            }
            // Only field nodes carry a scalar value; the error message names the node's path and
            // file.
            throw new DeserializeException($"Cannot read short from non-Field node at path \"{node.PathWithFile}\".");
        }
    }
}
