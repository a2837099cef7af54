/*
 * Reads and writes bool values in the binary, object-text and object-bits formats. Binary and
 * object-bits both use BinaryWriter.Write(bool), which stores a single byte; for object-bits that
 * byte goes into the node's data stream. Text always writes "true" or "false" but accepts a wider
 * set of spellings on read.
 */
using System;
using System.IO;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers;

[DefaultSerializer]
public class BooleanSerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
{
    public bool CanWrite(Type type)
    {
        return type == typeof(bool);
    }

    public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
    {
        writer.Write((bool)obj);
    }

    public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
    {
        OTFieldNode.Replace(node, (bool)obj ? "true" : "false");
    }

    public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
    {
        using (BinaryWriter writer = node.GetDataWriter())
            writer.Write((bool)obj);
    }

    public bool CanRead(Type type)
    {
        return type == typeof(bool);
    }

    public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
    {
        return reader.ReadBoolean();
    }

    public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
    {
        // Reads one byte from the node's data, matching the single byte that Write stores there.
        return node.GetDataReader().ReadBoolean();
    }

    public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
    {
        // Only a field node carries a value; lists and other node kinds are rejected, with the
        // node's path in the message.
        if (node is OTFieldNode field)
        {
            return Parse(field.Value);
        }

        throw new DeserializeException($"Cannot read bool from non-Field node at path \"{node.PathWithFile}\".");
    }

    /// <summary>
    /// Matching ignores case, so "TRUE", "Yes" and "y" read as true and "No" or "0" as false;
    /// anything else, including text with surrounding spaces, throws a DeserializeException.
    /// </summary>
    private static bool Parse(string str)
    {
        if (str.Equals("true", StringComparison.InvariantCultureIgnoreCase) ||
            str.Equals("yes", StringComparison.InvariantCultureIgnoreCase) ||
            str.Equals("1", StringComparison.InvariantCultureIgnoreCase) ||
            str.Equals("y", StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }
        if (str.Equals("false", StringComparison.InvariantCultureIgnoreCase) ||
            str.Equals("no", StringComparison.InvariantCultureIgnoreCase) ||
            str.Equals("0", StringComparison.InvariantCultureIgnoreCase) ||
            str.Equals("n", StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }
        throw new DeserializeException($"Unable to parse boolean from string \"{str}\".");
    }
}
