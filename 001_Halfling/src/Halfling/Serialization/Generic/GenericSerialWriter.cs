/*
 * Defines the writer side of format-neutral serialization. Overloads without a type use the
 * object's runtime type and pass everything on to the abstract Write, WriteToPath and
 * ReflectiveWrite members.
 */
using System;

namespace Halfling.Serialization.Generic;

public abstract partial class GenericSerialWriter
{
    public void Write(object obj, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
    {
        // A null object has no runtime type to write it as, so it is rejected before dispatch.
        if (obj == null)
        {
            throw new ArgumentNullException(nameof(obj));
        }

        Write(obj, obj.GetType(), flags, progressTracker);
    }

    public abstract void Write(object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null);

    public void Write(string path, object obj, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
    {
        if (obj == null)
        {
            throw new ArgumentNullException(nameof(obj));
        }

        Write(path, obj, obj.GetType(), flags, progressTracker);
    }

    /// <summary>
    /// Here the caller picks the type, instead of the runtime type being taken.
    /// </summary>
    public void Write(string path, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
    {
        WriteToPath(path, obj, type, flags, progressTracker);
    }
    
    public void ReflectiveWrite(object obj, ProgressTracker progressTracker = null)
    {
        // obj must not be null here, since its runtime type is taken without a check.
        ReflectiveWrite(obj, obj.GetType(), progressTracker);
    }
    public void ReflectiveWrite(string path, object obj, ProgressTracker progressTracker = null)
    {
        ReflectiveWriteToPath(path, obj, obj.GetType(), progressTracker);
    }
    
    public abstract GenericSerialWriter GetWriterAtPath(string relativePath);
    public abstract GenericSerialWriter GetWriterWithCustomSerializers(params IGenericSerializer[] customSerializers);
}
