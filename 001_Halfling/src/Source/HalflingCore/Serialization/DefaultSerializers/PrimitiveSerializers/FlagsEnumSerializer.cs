/*
 * Handles enums marked with the Flags attribute. The generic form stores the underlying integral
 * value, as EnumSerializer does. The object-text form writes the names of the set members, either
 * as a single string or as a list of strings. Reading accepts either form and combines the parsed
 * members with bitwise OR.
 */
using System;
using System.Collections.Generic;

using Halfling.ObjectBits;
using Halfling.ObjectText;

using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class FlagsEnumSerializer : IGenericSerializer, IGenericDeserializer
    {
        //GENERIC

        public bool CanWrite(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            object underlyingValue = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
            writer.Write(underlyingValue);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The value is widened to long so that its bits can be tested against each member,
            // whatever the underlying type is.
            long val = Convert.ToInt64(obj);
            List<string> vals = new List<string>();
            // Every nonzero defined member whose bits are all set in val is named, composite
            // members included. For example, with Read=1, Write=2 and ReadWrite=3, the value 3
            // yields Read, Write and ReadWrite.
            foreach (object val2 in Enum.GetValues(type))
            {
                long longVal2 = Convert.ToInt64(val2);
                // Zero-valued members are skipped, so a value of 0 produces an empty list.
                if (longVal2 != 0 && (val & longVal2) == longVal2)
                {
                    vals.Add(Enum.GetName(type, val2));
                }
            }

            // Exactly one name is written as a plain string; zero or several names are written as
            // a list.
            if (vals.Count == 1)
            {
                s.Write(node, vals[0]);
            }
            else
            {
                s.Write(node, vals);
            }
        }

        public bool CanRead(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            return Enum.ToObject(type, reader.Read(Enum.GetUnderlyingType(type)));
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            // A field node holds a single string, and Enum.Parse also accepts comma-separated
            // names in it.
            if (node is OTFieldNode)
            {
                string val = s.Read<string>(node);
                return Enum.Parse(type, val);
            }

            // Otherwise the node is read as a string array and the members are ORed together, so
            // ["Read","Write"] gives 1|2 = 3, and an empty array gives 0.
            string[] vals = s.Read<string[]>(node);
            long lVal = 0;
            foreach (string val in vals)
            {
                object unit = Enum.Parse(type, val);
                long lUnit = Convert.ToInt64(unit);
                lVal |= lUnit;
            }

            return Enum.ToObject(type, lVal);
        }
    }
}
