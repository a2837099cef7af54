/*
 * Reads values from an object-text node tree and passes every read to the serializer it was built
 * with. The reader keeps only the shared root and a slash-joined path. The node at that path is
 * looked up again from the root on each call rather than cached. Readers for a sub-path or with
 * extra deserializers are new instances that share the same root, and the reader they come from is
 * left unchanged.
 */
using System;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.ObjectText;

public class ObjectTextSerialReader : GenericSerialReader
{
    private readonly INode _root;
    private readonly string _path;
    private readonly ObjectTextSerializer _serializer;

    /// <summary>
    /// All three arguments are required; the path is stored as given and only resolved on later
    /// calls.
    /// </summary>
    public ObjectTextSerialReader(INode root, string path, ObjectTextSerializer serializer)
    {
        if (root == null)
        {
            throw new ArgumentNullException(nameof(root));
        }

        if (path == null)
        {
            throw new ArgumentNullException(nameof(path));
        }

        if (serializer == null)
        {
            throw new ArgumentNullException(nameof(serializer));
        }

        _root = root;
        _path = path;
        _serializer = serializer;
    }

    public override bool HasValueAt(string path)
    {
        // Joins the stored path and the relative one with a slash, so a reader at "config" asked
        // about "size" tests "config/size".
        return _root.ExistsAtPath(_path + '/' + path);
    }

    public override object Read(Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
    {
        return _serializer.Read(_root.FindAtPath(_path), type, flags, progressTracker);
    }

    public override object Read(string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
    {
        // The node at the stored path is found first, and the relative path is passed on
        // separately for the serializer to apply.
        return _serializer.Read(_root.FindAtPath(_path), path, type, flags, progressTracker);
    }

    public override T ReflectiveRead<T>(T target, bool forceNoOption = false, ProgressTracker progressTracker = null)
    {
        return _serializer.ReflectiveRead(_root.FindAtPath(_path), target, forceNoOption, progressTracker);
    }

    public override T ReflectiveRead<T>(string path, T target, bool forceNoOption = false, ProgressTracker progressTracker = null)
    {
        return _serializer.ReflectiveRead(_root.FindAtPath(_path), path, target, forceNoOption, progressTracker);
    }

    public override GenericSerialReader GetReaderAtPath(string relativePath)
    {
        return new ObjectTextSerialReader(_root, _path + '/' + relativePath, _serializer);
    }

    public override GenericSerialReader GetReaderWithCustomDeserializers(params IGenericDeserializer[] customDeserializers)
    {
        if (customDeserializers == null)
        {
            throw new ArgumentNullException(nameof(customDeserializers));
        }

        if (customDeserializers.Length == 0)
        {
            // An empty list would leave the serializer unchanged, so the same reader is returned
            // instead of a copy.
            return this;
        }

        var newSerializer = _serializer.GetSerializerWithCustomDeserializers(customDeserializers);
        return new ObjectTextSerialReader(_root, _path, newSerializer);
    }
}
