/*
 * Declares the path-based and content-reading operations a concrete reader must supply, and builds
 * typed, optional and type-inferring overloads on top of them. Each non-abstract overload ends in
 * one of the abstract methods, taking the type from typeof(T) or from the target's runtime type.
 */
using System;

namespace Halfling.Serialization.Generic
{
	public abstract partial class GenericSerialReader
	{
		/// <summary>A key that identifies the source (for tracking objects met more than once).</summary>
		public abstract object SourceKey { get; }

		public abstract object ReadFromPath(string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null);

		public abstract void ReadContent(object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null);

		public abstract void ReadContentFromPath(string path, object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null);

		public abstract void ReflectiveRead(object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null);

		public abstract void ReflectiveReadFromPath(string path, object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null);

		public abstract GenericSerialReader GetReaderWithCustomContentDeserializers(params IGenericContentDeserializer[] customContentDeserializers);

		/// <summary>
		/// The untyped result is cast to T, so a result of another type throws InvalidCastException
		/// here.
		/// </summary>
		public T ReadFromPath<T>(string path, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			return (T)ReadFromPath(path, typeof(T), flags, progressTracker);
		}

		/// <summary>
		/// HasValueAt is checked first, so when it is false defaultValue comes back as given and
		/// ReadFromPath is never called, which leaves flags and progressTracker unused.
		/// </summary>
		public object ReadOptionalFromPath(string path, Type type, object defaultValue, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			return HasValueAt(path) ? ReadFromPath(path, type, flags, progressTracker) : defaultValue;
		}

		public T ReadOptionalFromPath<T>(string path, T defaultValue, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			return HasValueAt(path) ? ReadFromPath<T>(path, flags, progressTracker) : defaultValue;
		}

		/// <summary>
		/// Takes the target's runtime type, so an instance of a subclass is read as that subclass;
		/// a null target throws NullReferenceException at GetType.
		/// </summary>
		public void ReadContent(object target, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			ReadContent(target, target.GetType(), flags, progressTracker);
		}

		public void ReadContentFromPath(string path, object target, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			ReadContentFromPath(path, target, target.GetType(), flags, progressTracker);
		}
	}
}
