using System;
using System.Globalization;
using System.IO;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers;

[DefaultSerializer]
public class CharSerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
{
    public bool CanWrite(Type type)
    {
        return type == typeof(char);
    }

    public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
    {
        writer.Write((char)obj);
    }

    public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
        Field.Replace(node, ((ushort)(char)obj).ToString(CultureInfo.CurrentCulture));
    }

    public bool CanRead(Type type)
    {
        return type == typeof(char);
    }

    public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
    {
        return reader.ReadChar();
    }

    public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
    {
        if (node is Field field)
        {
            return (char)ushort.Parse(field.Value);
        }

        throw new DeserializeException($"Cannot read char from non-Field node at path \"{node.FullPath}\".");
    }
}
