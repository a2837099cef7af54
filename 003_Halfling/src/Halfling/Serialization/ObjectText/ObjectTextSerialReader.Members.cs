/*
 * Resolves the reader's current ObjectText node from a root node and a slash-separated path. It
 * passes that node to the serializer for in-place reads.
 */
using System;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.ObjectText
{
	public partial class ObjectTextSerialReader
	{
		/// <summary>The node read from (for tracking objects met more than once).</summary>
		public override object SourceKey => _root.FindAtPath(_path);

		/// <summary>
		/// Finds the node at the reader's own path under _root and fills target from it.
		/// </summary>
		public override void ReadContent(object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			_serializer.ReadContent(_root.FindAtPath(_path), target, type, flags, progressTracker);
		}

		public override void ReadContentFromPath(string path, object target, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			// The relative path is joined onto the reader's path. For example, "Ship" and "Parts"
			// give "Ship/Parts".
			_serializer.ReadContent(_root.FindAtPath(Combine(_path, path)), target, type, flags, progressTracker);
		}

		public override GenericSerialReader GetReaderWithCustomContentDeserializers(params IGenericContentDeserializer[] customContentDeserializers)
		{
			if (customContentDeserializers == null)
				throw new ArgumentNullException(nameof(customContentDeserializers));
			// With nothing to register, the current reader is returned as it is, without building
			// a new serializer.
			if (customContentDeserializers.Length == 0)
				return this;
			// A new serializer is built from the current one, and the registrations go to it
			// rather than to _serializer. The returned reader shares root and path with this one.
			var serializer = new ObjectTextSerializer(_serializer);
			foreach (IGenericContentDeserializer d in customContentDeserializers)
				serializer.RegisterCustomContentDeserializer(d);
			return new ObjectTextSerialReader(_root, _path, serializer);
		}

		/// <summary>Joins two ObjectText paths; an empty one adds nothing.</summary>
		internal static string Combine(string path, string relativePath)
		{
			// For example, ("", "a") gives "a", ("a", null) gives "a" and ("a", "b") gives "a/b".
			if (string.IsNullOrEmpty(path))
				return relativePath;
			if (string.IsNullOrEmpty(relativePath))
				return path;
			return path + "/" + relativePath;
		}
	}
}
