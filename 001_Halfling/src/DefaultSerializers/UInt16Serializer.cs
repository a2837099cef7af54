/*
 * Converts ushort values for the binary and ObjectText formats. The binary path writes two bytes
 * through BinaryWriter, which always uses little-endian order, and reads them back with
 * ReadUInt16. The ObjectText path keeps the value as decimal text in a Field.
 */
using System;
using System.Globalization;
using System.IO;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers {
	[DefaultSerializer]
	public class UInt16Serializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer {
		// Binary
		public bool CanWrite(Type type) {
			return type == typeof (ushort);
		}

		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			writer.Write((ushort) obj);
		}

		public bool CanRead(Type type) {
			return type == typeof (ushort);
		}

		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker) {
			return reader.ReadUInt16();
		}

		// ObjectText
		public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker) {
			Field.Replace(node, ((ushort) obj).ToString(CultureInfo.CurrentCulture));
		}

		public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker) {
			if (node is Field field) {
				// Text is parsed with the invariant culture's number format. Negative numbers or
				// values above 65535 make ushort.Parse throw OverflowException, and a non-Field
				// node throws DeserializeException with the node's path.
				return ushort.Parse(field.Value, CultureInfo.InvariantCulture.NumberFormat);
			} else throw new DeserializeException($"Cannot read ushort from non-Field node at path \"{node.FullPath}\".");
		}
	}
}
