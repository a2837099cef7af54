using System;
using System.Globalization;
using System.IO;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers;

[DefaultSerializer]
public class ByteSerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
{
    public bool CanWrite(Type type)
    {
        return type == typeof(byte);
    }

    public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
    {
        writer.Write((byte)obj);
    }

    public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
        Field.Replace(node, ((byte)obj).ToString(CultureInfo.CurrentCulture));
    }

    public bool CanRead(Type type)
    {
        return type == typeof(byte);
    }

    public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
    {
        return reader.ReadByte();
    }

    public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
    {
        if (node is Field field)
        {
            return byte.Parse(field.Value, CultureInfo.InvariantCulture.NumberFormat);
        }

        throw new DeserializeException($"Cannot read byte from non-Field node at path \"{node.FullPath}\".");
    }
}
