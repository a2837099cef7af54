/*
 * Converts float values to and from the binary and object-text formats, matching only
 * typeof(float). When reading text it also accepts a trailing percent sign and scales the number
 * down by a hundred, although Write never produces one.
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
    public class SingleSerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(float);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            writer.Write((float)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Invariant culture writes a dot as the decimal separator, which matches the invariant
            // parse in Read.
            Field.Replace(node, ((float)obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(float);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadSingle();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            if (node is Field)
            {
                float value;
                string fieldText = ((Field)node).Value;
                // A percent suffix lets hand-written text give fractions. For example, "50%" loses
                // its sign to become "50", parses to 50, and is divided by 100 to give 0.5.
                bool isPercent = fieldText.EndsWith("%");
                if (isPercent)
                {
                    fieldText = fieldText.Substring(0, fieldText.Length - 1);
                }
                // float.Parse throws on empty or non-numeric text, including a lone "%", which is
                // empty once the sign is removed.
                value = float.Parse(fieldText, CultureInfo.InvariantCulture.NumberFormat);
                if (isPercent)
                {
                    value /= 100f;
                }
                return value;
            }
            throw new DeserializeException("Cannot read float from non-Field node at path \"" + node.FullPath + "\".");
        }
    }
}
