/*
 * Converts sbyte values between a single binary byte and invariant-culture decimal text held in a
 * Field node, with each Read overload undoing its matching Write overload.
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
    public class SByteSerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
    {
        /// <summary>
        /// Exact type match only, so byte values and enums backed by sbyte are left to other
        /// serializers.
        /// </summary>
        public bool CanWrite(Type type)
        {
            return type == typeof(sbyte);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // Writes one byte; a boxed value of any type other than sbyte throws
            // InvalidCastException on the unbox.
            writer.Write((sbyte)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            Field.Replace(node, ((sbyte)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(sbyte);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadSByte();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            if (node is Field)
            {
                // Range is -128 to 127, so text such as "200" throws OverflowException instead of
                // being truncated.
                return SByte.Parse((node as Field).Value, CultureInfo.InvariantCulture.NumberFormat);
            }
            throw new DeserializeException("Cannot read sbyte from non-Field node at path \"" + node.FullPath + "\".");
        }
    }
}
