/*
 * Converts string values to and from the binary and object-text formats, matching only
 * typeof(string). In text the string is stored as a Field value exactly as given, with no quoting
 * or parsing.
 */
using System;
using System.IO;
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;
using Halfling.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class StringSerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(string);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // BinaryWriter puts a length prefix before the characters, and ReadString uses it to
            // know how many bytes belong to this string.
            writer.Write((string)obj);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The string is stored unchanged, so Read hands back exactly the Field value.
            Field.Replace(node, (string)obj);
        }

        public bool CanRead(Type type)
        {
            return type == typeof(string);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadString();
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            if (node is Field)
            {
                return (node as Field).Value;
            }
            throw new DeserializeException("Cannot read string from non-Field node at path \"" + node.FullPath + "\".");
        }
    }
}
