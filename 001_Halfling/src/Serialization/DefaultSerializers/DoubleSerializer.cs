/*
 * Converts double values to and from three forms: raw binary through a BinaryWriter or
 * BinaryReader, the data stream of an ObjectBits node, and an ObjectText field node holding
 * invariant-culture text. Each Write has a matching Read for the same form, so a value written in
 * one form is read back from that form.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class DoubleSerializer : IBinarySerializer, IBinaryDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(double);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // BinaryWriter stores the double as eight little-endian bytes, which the binary Read
            // takes back with ReadDouble.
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
            // "R" gives round-trip precision and the invariant culture keeps the decimal separator
            // a period, so the TryParse in Read recovers the same value.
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
            // Only field nodes carry a value; any other kind of node raises a DeserializeException
            // naming its path.
            if (node is OTFieldNode field)
            {
                // Plain numbers such as "1.5e3" parse directly to 1500; text that fails to parse
                // is passed to ExpressionEvaluator.Evaluate<double>.
                if (double.TryParse(field.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
                    return result;
                else
                    return ExpressionEvaluator.Evaluate<double>(field);
            }
            else
                throw new DeserializeException($"Cannot read double from non-Field node at path \"{node.PathWithFile}\".");
        }
    }
}
