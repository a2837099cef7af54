/*
 * Output counterpart of the reader: it pairs an IOTNode root with a base path and forwards each
 * write to an ObjectTextSerializer, passing the node returned by MakeAtPath. Paths are joined with
 * ObjectTextSerialReader.Combine, so a reader and a writer built over the same root and path
 * strings address the same locations. Child writers and writers with custom serializers are new
 * instances that share the root.
 */
using System;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.ObjectText
{
	public partial class ObjectTextSerialWriter : GenericSerialWriter
	{
		private readonly IOTNode _root;
		private readonly string _path;
		private readonly ObjectTextSerializer _serializer;

		public ObjectTextSerialWriter(IOTNode root, string path, ObjectTextSerializer serializer)
		{
			if(root == null)
			{
				throw new ArgumentNullException("root");
			}
			if(path == null)
			{
				throw new ArgumentNullException("path");
			}
			if(serializer == null)
			{
				throw new ArgumentNullException("serializer");
			}
			_root = root;
			_path = path;
			_serializer = serializer;
		}

		/// <summary>
		/// Resolves its node through MakeAtPath, where the matching reader method uses FindAtPath.
		/// </summary>
		public override void Write(object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
		{
			_serializer.Write(_root.MakeAtPath(_path), obj, type, flags, progressTracker);
		}

		/// <summary>
		/// As in the reader, only the base node is resolved, and the relative path is handed on to
		/// WriteToPath.
		/// </summary>
		public override void WriteToPath(string path, object obj, Type type, WriteFlags flags = WriteFlags.None, ProgressTracker progressTracker = null)
		{
			_serializer.WriteToPath(_root.MakeAtPath(_path), path, obj, type, flags, progressTracker);
		}

		public override void ReflectiveWrite(object obj, Type type, ProgressTracker progressTracker = null)
		{
			_serializer.ReflectiveWrite(_root.MakeAtPath(_path), obj, type, progressTracker);
		}

		/// <summary>
		/// Joins the paths before resolving the node, then writes reflectively into that node.
		/// </summary>
		public override void ReflectiveWriteToPath(string path, object obj, Type type, ProgressTracker progressTracker = null)
		{
			_serializer.ReflectiveWrite(_root.MakeAtPath(ObjectTextSerialReader.Combine(_path, path)), obj, type, progressTracker);
		}

		public override GenericSerialWriter GetWriterAtPath(string relativePath)
		{
			// Builds a new writer at the joined path and leaves this writer's path unchanged.
			return new ObjectTextSerialWriter(_root, ObjectTextSerialReader.Combine(_path, relativePath), _serializer);
		}

		public override GenericSerialWriter GetWriterWithCustomSerializers(params IGenericSerializer[] customSerializers)
		{
			if(customSerializers == null)
			{
				throw new ArgumentNullException("customSerializers");
			}
			// An empty list returns this same instance.
			if(customSerializers.Length == 0)
			{
				return this;
			}
			// Only the new writer gets the extended serializer.
			ObjectTextSerializer serializer = _serializer.GetSerializerWithCustomSerializers(customSerializers);
			return new ObjectTextSerialWriter(_root, _path, serializer);
		}
	}
}
