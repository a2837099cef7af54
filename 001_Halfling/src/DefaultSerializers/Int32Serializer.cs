/*
 * Converts int values to and from raw binary, an object-bits node's data stream and an object-text
 * field node, with one Write and a matching Read for each format. Text uses the invariant culture,
 * so -5 is written as "-5" whatever the current culture's sign is.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using Halfling.Utility.Reflection;
using System;
using System.IO;
using System.Linq;
using System.Globalization;

namespace Halfling.Serialization.DefaultSerializers
{
	[DefaultSerializer]
	public class Int32Serializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type == typeof(int);
		}
		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			// BinaryWriter writes the int as 4 little-endian bytes, matching ReadInt32.
			writer.Write((int)obj);
		}
		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			using (var stream = node.GetDataWriter())
				stream.Write((int)obj);
		}
		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			OTFieldNode.Replace(node, ((int)obj).ToString(CultureInfo.InvariantCulture));
		}

		public bool CanRead(Type type)
		{
			return type == typeof(int);
		}
		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
		{
			return reader.ReadInt32();
		}
		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
		{
			return node.GetDataReader().ReadInt32();
		}
		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
		{
			var val = node as OTFieldNode;
			if (val != null)
			{
				// int.Parse throws on text that is not a whole number or lies outside the int
				// range, for example "3000000000".
				return int.Parse(val.Value, CultureInfo.InvariantCulture);
			}
			else
			{
				// Only a field node holds a single value here; any other node fails, and the
				// message includes the node's path.
				throw new DeserializeException(string.Format("Cannot read int from non-Field node at path \"{0}\".", node.PathWithFile));
			}
		}
	}
}
