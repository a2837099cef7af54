/*
 * Default serializers for bool, byte, char, decimal and double. Each has the same shape: CanWrite
 * and CanRead accept exactly one type, the binary form uses the matching BinaryWriter.Write
 * overload and BinaryReader read method, and the text form keeps the value in a Field node,
 * rejecting any other node kind with DeserializeException. Text reads accept more than writes
 * produce: booleans take several spellings, and decimal and double take a trailing percent sign.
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
    /// Serializer for bool values.
    /// </summary>
    [DefaultSerializer]
    public class BooleanSerializer
        :
            IBinarySerializer,
            IObjectTextSerializer,
            IBinaryDeserializer,
            IObjectTextDeserializer
    {
        public bool CanWrite(Type type) => type == typeof (bool);

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((bool)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Always writes the lowercase literal, which Parse accepts back.
            Field.Replace(node, (bool) obj ? "true" : "false");
        }

        public bool CanRead(Type type) => type == typeof (bool);

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadBoolean();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            var field = node as Field;
            if (field == null)
                throw new DeserializeException("Cannot read bool from non-Field node at path \"" + node.FullPath + "\".");
            return Parse(field.Value);
        }

        private static bool Parse(string str)
        {
            // Matching ignores case but not whitespace: "YES", "y" and "1" give true, "No" and "0"
            // give false, and anything else, including "" or " true", reaches the throw below.
            if (str.Equals("true", StringComparison.InvariantCultureIgnoreCase) ||
                str.Equals("yes", StringComparison.InvariantCultureIgnoreCase) ||
                str.Equals("1", StringComparison.InvariantCultureIgnoreCase) ||
                str.Equals("y", StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (str.Equals("false", StringComparison.InvariantCultureIgnoreCase) ||
                str.Equals("no", StringComparison.InvariantCultureIgnoreCase) ||
                str.Equals("0", StringComparison.InvariantCultureIgnoreCase) ||
                str.Equals("n", StringComparison.InvariantCultureIgnoreCase))
                return false;
            throw new DeserializeException("Unable to parse boolean from string \"" + str + "\".");
        }
    }

    /// <summary>
    /// Serializer for byte values.
    /// </summary>
    [DefaultSerializer]
    public class ByteSerializer
        :
            IBinarySerializer,
            IObjectTextSerializer,
            IBinaryDeserializer,
            IObjectTextDeserializer
    {
        public bool CanWrite(Type type) => type == typeof (byte);

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // BinaryWriter.Write(byte) writes exactly one byte.
            writer.Write((byte)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            Field.Replace(node, ((byte) obj).ToString(CultureInfo.CurrentCulture));
        }

        public bool CanRead(Type type) => type == typeof (byte);

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadByte();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            var field = node as Field;
            if (field == null)
                throw new DeserializeException("Cannot read byte from non-Field node at path \"" + node.FullPath + "\".");
            // Parsed with the invariant number format; text outside 0–255 makes byte.Parse throw
            // an OverflowException, and text that is not a number makes it throw a
            // FormatException.
            return byte.Parse(field.Value, CultureInfo.InvariantCulture.NumberFormat);
        }
    }

    /// <summary>
    /// Serializer for char values.
    /// </summary>
    [DefaultSerializer]
    public class CharSerializer
        :
            IBinarySerializer,
            IObjectTextSerializer,
            IBinaryDeserializer,
            IObjectTextDeserializer
    {
        public bool CanWrite(Type type) => type == typeof (char);


        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // BinaryWriter.Write(char) encodes the character with the writer's encoding, so the
            // number of bytes can vary; ReadChar decodes with the reader's encoding.
            writer.Write((char)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The text form is the UTF-16 code unit as a decimal number: 'A' is stored as "65".
            Field.Replace(node, ((ushort) ((char)obj)).ToString(CultureInfo.CurrentCulture));
        }

        public bool CanRead(Type type) => type == typeof (char);

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadChar();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            var field = node as Field;
            if (field == null)
                throw new DeserializeException("Cannot read char from non-Field node at path \"" + node.FullPath + "\".");

            // Reverses the write: "65" becomes 'A'; numbers above 65535 make ushort.Parse throw.
            return (char)ushort.Parse(field.Value);
        }
    }

    /// <summary>
    /// Serializer for decimal values.
    /// </summary>
    [DefaultSerializer]
    public class DecimalSerializer
        :
            IBinarySerializer,
            IObjectTextSerializer,
            IBinaryDeserializer,
            IObjectTextDeserializer
    {
        public bool CanWrite(Type type) => type == typeof (decimal);

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // BinaryWriter.Write(decimal) writes 16 bytes, which ReadDecimal reads back.
            writer.Write((decimal)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The invariant culture keeps '.' as the decimal separator; a percent sign is never
            // written.
            Field.Replace(node, ((decimal) obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type) => type == typeof (decimal);

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadDecimal();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            var field = node as Field;
            if (field == null)
                throw new DeserializeException(
                    "Cannot read decimal from non-Field node at path \"" + node.FullPath + "\".");

            string fieldVal = field.Value;
            // Only a trailing percent sign is recognised: "12.5%" parses as 12.5 and is divided to
            // 0.125, while "%" alone leaves an empty string that decimal.Parse rejects.
            bool hasPerc = fieldVal.EndsWith("%");
            if (hasPerc)
                fieldVal = fieldVal.Substring(0, fieldVal.Length - 1);

            decimal val = decimal.Parse(fieldVal, CultureInfo.InvariantCulture.NumberFormat);

            if (hasPerc)
                val /= 100;

            return val;
        }
    }

    /// <summary>
    /// Serializer for double values.
    /// </summary>
    [DefaultSerializer]
    public class DoubleSerializer
        :
            IBinarySerializer,
            IObjectTextSerializer,
            IBinaryDeserializer,
            IObjectTextDeserializer
    {
        public bool CanWrite(Type type) => type == typeof (double);

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // BinaryWriter.Write(double) writes 8 bytes, which ReadDouble reads back.
            writer.Write((double)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The invariant culture keeps '.' as the decimal separator, matching the invariant
            // format used on read.
            Field.Replace(node, ((double) obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type) => type == typeof (double);

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadDouble();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            var field = node as Field;
            if (field == null)
                throw new DeserializeException(
                    "Cannot read double from non-Field node at path \"" + node.FullPath + "\".");

            string fieldVal = field.Value;
            // Same percent rule as decimal: "50%" becomes 0.5.
            bool hasPerc = fieldVal.EndsWith("%");
            if (hasPerc)
                fieldVal = fieldVal.Substring(0, fieldVal.Length - 1);

            double val = double.Parse(fieldVal, CultureInfo.InvariantCulture.NumberFormat);

            if (hasPerc)
                val /= 100;

            return val;
        }
    }
}
