using System;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.ObjectText
{
	public class ObjectTextSerialWriter : GenericSerialWriter
	{
		private readonly INode _root;
		private readonly string _path;
		private readonly ObjectTextSerializer _serializer;

		public ObjectTextSerialWriter(INode root, string path, ObjectTextSerializer serializer)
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

		public override void Write(object obj, Type type, bool skipCustomSerializer = false, bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
		{
			_serializer.Write(_root.MakeAtPath(_path), obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public override void Write(string path, object obj, Type type, bool skipCustomSerializer = false, bool skipSelfSerializer = false, ProgressTracker progressTracker = null)
		{
			_serializer.Write(_root.MakeAtPath(_path), path, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		public override void ReflectiveWrite(object obj, ProgressTracker progressTracker = null)
		{
			_serializer.ReflectiveWrite(_root.MakeAtPath(_path), obj, progressTracker);
		}

		public override void ReflectiveWrite(string path, object obj, ProgressTracker progressTracker = null)
		{
			_serializer.ReflectiveWrite(_root.MakeAtPath(_path), path, obj, progressTracker);
		}

		public override GenericSerialWriter GetWriterAtPath(string relativePath)
		{
			return new ObjectTextSerialWriter(_root, _path + "/" + relativePath, _serializer);
		}

		public override GenericSerialWriter GetWriterWithCustomSerializers(params IGenericSerializer[] customSerializers)
		{
			if(customSerializers == null)
			{
				throw new ArgumentNullException("customSerializers");
			}
			if(customSerializers.Length == 0)
			{
				return this;
			}
			ObjectTextSerializer serializer = _serializer.GetSerializerWithCustomSerializers(customSerializers);
			return new ObjectTextSerialWriter(_root, _path, serializer);
		}
	}
}
