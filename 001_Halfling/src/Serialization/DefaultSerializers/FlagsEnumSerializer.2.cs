/*
 * Serializes [Flags] enums. The generic stream gets the underlying integer, and the text tree gets
 * the names of the set members, either as one string or as a list. Reading text accepts either
 * shape and ORs the parsed members back into one value.
 */
using Halfling.ObjectText;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections.Generic;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class FlagsEnumSerializer : IGenericSerializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            object v = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
            writer.Write(v);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            long v = Convert.ToInt64(obj);
            List<string> values = new List<string>();

            foreach (object value in Enum.GetValues(type))
            {
                long vi = Convert.ToInt64(value);
                // Zero-valued members are skipped because they would match every value. Composite
                // members also match: with A=1, B=2 and AB=3, the value 3 yields A, B and AB.
                if (vi != 0L && (v & vi) == vi)
                    values.Add(Enum.GetName(type, value));
            }

            // A lone name is written as a plain string. No names or several names become a list,
            // so a value of 0 is written as an empty list.
            if (values.Count == 1)
                s.Write(node, values[0]);
            else
                s.Write(node, values);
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
            // A single field goes straight to Enum.Parse, which also accepts comma-joined names
            // such as "A, B".
            if (node is OTFieldNode field)
            {
                string v = s.Read<string>(node);
                return Enum.Parse(type, v);
            }
            else
            {
                string[] values = s.Read<string[]>(node);
                long v = 0L;
                foreach (string val in values)
                {
                    object enumVal = Enum.Parse(type, val);
                    long eni = Convert.ToInt64(enumVal);

                    // OR-ing makes repeated or overlapping names harmless: the names A, B and AB
                    // rebuild 3.
                    v = v | eni;
                }

                return Enum.ToObject(type, v);
            }
        }
    }
}
