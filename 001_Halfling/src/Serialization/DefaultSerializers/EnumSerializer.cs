/*
 * Handles enums without the Flags attribute. Binary form converts the value to the enum's
 * underlying integer type and hands it to the serializer for that type. Text form stores the
 * member name. Flags enums are excluded in both CanWrite and CanRead so FlagsEnumSerializer can
 * take them.
 */
using System;
using System.IO;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// This class is a binary serializer for <see cref="System.Enum"/> data.
    /// </summary>
    [DefaultSerializer]
    public class EnumSerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && !Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // Example: for a byte-backed enum this yields a byte, so one byte is written, and Read
            // asks for the same underlying type.
            object numberObj = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
            s.Write(writer, numberObj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            Enum enumObj = (Enum)obj;
            // ToString gives the member name, or the plain number when the value has no defined
            // name; Enum.Parse in Read accepts both forms.
            Field.Replace(node, enumObj.ToString());
        }

        public bool CanRead(Type type)
        {
            return type.IsSubclassOf(typeof(Enum)) && !Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return Enum.ToObject(type, s.Read(reader, Enum.GetUnderlyingType(type)));
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {

            // Enum.Parse is case-sensitive here and throws ArgumentException for a name the enum
            // does not define.
            return Enum.Parse(type, (string)s.Read(node, typeof(string)));
        }
    }

}
