/*
 * Converts uint values for the binary and ObjectText formats. The binary path writes four
 * little-endian bytes through BinaryWriter and reads them back with ReadUInt32. The ObjectText
 * path stores the decimal text in a Field node.
 */
using System;
using System.Globalization;
using System.IO;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers {
	[DefaultSerializer]
	public class UInt32Serializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer {
		// Binary
		public bool CanWrite(Type type) {
			return type == typeof (uint);
		}

		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			writer.Write((uint) obj);
		}

		public bool CanRead(Type type) {
			return type == typeof (uint);
		}

		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker) {
			return reader.ReadUInt32();
		}

		// ObjectText
		public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker) {
			Field.Replace(node, ((uint) obj).ToString(CultureInfo.CurrentCulture));
		}

		public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker) {
			if (node is Field field) {
				// Parsing uses the invariant number format. Text outside 0..4294967295, such as
				// "-1", makes uint.Parse throw OverflowException, and a non-Field node throws
				// DeserializeException naming its path.
				return uint.Parse(field.Value, CultureInfo.InvariantCulture.NumberFormat);
			} else throw new DeserializeException($"Cannot read uint from non-Field node at path \"{node.FullPath}\".");
		}
	}
}
