/*
 * Converts long values to and from the binary and object-text formats. The framework selects it
 * through CanWrite and CanRead, which match only typeof(long) exactly, and then calls the matching
 * Write or Read overload.
 */
using System;
using System.Globalization;
using System.IO;
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;
using Halfling.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class Int64Serializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(long);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // BinaryWriter stores the value as eight little-endian bytes, which ReadInt64 in the
            // binary Read consumes in the same order.
            writer.Write((long)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Invariant culture keeps group separators and culture-specific signs out of the text,
            // so the invariant parse in Read accepts it back.
            Field.Replace(node, ((long)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(long);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadInt64();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            if (node is Field)
            {
                // Int64.Parse throws on text that is empty, not numeric, or outside the long
                // range.
                return Int64.Parse((node as Field).Value, CultureInfo.InvariantCulture.NumberFormat);
            }
            throw new DeserializeException("Cannot read long from non-Field node at path \"" + node.FullPath + "\".");
        }
    }
}
