/*
 * Handles non-flags enums in two forms: the generic serial stream carries the raw underlying
 * integer, and the text tree stores the member name. Enums marked with FlagsAttribute fail
 * CanWrite and CanRead here, so they go to FlagsEnumSerializer instead.
 */
using Halfling.Exceptions;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class EnumSerializer : IGenericSerializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && !Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // The enum is first converted to its underlying type and then written. For example, a
            // byte-backed value 3 becomes the byte 3. Read reverses this with Enum.ToObject.
            object v = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
            writer.Write(v);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            Enum v = (Enum)obj;
            OTFieldNode.Replace(node, v.ToString());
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
            // Enum.Parse is case-sensitive, also accepts numeric strings such as "7", and throws
            // on an unknown name.
            return Enum.Parse(type, (string)s.Read(node, typeof(string)));
        }
    }
}
