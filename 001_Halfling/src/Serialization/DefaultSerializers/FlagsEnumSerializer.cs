/*
 * Serializes enums marked with the Flags attribute. Binary form is the same underlying-integer
 * encoding used for plain enums. Text form lists the name of every defined member whose bits are
 * all set in the value, or writes one string when exactly one name matches. Reading accepts either
 * shape and ORs the parsed members together.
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
    /// This class is a binary serializer for flags based <see cref="System.Enum"/> data.
    /// </summary>
    [DefaultSerializer]
    public class FlagsEnumSerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            object numberObj = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
            s.Write(writer, numberObj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            long value = Convert.ToInt64(obj);

            List<string> names = new List<string>();
            foreach (object enumValue in Enum.GetValues(type))
            {
                long enumValueLong = Convert.ToInt64(enumValue);
                // Example: with Read=1, Write=2 and ReadWrite=3, the value 3 matches all three
                // names. A member valued 0 passes this test for every value, so it appears in
                // every output.
                if ((value & enumValueLong) == enumValueLong)
                {
                    names.Add(Enum.GetName(type, enumValue));
                }
            }

            // Zero matches, which happens for value 0 when no zero member exists, write an empty
            // list. Two or more matches write a list.
            if (names.Count != 1)
            {
                s.Write(node, names);
            }
            else
            {
                s.Write(node, names[0]);
            }
        }

        public bool CanRead(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return Enum.ToObject(type, s.Read(reader, Enum.GetUnderlyingType(type)));
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            // Read string list.
            string[] names;
            try
            {
                // The list form is tried first. Any exception from it triggers the single-string
                // fallback, so the error surfaced is the one from reading a string.
                names = s.Read<string[]>(node);
            }
            catch (Exception)
            {
                // A single name is stored as one string.
                names = new string[] { s.Read<string>(node) };
            }

            // Iterate string list.
            long value = 0;
            foreach (string name in names)
            {
                // Tranform into appropriate enum value.
                object enumValue = Enum.Parse(type, name);
                // OR-merging makes repeated or overlapping names harmless, and an empty list
                // yields 0.
                long enumValueLong = Convert.ToInt64(enumValue);
                // Merge value.
                value |= enumValueLong;
            }

            // Return merged value.
            return Enum.ToObject(type, value);
        }
    }

}
