/*
 * Converts ushort values to and from the binary and object-text formats, matching only
 * typeof(ushort). The binary form takes two bytes and the text form is a decimal Field.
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
    public class UInt16Serializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(ushort);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((ushort)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            Field.Replace(node, ((ushort)obj).ToString(CultureInfo.CurrentCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(ushort);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            // ReadUInt16 consumes the two little-endian bytes that BinaryWriter.Write(ushort)
            // produced.
            return reader.ReadUInt16();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            if (node is Field)
            {
                // UInt16.Parse accepts 0 through 65535. Text such as "-1" or "70000" raises
                // OverflowException, and non-numeric text raises FormatException.
                return UInt16.Parse((node as Field).Value, CultureInfo.InvariantCulture.NumberFormat);
            }
            // A ushort in text must be a Field leaf, and any other node kind is rejected with its
            // full path so the bad spot in the document can be found.
            throw new DeserializeException("Cannot read ushort from non-Field node at path \"" + node.FullPath + "\".");
        }
    }
}
