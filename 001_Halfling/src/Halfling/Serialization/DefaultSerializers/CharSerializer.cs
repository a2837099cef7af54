/*
 * Reads and writes char values in three formats. Binary and object-bits go through
 * BinaryWriter.Write(char) and BinaryReader.ReadChar, which encode the character with the stream's
 * text encoding. Object-text stores the UTF-16 code unit as a decimal number.
 */
using System;
using System.Globalization;
using System.IO;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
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

    public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
    {
        // 'A' is written as "65", so control and whitespace characters also end up as plain
        // digits.
        OTFieldNode.Replace(node, ((ushort)(char)obj).ToString(CultureInfo.CurrentCulture));
    }

    public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
    {
        using (BinaryWriter writer = node.GetDataWriter())
            writer.Write((char)obj);
    }

    public bool CanRead(Type type)
    {
        return type == typeof(char);
    }

    public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
    {
        return reader.ReadChar();
    }

    public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
    {
        return node.GetDataReader().ReadChar();
    }

    public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
    {
        if (node is OTFieldNode field)
        {
            // ushort.Parse accepts only 0 to 65535 and throws its own format or overflow exception
            // for other text, not a DeserializeException.
            return (char)ushort.Parse(field.Value);
        }

        throw new DeserializeException($"Cannot read char from non-Field node at path \"{node.PathWithFile}\".");
    }
}
