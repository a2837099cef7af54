/*
 * Converts 64-bit unsigned integers to and from a raw binary stream, an ObjectBits node's data
 * payload and an ObjectText field node. Only the exact UInt64 type is accepted, and each format's
 * Read consumes what the matching Write produced.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.Globalization;
using System.IO;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class UInt64Serializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(UInt64);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // Stored as eight little-endian bytes, matching ReadUInt64 in the Read overloads.
            writer.Write((UInt64)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
                writer.Write((UInt64)obj);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Written as plain invariant decimal digits, for example 42 becomes "42", with no
            // group separators.
            OTFieldNode.Replace(node, ((UInt64)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(UInt64);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadUInt64();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            return node.GetDataReader().ReadUInt64();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (node is OTFieldNode fieldNode)
                return UInt64.Parse(fieldNode.Value, CultureInfo.InvariantCulture);
            else
                throw new DeserializeException(string.Format("Cannot read ulong from non-Field node at path \"{0}\".", node.PathWithFile));
        }
    }
}
