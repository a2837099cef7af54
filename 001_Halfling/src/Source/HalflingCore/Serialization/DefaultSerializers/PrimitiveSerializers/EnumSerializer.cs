/*
 * Handles enums without the Flags attribute, while Flags enums are left to FlagsEnumSerializer.
 * The generic form stores the enum's underlying integral value and restores it with Enum.ToObject.
 * The object-text form stores the member name and parses it back with Enum.Parse.
 */
using System;

using Halfling.ObjectBits;
using Halfling.ObjectText;

using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class EnumSerializer : IGenericSerializer, IGenericDeserializer
    {
        //GENERIC

        public bool CanWrite(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && !Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // The value is converted to its underlying integral type, so an enum declared over
            // byte writes a byte.
            object underlyingValue = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
            writer.Write(underlyingValue);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            Enum en = (Enum)obj;
            // ToString gives the member name, or the numeric digits for a value with no defined
            // name, and Enum.Parse accepts either form.
            OTFieldNode.Replace(node, en.ToString());
        }

        public bool CanRead(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && !Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            return Enum.ToObject(type, reader.Read(Enum.GetUnderlyingType(type)));
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            // The text is first read as a string through the serializer; Enum.Parse throws on a
            // name the enum does not define.
            return Enum.Parse(type, (string)s.Read(node, typeof(string)));
        }
    }
}
