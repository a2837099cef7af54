/*
 * Converts Int64 values in two formats. The binary path writes and reads the raw eight bytes
 * through BinaryWriter and BinaryReader. The object-text path stores the number as a Field node's
 * string value and parses it back. CanWrite and CanRead accept only exactly typeof(Int64), so an
 * Int32 or a nullable long is not handled here.
 */
using System;
using System.Globalization;
using System.IO;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// This class is a binary serializer for system-defined <see cref="System.Int64"/> data.
    /// </summary>
    [DefaultSerializer]
    public class Int64Serializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(Int64);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // BinaryWriter writes eight little-endian bytes, which ReadInt64 reads back. obj must
            // be a boxed Int64, so a boxed Int32 makes the cast throw.
            writer.Write((Int64)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The invariant culture keeps the minus sign and digits independent of the machine's
            // culture settings.
            Field.Replace(node, ((Int64)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(Int64);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadInt64();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            Field field = node as Field;
            if (field != null)
            {
                // Parsing uses the same invariant format as Write. It throws FormatException for
                // non-numeric text and OverflowException for values out of range, such as
                // "9223372036854775808".
                return Int64.Parse(field.Value, CultureInfo.InvariantCulture.NumberFormat);
            }
            // A node that is not a Field has no Value to parse, so the error reports the node's
            // full path.
            throw new DeserializeException($"Cannot read long from non-Field node at path \"{node.FullPath}\".");
        }
    }

}
