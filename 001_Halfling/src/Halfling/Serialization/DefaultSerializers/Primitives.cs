/*
 * Converts decimals, doubles, floats, signed integers, enums and Nullable values to and from three
 * formats: a raw binary stream, ObjectBits nodes that each carry their own data writer and reader,
 * and ObjectText nodes that hold a value as a text field. Each class marked DefaultSerializer
 * reports the types it accepts through CanWrite and CanRead, and has one Write and one Read for
 * each format. A value read back must use the same binary width, or the same text form, that its
 * Write produced. Numbers in text are formatted and parsed with the invariant culture, so a file
 * reads the same on any machine locale. Enums and Nullable values hand their underlying value back
 * to the calling serializer rather than encoding it here.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Halfling.Serialization.DefaultSerializers
{
    #region Serializers

    /// <summary>
    /// Handles exactly System.Decimal, so a boxed object of any other type is never cast here.
    /// </summary>
    [DefaultSerializer]
    public class DecimalSerializer : IBinarySerializer, IBinaryDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(decimal);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // BinaryWriter stores a decimal as 16 bytes, and ReadDecimal in the binary Read
            // consumes the same 16.
            writer.Write((decimal)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Disposing the writer at the end of the using block ends writing to this node's data
            // after the one value.
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write((decimal)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The invariant culture always writes a '.' decimal separator, which is what the
            // invariant parse in the text Read expects.
            OTFieldNode.Replace(node, ((decimal)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(decimal);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadDecimal();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            return node.GetDataReader().ReadDecimal();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            // Only a field node holds a scalar string, so any other node kind fails with its path
            // in the message.
            if (node is OTFieldNode field)
            {
                string value = field.Value;

                // A trailing percent sign is accepted on read only, and the write path never emits
                // it: "12.5%" loses the '%', parses to 12.5 and is divided by 100 to give 0.125.
                bool isPercentage = value.EndsWith("%");
                if (isPercentage)
                    value = value.Substring(0, value.Length - 1);

                // Text that is not a valid invariant-culture decimal makes decimal.Parse throw a
                // FormatException instead of returning a value.
                decimal result = decimal.Parse(value, CultureInfo.InvariantCulture);

                if (isPercentage)
                    result /= 100;

                return result;
            }
            else throw new DeserializeException(string.Format("Cannot read decimal from non-Field node at path \"{0}\".", node.PathWithFile));
        }
    }

    /// <summary>
    /// Same layout as the decimal serializer, but for System.Double: 8 bytes in binary and
    /// round-trip text.
    /// </summary>
    [DefaultSerializer]
    public class DoubleSerializer : IBinarySerializer, IBinaryDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(double);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((double)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write((double)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The "R" round-trip format writes enough digits for double.Parse to rebuild the
            // identical value, so text files lose no precision.
            OTFieldNode.Replace(node, ((double)obj).ToString("R", CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(double);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadDouble();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            return node.GetDataReader().ReadDouble();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (node is OTFieldNode field)
            {
                string value = field.Value;

                // As with decimal, "50%" becomes "50", parses to 50.0 and is divided by 100 to
                // give 0.5.
                bool isPercentage = value.EndsWith("%");
                if (isPercentage)
                    value = value.Substring(0, value.Length - 1);

                double result = double.Parse(value, CultureInfo.InvariantCulture);

                if (isPercentage)
                    result /= 100;

                return result;
            }
            else throw new DeserializeException(string.Format("Cannot read double from non-Field node at path \"{0}\".", node.PathWithFile));
        }
    }

    /// <summary>
    /// Covers enum types that lack [Flags]; FlagsEnumSerializer takes the ones that have it, so
    /// exactly one of the two matches any enum.
    /// </summary>
    [DefaultSerializer]
    public class EnumSerializer : IGenericSerializer, IGenericDeserializer, IObjectTextSerializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            // IsSubclassOf is true for concrete enum types but false for System.Enum itself, so
            // the base type is not accepted.
            return type.IsSubclassOf(typeof(Enum)) && !Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // The enum is converted to its underlying integer type, for example a byte-backed enum
            // to byte, and the generic writer stores that integer instead of the enum type.
            object value = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
            writer.Write(value, WriteFlags.None, null);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            Enum enumValue = (Enum)obj;
            // Enum.ToString gives the member name for a defined value, or the number for an
            // undefined one, and Enum.Parse on read accepts both.
            OTFieldNode.Replace(node, enumValue.ToString());
        }

        public bool CanRead(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && !Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            // Reads an integer of the underlying type, then Enum.ToObject wraps it as the enum,
            // mirroring the generic Write.
            return Enum.ToObject(type, reader.Read(Enum.GetUnderlyingType(type), ReadFlags.None, null));
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            // The node is first read as a string through the serializer, so the string reader
            // decides what node shapes are allowed; Enum.Parse then matches the name
            // case-sensitively.
            return Enum.Parse(type, (string)s.Read(node, typeof(string), ReadFlags.None, null));
        }
    }

    /// <summary>
    /// Writes [Flags] enums in text as one name or a list of set member names, and in the generic
    /// format as the underlying integer.
    /// </summary>
    [DefaultSerializer]
    public class FlagsEnumSerializer : IGenericSerializer, IGenericDeserializer, IObjectTextSerializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            object value = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
            writer.Write(value, WriteFlags.None, null);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Converting to long puts the value and every member in one integer type, so the bit
            // test below works whatever the underlying type is.
            long value = Convert.ToInt64(obj);

            List<string> values = new List<string>();
            foreach (object flag in Enum.GetValues(type))
            {
                long flagValue = Convert.ToInt64(flag);
                // A member is listed when all of its bits are set in the value, and zero-valued
                // members only when the value itself is 0. With None=0, A=1, B=2 and AB=3, the
                // value 3 lists A, B and AB, and the value 0 lists None.
                if ((value & flagValue) == flagValue && (flagValue != 0 || value == 0))
                {
                    values.Add(Enum.GetName(type, flag));
                }
            }

            // A single matching name is written as a plain string, so a value equal to one member
            // looks like a normal enum in text.
            if (values.Count == 1)
            {
                s.Write(node, (object)values[0], WriteFlags.None, null);
            }
            else
            {
                // Zero or several names become a list, for example ["A", "B"]; a value of 0 in an
                // enum with no zero member gives an empty list.
                s.Write(node, values, WriteFlags.None, null);
            }
        }

        public bool CanRead(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            return Enum.ToObject(type, reader.Read(Enum.GetUnderlyingType(type), ReadFlags.None, null));
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            // A field node holds one name, which Enum.Parse turns into the value; a
            // comma-separated "A, B" string also parses here.
            if (node is OTFieldNode)
            {
                string value = s.Read<string>(node, ReadFlags.None, null);
                return Enum.Parse(type, value);
            }
            else
            {
                // Any other node is read as a string array of names, the form the write path uses
                // for several flags.
                string[] value = s.Read<string[]>(node, ReadFlags.None, null);
                long combinedValue = 0;
                foreach (string singleValue in value)
                {
                    object parsedSingleValue = Enum.Parse(type, singleValue);
                    long longSingleValue = Convert.ToInt64(parsedSingleValue);
                    combinedValue |= longSingleValue;
                }

                // The parsed members are OR-ed into a long, so ["A", "B"] gives 1 | 2 = 3, and an
                // empty list gives 0 before converting back to the enum type.
                return Enum.ToObject(type, combinedValue);
            }
        }
    }

    /// <summary>
    /// Handles exactly System.Int16: 2 bytes in binary and plain invariant text with no percent
    /// form.
    /// </summary>
    [DefaultSerializer]
    public class Int16Serializer : IBinarySerializer, IBinaryDeserializer
    {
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
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write((short)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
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
            if (node is OTFieldNode field)
            {
                // short.Parse throws an OverflowException for text outside -32768..32767, such as
                // "40000", and a FormatException for text that is not an integer.
                return short.Parse(field.Value, CultureInfo.InvariantCulture);
            }
            else throw new DeserializeException(string.Format("Cannot read short from non-Field node at path \"{0}\".", node.PathWithFile));
        }
    }

    /// <summary>
    /// Handles exactly System.Int32, stored as 4 bytes in binary and as invariant integer text.
    /// </summary>
    [DefaultSerializer]
    public class Int32Serializer : IBinarySerializer, IBinaryDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(int);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((int)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write((int)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            OTFieldNode.Replace(node, ((int)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(int);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadInt32();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            return node.GetDataReader().ReadInt32();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (node is OTFieldNode field)
            {
                return int.Parse(field.Value, CultureInfo.InvariantCulture);
            }
            else throw new DeserializeException(string.Format("Cannot read int from non-Field node at path \"{0}\".", node.PathWithFile));
        }
    }

    /// <summary>
    /// Handles exactly System.Int64, stored as 8 bytes in binary and as invariant integer text.
    /// </summary>
    [DefaultSerializer]
    public class Int64Serializer : IBinarySerializer, IBinaryDeserializer
    {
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
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write((long)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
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
            if (node is OTFieldNode field)
            {
                return long.Parse(field.Value, CultureInfo.InvariantCulture);
            }
            else throw new DeserializeException(string.Format("Cannot read long from non-Field node at path \"{0}\".", node.PathWithFile));
        }
    }

    /// <summary>
    /// Handles closed Nullable&lt;T&gt; types by passing the inner value on to the serializer for
    /// T.
    /// </summary>
    [DefaultSerializer]
    public class NullableSerializer : IBinarySerializer, IBinaryDeserializer
    {
        public bool CanWrite(Type type)
        {
            // The checks accept only a constructed Nullable<T> such as int?, and not the open
            // Nullable<> definition or a type still holding generic parameters.
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // A boxed Nullable<T> with no value arrives as null, and one with a value arrives as a
            // boxed T, so a null test tells the two cases apart.
            bool isValue = obj != null;
            // The binary stream has no other null marker, so a bool comes first: int? 5 is written
            // as true followed by the int 5, and null as false alone.
            writer.Write(isValue);
            if (isValue)
            {
                // The underlying type T is passed, so the serializer for T writes the value
                // instead of this class being chosen again.
                s.Write(writer, obj, Nullable.GetUnderlyingType(type), WriteFlags.None, progressTracker);
            }
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // ObjectBits and text writes put no presence flag here and hand obj, which may be
            // null, straight to the serializer with the underlying type.
            s.Write(node, obj, Nullable.GetUnderlyingType(type), WriteFlags.None, progressTracker);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            s.Write(node, obj, Nullable.GetUnderlyingType(type), WriteFlags.None, progressTracker);
        }

        public bool CanRead(Type type)
        {
            return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            // The presence flag written by the binary Write must be read first, since it decides
            // whether a value follows in the stream.
            bool isValue = reader.ReadBoolean();
            if (isValue)
            {
                return s.Read(reader, Nullable.GetUnderlyingType(type), ReadFlags.None, progressTracker);
            }
            else
            {
                // A false flag means no value bytes follow, and returning null gives an empty
                // Nullable once it is unboxed.
                return null;
            }
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            // Mirrors the ObjectBits Write: the node is read directly as the underlying type.
            return s.Read(node, Nullable.GetUnderlyingType(type), ReadFlags.None, progressTracker);
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            return s.Read(node, Nullable.GetUnderlyingType(type), ReadFlags.None, null);
        }
    }

    /// <summary>
    /// Handles exactly System.SByte: one byte in binary and invariant integer text in the range
    /// -128..127.
    /// </summary>
    [DefaultSerializer]
    public class SByteSerializer : IBinarySerializer, IBinaryDeserializer
    {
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
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write((sbyte)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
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
            if (node is OTFieldNode field)
            {
                // sbyte.Parse throws an OverflowException for text such as "200" that is outside
                // the sbyte range.
                return sbyte.Parse(field.Value, CultureInfo.InvariantCulture);
            }
            else throw new DeserializeException(string.Format("Cannot read sbyte from non-Field node at path \"{0}\".", node.PathWithFile));
        }
    }

    /// <summary>
    /// Handles exactly System.Single: 4 bytes in binary and round-trip text that also accepts a
    /// trailing percent sign on read.
    /// </summary>
    [DefaultSerializer]
    public class SingleSerializer : IBinarySerializer, IBinaryDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(float);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((float)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write((float)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // "R" gives the shortest text that float.Parse turns back into the same float.
            OTFieldNode.Replace(node, ((float)obj).ToString("R", CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(float);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadSingle();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            return node.GetDataReader().ReadSingle();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (node is OTFieldNode field)
            {
                string value = field.Value;

                // "25%" becomes "25", parses to 25f and is divided by 100 to give 0.25f.
                bool isPercentage = value.EndsWith("%");
                if (isPercentage)
                    value = value.Substring(0, value.Length - 1);

                float result = float.Parse(value, CultureInfo.InvariantCulture);

                if (isPercentage)
                    result /= 100;

                return result;
            }
            else throw new DeserializeException(string.Format("Cannot read float from non-Field node at path \"{0}\".", node.PathWithFile));
        }
    }

    #endregion Serializers
}
