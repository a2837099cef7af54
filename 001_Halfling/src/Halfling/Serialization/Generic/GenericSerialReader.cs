/*
 * Defines the reader side of format-neutral serialization. Typed and optional reads are built on a
 * few abstract or path-based primitives, and their results are cast to the requested type.
 * Optional reads test HasValueAt before reading, so a missing path yields the default value
 * instead of an error.
 */
using System;

namespace Halfling.Serialization.Generic;

public abstract partial class GenericSerialReader
{
    public abstract bool HasValueAt(string path);

    public T Read<T>(ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
    {
        return (T)Read(typeof(T), flags, progressTracker);
    }

    public abstract object Read(Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null);

    public object ReadOptional(string path, Type type, object defaultValue, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
    {
        return HasValueAt(path) ? Read(path, type, flags, progressTracker) : defaultValue;
    }

    public T Read<T>(string path, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
    {
        return (T)Read(path, typeof(T), flags, progressTracker);
    }

    public T ReadOptional<T>(string path, T defaultValue, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
    {
        return HasValueAt(path) ? Read<T>(path, flags, progressTracker) : defaultValue;
    }

    public object Read(string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
    {
        return ReadFromPath(path, type, flags, progressTracker);
    }
    
    public T ReflectiveRead<T>(T target, bool forceNoOption = false, ProgressTracker progressTracker = null)
    {
        // Boxing lets a struct be filled in place. For value types only the returned copy holds
        // the fields that were read, so callers must use the return value. The target must not be
        // null, because its runtime type is taken.
        object boxed = target;
        // The object's own type, as ReflectiveWrite writes it: a base class reading itself reads its subclass's fields too.
        ReflectiveRead(boxed, boxed.GetType(), forceNoOption, progressTracker);
        return (T)boxed;
    }
    public T ReflectiveRead<T>(string path, T target, bool forceNoOption = false, ProgressTracker progressTracker = null)
    {
        object boxed = target;
        // The runtime type is used here too, matching the overload without a path.
        ReflectiveReadFromPath(path, boxed, boxed.GetType(), forceNoOption, progressTracker);
        return (T)boxed;
    }
    
    public abstract GenericSerialReader GetReaderAtPath(string relativePath);
    public abstract GenericSerialReader GetReaderWithCustomDeserializers(params IGenericDeserializer[] customDeserializers);
}
