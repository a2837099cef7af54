/*
 * Converts float values for three formats: four raw bytes through a BinaryWriter stream, the same
 * bytes in an ObjectBits node's data, and round-trip text in an ObjectText field. Reading text
 * accepts ordinary floating-point notation. Anything else is evaluated as an expression on the
 * field.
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
    public class SingleSerializer : IBinarySerializer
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
                // The node's data writer is used for just this four-byte write and then disposed.
                writer.Write((float)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The "R" format produces text that parses back to the same float, and invariant
            // culture fixes the decimal point as '.'.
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
                // NumberStyles.Float allows a sign, a decimal point and an exponent, so "1.5e3"
                // reads as 1500. A group separator, as in "1,500", fails and goes to the
                // evaluator.
                if (float.TryParse(field.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
                    return result;
                else
                    return ExpressionEvaluator.Evaluate<float>(field);
            }
            else
                throw new DeserializeException($"Cannot read float from non-Field node at path \"{node.PathWithFile}\".");
        }
    }
}
