/*
 * Converts single-precision floats to and from three formats: a raw BinaryWriter/BinaryReader
 * stream, the data payload of an ObjectBits node, and the text of an ObjectText field node.
 * CanWrite and CanRead accept only the exact Single type. Each format's Read consumes what the
 * matching Write produced. Text is written and parsed with the invariant culture, so the output
 * does not depend on the machine's locale.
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
    public class SingleSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(Single);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // BinaryWriter stores the float as four little-endian bytes, which ReadSingle in the
            // binary Read takes back.
            writer.Write((Single)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
                writer.Write((Single)obj);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The "R" round-trip format keeps enough digits that parsing the text gives back the
            // same float. The node is then replaced by a field node holding that text.
            OTFieldNode.Replace(node, ((Single)obj).ToString("R", CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(Single);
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
            if (node is OTFieldNode fieldNode)
            {
                string value = fieldNode.Value;
                // A trailing percent sign scales the value: "50%" is stripped to "50", parsed as
                // 50, then divided by 100 to return 0.5.
                bool isPercent = value.EndsWith("%");
                if (isPercent)
                    value = value.Substring(0, value.Length - 1);
                // Text that is not a number makes Single.Parse throw instead of yielding a
                // default.
                Single rVal = Single.Parse(value, CultureInfo.InvariantCulture);
                if (isPercent)
                    rVal = rVal / 100f;
                return rVal;
            }
            else
                throw new DeserializeException(string.Format("Cannot read float from non-Field node at path \"{0}\".", node.PathWithFile));
        }
    }
}
