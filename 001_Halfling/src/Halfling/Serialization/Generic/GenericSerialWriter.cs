using System;

namespace Halfling.Serialization.Generic;

public abstract class GenericSerialWriter
{
    public void Write(object obj, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
    {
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

    public abstract void Write(string path, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null);
    
    public abstract void ReflectiveWrite(object obj, ProgressTracker progressTracker = null);
    public abstract void ReflectiveWrite(string path, object obj, ProgressTracker progressTracker = null);
    
    public abstract GenericSerialWriter GetWriterAtPath(string relativePath);
    public abstract GenericSerialWriter GetWriterWithCustomSerializers(params IGenericSerializer[] customSerializers);
}
