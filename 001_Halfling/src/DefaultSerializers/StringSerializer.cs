/*
 * Converts strings for the binary and ObjectText formats. The binary path uses BinaryWriter's
 * length-prefixed string encoding, which only BinaryReader.ReadString reads back correctly, so the
 * two must stay paired. The ObjectText path puts the raw text into a Field without any quoting or
 * escaping here.
 */
using System;
using System.IO;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers {
	[DefaultSerializer]
	public class StringSerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer {
		// Binary
		public bool CanWrite(Type type) {
			return type == typeof (string);
		}

		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			// BinaryWriter.Write throws ArgumentNullException for a null string, so a null value
			// cannot go through this binary path.
			writer.Write((string) obj);
		}

		public bool CanRead(Type type) {
			return type == typeof (string);
		}

		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker) {
			return reader.ReadString();
		}

		// ObjectText
		public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker) {
			Field.Replace(node, (string) obj);
		}

		public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker) {
			if (node is Field field) {
				// The Field's value is returned as is, with no parsing or trimming.
				return field.Value;
			} else throw new DeserializeException($"Cannot read string from non-Field node at path \"{node.FullPath}\".");
		}
	}
}
