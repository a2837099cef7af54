/*
 * Converts decimal values to and from the binary stream and the object-text node tree. Binary form
 * uses BinaryWriter's own decimal encoding, which ReadDecimal reverses. Text form replaces the
 * node with a Field holding the invariant-culture string. Reading text also accepts a trailing
 * percent sign and scales the number down by 100.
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
    /// This class is a binary serializer for system-defined <see cref="Decimal"/> data.
    /// </summary>
    [DefaultSerializer]
    public class DecimalSerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(Decimal);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((Decimal)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Invariant culture keeps '.' as the decimal separator on any machine locale, matching
            // the invariant parse in Read.
            Field.Replace(node, ((Decimal)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(Decimal);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadDecimal();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            Field field = node as Field;
            if (field != null)
            {
                // If the value ends with % sign, it is a percentage string.
                string value = field.Value;
                // Example: "12.5%" is trimmed to "12.5", parsed as 12.5 and divided to 0.125. A
                // lone "%" leaves an empty string, which Decimal.Parse rejects with a
                // FormatException.
                bool isPercentage = value.EndsWith("%");
                if (isPercentage)
                {
                    // ends with % sign. Remove it.
                    value = value.Substring(0, value.Length - 1);
                }

                // Parse decimal.
                Decimal result = Decimal.Parse(value, CultureInfo.InvariantCulture.NumberFormat);

                // if percentage, divide by 100.
                if (isPercentage)
                {
                    result /= 100;
                }
                return result;
            }

            // A value can only come from a Field; any other node kind fails here and the error
            // includes its path.
            throw new DeserializeException($"Cannot read decimal from non-Field node at path \"{node.FullPath}\".");
        }
    }

}
