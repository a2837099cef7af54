/*
 * Converts Point values to and from a binary stream, ObjectBits node data and ObjectText nodes. In
 * binary and ObjectBits form the point is X then Y as two 4-byte integers, and both readers take
 * them back in that order. For ObjectText each coordinate is passed back to the
 * ObjectTextSerializer as an int, so the int handling there decides its text. A point may appear
 * as a group keyed X and Y or as a two-element list.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using Halfling.Utility.Reflection;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Halfling.Serialization.DefaultSerializers
{
	[DefaultSerializer]
	public class PointSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type == typeof(Point);
		}
		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			var point = (Point)obj;
			// X must stay before Y. Swapping the order here without also changing both Read
			// methods would exchange the coordinates on load.
			writer.Write(point.X);
			writer.Write(point.Y);
		}
		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			using (var writer = node.GetDataWriter())
			{
				var point = (Point)obj;
				writer.Write(point.X);
				writer.Write(point.Y);
			}
		}
		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			var point = (Point)obj;

			// An existing list node is filled in place at indices "0" and "1". Any other node is
			// replaced by a group whose keys are X and Y.
			if (node is OTListNode)
			{
				s.Write(node, "0", point.X);
				s.Write(node, "1", point.Y);
			}
			else
			{
				var group = OTGroupNode.Replace(node, new string[] { "X", "Y" }, null);

				s.Write(group, "X", point.X);
				s.Write(group, "Y", point.Y);
			}
		}

		public bool CanRead(Type type)
		{
			return type == typeof(Point);
		}
		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
		{
			// The reads mirror the write order, so the first Int32 is X; 8 bytes are consumed in
			// all.
			int x = reader.ReadInt32();
			int y = reader.ReadInt32();

			return new Point(x, y);
		}
		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
		{
			var reader = node.GetDataReader();
			int x = reader.ReadInt32();
			int y = reader.ReadInt32();

			return new Point(x, y);
		}
		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
		{
			var group = node as OTGroupNode;
			if (group != null)
			{
				// The coordinates are found by key here and by position 0 and 1 in the list case
				// below, so either layout that Write produces loads back.
				return new Point
				{
					X = (int)s.Read(group["X"], typeof(int)),
					Y = (int)s.Read(group["Y"], typeof(int))
				};
			}
			else
			{
				// A node that is neither a group nor a list, such as a plain field, ends in a
				// DeserializeException.
				var list = node as OTListNode;
				if (list != null)
				{
					return new Point
					{
						X = (int)s.Read(list[0], typeof(int)),
						Y = (int)s.Read(list[1], typeof(int))
					};
				}
				else
					throw new DeserializeException(string.Format("Cannot read Point from non-Group/List node at path \"{0}\".", node.PathWithFile));
			}
		}
	}
}
