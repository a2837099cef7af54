/*
 * Declares the path-based writing operations a concrete writer must supply, and adds one overload
 * that takes the type from the object itself.
 */
using System;

namespace Halfling.Serialization.Generic
{
	public abstract partial class GenericSerialWriter
	{
		/// <summary>A key that identifies the destination (for tracking objects met more than once).</summary>
		public abstract object DestKey { get; }

		public abstract void WriteToPath(string path, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null);

		public abstract void ReflectiveWrite(object obj, Type type, ProgressTracker progressTracker = null);

		public abstract void ReflectiveWriteToPath(string path, object obj, Type type, ProgressTracker progressTracker = null);

		public void WriteToPath(string path, object obj, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
		{
			// A null object has no runtime type to take, so it is refused with
			// ArgumentNullException before GetType is reached.
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
			WriteToPath(path, obj, obj.GetType(), flags, progressTracker);
		}
	}
}
