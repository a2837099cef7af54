/*
 * Adapts an ObjectTextSerializer to the GenericSerialReader API by pairing a shared IOTNode root
 * with a base path string. Each read finds the node at the base path, or at the base path joined
 * to a relative one through Combine, and hands that node to the serializer. Several readers at
 * different paths can therefore share one tree. Child readers and readers with extra deserializers
 * are new instances over the same root, and a reader's fields never change after construction.
 */
using System;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.ObjectText
{
	public partial class ObjectTextSerialReader : GenericSerialReader
	{
		/// <summary>
		/// Shared tree root, passed unchanged to every child reader, so all of them address the
		/// same nodes.
		/// </summary>
		private readonly IOTNode _root;
		private readonly string _path;
		private readonly ObjectTextSerializer _serializer;

		/// <summary>
		/// All three arguments are required, but an empty path is accepted and handed to FindAtPath
		/// as it is.
		/// </summary>
		public ObjectTextSerialReader(IOTNode root, string path, ObjectTextSerializer serializer)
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
		/// Checks the joined path, so a reader at "a" asked about "b" tests the node at
		/// Combine("a", "b").
		/// </summary>
		public override bool HasValueAt(string path)
		{
			return _root.ExistsAtPath(Combine(_path, path));
		}

		public override object Read(Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			return _serializer.Read(_root.FindAtPath(_path), type, flags, progressTracker);
		}

		/// <summary>
		/// Only the base node is looked up here, and the relative path goes to the serializer's
		/// ReadFromPath. ReflectiveReadFromPath instead joins the two paths itself.
		/// </summary>
		public override object ReadFromPath(string path, Type type, ReadFlags flags = ReadFlags.None, ProgressTracker progressTracker = null)
		{
			return _serializer.ReadFromPath(_root.FindAtPath(_path), path, type, flags, progressTracker);
		}

		public override void ReflectiveRead(object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			_serializer.ReflectiveRead(_root.FindAtPath(_path), target, type, forceNoOption, progressTracker);
		}

		public override void ReflectiveReadFromPath(string path, object target, Type type, bool forceNoOption = false, ProgressTracker progressTracker = null)
		{
			_serializer.ReflectiveRead(_root.FindAtPath(Combine(_path, path)), target, type, forceNoOption, progressTracker);
		}

		/// <summary>
		/// Builds a new reader at the joined path and leaves this reader unchanged.
		/// </summary>
		public override GenericSerialReader GetReaderAtPath(string relativePath)
		{
			return new ObjectTextSerialReader(_root, Combine(_path, relativePath), _serializer);
		}

		public override GenericSerialReader GetReaderWithCustomDeserializers(params IGenericDeserializer[] customDeserializers)
		{
			if(customDeserializers == null)
			{
				throw new ArgumentNullException("customDeserializers");
			}
			// An empty list returns this same instance rather than a copy.
			if(customDeserializers.Length == 0)
			{
				return this;
			}
			// The derived serializer goes only to the new reader, and this reader keeps its own.
			ObjectTextSerializer serializer = _serializer.GetSerializerWithCustomDeserializers(customDeserializers);
			return new ObjectTextSerialReader(_root, _path, serializer);
		}
	}
}
