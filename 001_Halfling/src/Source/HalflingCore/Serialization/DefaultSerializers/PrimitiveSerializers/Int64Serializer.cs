/*
 * Handles long values in three forms: raw bytes through a BinaryWriter or BinaryReader, the data
 * stream of an object-bits node, and object-text field nodes. Text is written and parsed with the
 * invariant culture. Reading falls back to ExpressionEvaluator when the text is not a plain
 * integer. A node that is not a field node is rejected with a DeserializeException.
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
    public class Int64Serializer : IBinarySerializer, IBinaryDeserializer
    {
        //BINARY

        public bool CanWrite(Type type)
        {
            return type == typeof(long);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((long)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The writer is disposed after writing the eight-byte value into the node's data.
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write((long)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Invariant formatting gives plain digits with a leading '-' for negatives,
            // independent of the current culture.
            OTFieldNode.Replace(node, ((long)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(long);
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
            if (node is OTFieldNode fieldNode)
            {
                // NumberStyles.Integer accepts whitespace and a leading sign only, so "1.0" or
                // "1e3" fail here and are handed to the evaluator.
                if (long.TryParse(fieldNode.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long result))
                {
                    return result;
                }
                else
                {
                    // Any text that is not a plain integer, such as an expression, is evaluated to
                    // a long.
                    return ExpressionEvaluator.Evaluate<long>(fieldNode);
                }
            }
            // Only a field node holds a scalar, so every other node kind is reported with its path
            // and file.
            throw new DeserializeException($"Cannot read long from non-Field node at path \"{node.PathWithFile}\".");
        }
    }
}
