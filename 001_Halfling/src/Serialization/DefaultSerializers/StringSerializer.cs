/*
 * Carries strings unchanged across three formats: length-prefixed strings through a BinaryWriter
 * stream or an ObjectBits node's data, and the raw field text in ObjectText. Unlike the numeric
 * serializers, reading text does no parsing and no expression evaluation.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.IO;
using System.Linq;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class StringSerializer : IBinarySerializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(string);
        }

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // BinaryWriter writes a length prefix followed by the string's encoded bytes.
            // ReadString in Read uses that prefix to know how many bytes to consume.
            writer.Write((string)obj);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
            { 
                writer.Write((string)obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The string becomes the field text as-is, with no culture formatting.
            OTFieldNode.Replace(node, (string)obj);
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
            // The field value is returned verbatim. Group nodes and other non-field nodes are
            // rejected with their path.
            if (node is OTFieldNode field)
                return field.Value;
            else
                throw new DeserializeException($"Cannot read string from non-Field node at path \"{node.PathWithFile}\".");
        }
    }
}
