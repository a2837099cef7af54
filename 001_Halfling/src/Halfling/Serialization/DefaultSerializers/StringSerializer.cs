/*
 * Converts strings to and from a length-prefixed binary form, both on a BinaryWriter and in an
 * ObjectBits node's data. In ObjectText the string is stored as the value of a field node, and
 * reading takes that value back.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.IO;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class StringSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(string);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            string val = (string)obj;
            // BinaryWriter puts the encoded length before the characters, and ReadString uses that
            // length to know where the string ends; a null value throws ArgumentNullException
            // here.
            writer.Write(val);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            string val = (string)obj;
            using (BinaryWriter writer = node.GetDataWriter())
                writer.Write(val);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            string val = (string)obj;
            // The string goes to the field node as it is, with no culture or number formatting, so
            // Read returns the same Value.
            OTFieldNode.Replace(node, val);
        }

        public bool CanRead(Type type)
        {
            return type == typeof(string);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            return reader.ReadString();
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            return node.GetDataReader().ReadString();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            // Only a field node holds a string value; any other node throws DeserializeException
            // naming the node's path.
            if (node is OTFieldNode fieldNode)
                return fieldNode.Value;
            else
                throw new DeserializeException(string.Format("Cannot read string from non-Field node at path \"{0}\".", node.PathWithFile));
        }
    }
}
