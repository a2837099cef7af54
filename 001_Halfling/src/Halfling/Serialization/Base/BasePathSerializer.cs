/*
 * Adds reading and writing at a path below a node to the base serializer. Each public entry point
 * checks its arguments and resolves the path to a sub-node through SourceHasPath, GetSourceAtPath,
 * GetSourceAtPaths or MakeDestAtPath. It then hands that node to the base Read, ReadContent,
 * Write, ReflectiveRead or ReflectiveWrite as if it were the whole tree. The generic overloads and
 * the Read/Write aliases only cast and forward to the typed methods, so most argument checks sit
 * in those. Two factory methods build a new serializer from this one with CreateNewSerializer and
 * register extra generic serializers or deserializers on it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Halfling.Serialization.Base
{
	/// <summary>
	/// A serializer whose sources and destinations are trees with paths (ObjectText nodes, ObjectBits nodes): adds
	/// reading from and writing to a path below a node.
	/// </summary>
	public abstract class BasePathSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute>
		: BaseSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute>
		where TSerializer : BasePathSerializer<TSerializer, TSource, TDest, TDestSymlink, TIBaseSerializable, TIBaseSerializer, TIBaseDeserializer, TIBaseContentDeserializable, TIBaseContentDeserializer, TConstructorAttribute>
		where TIBaseSerializable : class, IBaseSerializable<TSerializer, TDest>
		where TIBaseSerializer : class, IBaseSerializer<TSerializer, TDest>
		where TIBaseDeserializer : class, IBaseDeserializer<TSerializer, TSource>
		where TIBaseContentDeserializable : class, IBaseContentDeserializable<TSerializer, TSource>
		where TIBaseContentDeserializer : class, IBaseContentDeserializer<TSerializer, TSource>
		where TConstructorAttribute : BaseConstructorAttribute
	{
		/// <summary>
		/// Both constructors forward straight to the base, which handles registerDefaults and
		/// baseSerializer.
		/// </summary>
		protected BasePathSerializer(bool registerDefaults)
			: base(registerDefaults)
		{ }

		protected BasePathSerializer(TSerializer baseSerializer)
			: base(baseSerializer)
		{ }

		#region Custom serializers

		/// <summary>Makes a serializer that inherits this one's and adds the given generic deserializers.</summary>
		public TSerializer GetSerializerWithCustomDeserializers(params Generic.IGenericDeserializer[] customDeserializers)
		{
			// The cast only succeeds when the concrete class names itself as TSerializer;
			// otherwise it throws InvalidCastException. The new serializer is built with this one
			// as its base, and the deserializers are registered on it in array order.
			TSerializer serializer = CreateNewSerializer((TSerializer)this);
			foreach (Generic.IGenericDeserializer d in customDeserializers)
				serializer.RegisterCustomDeserializer(d);
			return serializer;
		}

		/// <summary>Makes a serializer that inherits this one's and adds the given generic serializers.</summary>
		public TSerializer GetSerializerWithCustomSerializers(params Generic.IGenericSerializer[] customSerializers)
		{
			TSerializer serializer = CreateNewSerializer((TSerializer)this);
			foreach (Generic.IGenericSerializer s in customSerializers)
				serializer.RegisterCustomSerializer(s);
			return serializer;
		}

		#endregion

		#region Reading

		/// <summary>True if the source has a node at the path.</summary>
		public bool HasPath(TSource source, string path)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			// Only asks SourceHasPath; no node is read and no progress is reported.
			return SourceHasPath(source, path);
		}

		public object ReadFromPath(TSource source, string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			// The path is resolved to a sub-source first, then read as a whole source with the
			// same flags and tracker.
			return Read(GetSourceAtPath(source, path), type, flags, progressTracker);
		}

		public T ReadFromPath<T>(TSource source, string path, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			// If the object read is not a T, the cast throws InvalidCastException; a null result
			// with a value-type T throws NullReferenceException.
			return (T)ReadFromPath(source, path, typeof(T), flags, progressTracker);
		}

		/// <summary>Reads from the first of the paths that exists.</summary>
		public T ReadFromPaths<T>(TSource source, List<string> paths, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			// GetSourceAtPaths decides which of the paths is used; paths itself is not checked
			// here.
			return (T)Read(GetSourceAtPaths(source, paths), typeof(T), flags, progressTracker);
		}

		/// <summary>Reads from the path, or gives the default value when the path does not exist.</summary>
		public object ReadOptionalFromPath(TSource source, string path, Type type, object defaultValue, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (!SourceHasPath(source, path))
			{
				// A missing path still advances the tracker once, as a real read would, so
				// progress totals stay the same either way.
				progressTracker?.IncreaseProgress();
				// The default is returned as given, with no conversion to type.
				return defaultValue;
			}
			return ReadFromPath(source, path, type, flags, progressTracker);
		}

		public T ReadOptionalFromPath<T>(TSource source, string path, T defaultValue, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			// The boxed default comes back through ReadOptionalFromPath and is cast back to T
			// unchanged.
			return (T)ReadOptionalFromPath(source, path, typeof(T), defaultValue, flags, progressTracker);
		}

		/// <summary>Reads the content at the path into an existing object.</summary>
		public void ReadContentFromPath(TSource source, string path, object target, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			// Fills the existing target in place instead of creating an object.
			ReadContent(GetSourceAtPath(source, path), target, flags, progressTracker);
		}

		/// <summary>Same as <see cref="ReadFromPath(TSource, string, Type, ReadFlags, ProgressTracker)"/>.</summary>
		public object Read(TSource source, string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			return ReadFromPath(source, path, type, flags, progressTracker);
		}

		/// <summary>Same as <see cref="ReadFromPath{T}(TSource, string, ReadFlags, ProgressTracker)"/>.</summary>
		public T Read<T>(TSource source, string path, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			return ReadFromPath<T>(source, path, flags, progressTracker);
		}

		/// <summary>
		/// Makes an object of the type (by its default constructor, or uninitialized) and reads its members reflectively.
		/// </summary>
		public T ReflectiveRead<T>(TSource source, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			Type type = typeof(T);
			// Looks for a parameterless instance constructor, including non-public ones.
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			// Without such a constructor, a value type gets its zeroed default and a reference
			// type gets an object on which no constructor ran. Field initializers are then
			// skipped, so members the read does not set stay zero or null.
			object target = constructor != null
				? constructor.Invoke(new object[0])
				: type.IsValueType ? Activator.CreateInstance(type) : FormatterServices.GetSafeUninitializedObject(type);
			// The members read are those of typeof(T), not of the runtime type.
			ReflectiveRead(source, target, type, forceNoOption, progressTracker);
			return (T)target;
		}

		public void ReflectiveReadFromPath(TSource source, string path, object target, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			// Same as ReadContentFromPath, but the existing target is filled through the
			// reflective read.
			ReflectiveRead(GetSourceAtPath(source, path), target, forceNoOption, progressTracker);
		}

		#endregion

		#region Writing

		public void WriteToPath(TDest dest, string path, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
		{
			if (dest == null)
				throw new ArgumentNullException(nameof(dest));
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			// MakeDestAtPath may replace dest through ref, but that is only this method's copy of
			// the parameter; only pathDest is written to.
			TDest pathDest = MakeDestAtPath(ref dest, path);
			Write(pathDest, obj, type, flags, progressTracker);
		}

		public void WriteToPath(TDest dest, string path, object obj, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
		{
			if (obj == null)
			{
				// With no object there is no type to write by, so the node is still created at the
				// path and marked null. The result of TryPutNullToDest is not checked, and no
				// progress is reported.
				TDest pathDest = MakeDestAtPath(ref dest, path);
				TryPutNullToDest(ref pathDest);
				return;
			}
			// A non-null object is written with its runtime type, so a derived object is written
			// as the derived type.
			WriteToPath(dest, path, obj, obj.GetType(), flags, progressTracker);
		}

		/// <summary>Same as <see cref="WriteToPath(TDest, string, object, Type, WriteFlags, ProgressTracker)"/>.</summary>
		public void Write(TDest dest, string path, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
		{
			WriteToPath(dest, path, obj, type, flags, progressTracker);
		}

		/// <summary>Same as <see cref="WriteToPath(TDest, string, object, WriteFlags, ProgressTracker)"/>.</summary>
		public void Write(TDest dest, string path, object obj, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
		{
			WriteToPath(dest, path, obj, flags, progressTracker);
		}

		public void ReflectiveWriteToPath(TDest dest, string path, object obj, ProgressTracker progressTracker = null)
		{
			if (dest == null)
				throw new ArgumentNullException(nameof(dest));
			TDest pathDest = MakeDestAtPath(ref dest, path);
			// Writes obj's members reflectively at the new node, with no flags.
			ReflectiveWrite(pathDest, obj, progressTracker);
		}

		#endregion
	}
}
