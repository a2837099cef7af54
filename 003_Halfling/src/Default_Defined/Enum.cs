/*
 * Handles enum types in two ways depending on whether FlagsAttribute is present; the CanWrite and
 * CanRead tests are exact opposites, so exactly one of the two serializers accepts any enum type.
 * Both store the underlying integer in binary form. In text, a plain enum is one name, while a
 * flags enum is either one name or a list of names that are OR'd back together when read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// Serializer for enum types without FlagsAttribute.
    /// </summary>
    [DefaultSerializer]
    public class EnumSerializer
        :
            IBinarySerializer,
            IObjectTextSerializer,
            IBinaryDeserializer,
            IObjectTextDeserializer
    {
        public bool CanWrite(Type type) => type.IsSubclassOf(typeof (Enum)) && !Attribute.IsDefined(type, typeof (FlagsAttribute));

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // Converting to the underlying type (for example byte for a byte-based enum) lets the
            // integer serializer for that type write it; Read uses the same underlying type, so
            // the widths match.
            object enumVal = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
            s.Write(writer, enumVal);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            var val = (Enum) obj;
            // Enum.ToString gives the member name, or the number when the value matches no named
            // member.
            Field.Replace(node, val.ToString());
        }

        public bool CanRead(Type type) => type.IsSubclassOf(typeof (Enum)) && !Attribute.IsDefined(type, typeof (FlagsAttribute));

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            object val = s.Read(reader, Enum.GetUnderlyingType(type));
            return Enum.ToObject(type, val);
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            // Enum.Parse is called without ignoring case, so the name must match the member's
            // spelling exactly.
            return Enum.Parse(type, s.Read<string>(node));
        }
    }

    /// <summary>
    /// Serializer for enum types marked with FlagsAttribute.
    /// </summary>
    [DefaultSerializer]
    public class FlagsEnumSerializer
        :
            IBinarySerializer,
            IObjectTextSerializer,
            IBinaryDeserializer,
            IObjectTextDeserializer
    {
        public bool CanWrite(Type type) => type.IsSubclassOf(typeof (Enum)) && Attribute.IsDefined(type, typeof (FlagsAttribute));

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            object enumVal = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
            s.Write(writer, enumVal);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // Every member whose bits are all set in the value is listed. With Read=1, Write=2,
            // All=3, the value 3 matches Read, Write and All, and 2 matches only Write. A member
            // whose value is 0 passes this test for any input.
            long objVal = Convert.ToInt64(obj);
            var vals = new List<string>();
            foreach (object val in Enum.GetValues(type))
            {
                long testVal = Convert.ToInt64(val);
                if ((objVal & testVal) != testVal)
                    continue;
                vals.Add(Enum.GetName(type, val));
            }

            // A single match is written as a plain string; zero or several matches are written as
            // a list of strings.
            if (vals.Count == 1)
                s.Write(node, vals[0]);
            else
                s.Write(node, vals);
        }

        public bool CanRead(Type type) => type.IsSubclassOf(typeof (Enum)) && Attribute.IsDefined(type, typeof (FlagsAttribute));

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            object val = s.Read(reader, Enum.GetUnderlyingType(type));
            return Enum.ToObject(type, val);
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            string[] vals;
            try
            {
                // A list node reads as string[]; if that read throws, the node is read again as
                // one string.
                vals = s.Read<string[]>(node);
            }
            catch (Exception)
            {
                // A single name is stored as one string.
                vals = new string[] { s.Read<string>(node) };
            }
            // The parsed names are OR'd together: ["Read","Write"] gives 3, and an empty list
            // gives 0.
            long flagsVal = 0;
            foreach (string valName in vals)
            {
                object val = Enum.Parse(type, valName);
                long pVal = Convert.ToInt64(val);
                flagsVal |= pVal;
            }
            return Enum.ToObject(type, flagsVal);
        }
    }
}
