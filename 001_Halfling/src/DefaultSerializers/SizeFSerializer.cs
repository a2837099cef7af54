/*
 * Converts System.Drawing.SizeF values for the generic and ObjectText formats. The shared CanWrite
 * and CanRead accept only the exact SizeF type. In the generic format, Width and Height are stored
 * as named floats and read back by those names, so renaming a key breaks older data. The
 * ObjectText path delegates each float to the serializer s.
 */
using System;
using System.Drawing;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers {
	[DefaultSerializer]
	public class SizeFSerializer : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer {
		// Generic
		public bool CanWrite(Type type) {
			return type == typeof (SizeF);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			SizeF sizeF = (SizeF) obj;
			writer.Write("Width", sizeF.Width);
			writer.Write("Height", sizeF.Height);
		}

		public bool CanRead(Type type) {
			return type == typeof (SizeF);
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			return new SizeF {
				Width = reader.Read<float>("Width"),
				Height = reader.Read<float>("Height")
			};
		}
		// ObjectText
		public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker) {
			SizeF sizeF = (SizeF) obj;
			// The target node's kind picks the layout. A List receives Width at "0" and Height at
			// "1", so SizeF(2.5, 4) becomes [2.5, 4]. Anything else is replaced by a Group with
			// Width and Height slots.
			if (node is List) {
				s.Write(node, "0", sizeF.Width);
				s.Write(node, "1", sizeF.Height);
			} else {
				Group n = Group.Replace(node, new[] { "Width", "Height" });
				s.Write(n, "Width", sizeF.Width);
				s.Write(n, "Height", sizeF.Height);
			}
		}

		public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker) {
			// Reading accepts either layout. A Group is read by the Width and Height names, and a
			// List by position.
			if (node is Group group) {
				return new SizeF {
					Width = (float) s.Read(group["Width"], typeof (float)),
					Height = (float) s.Read(group["Height"], typeof (float))
				};
			} else if (node is List list) {
				// Position 0 is Width and position 1 is Height, the same order List output uses.
				return new SizeF {
					Width = (float) s.Read(list[0], typeof (float)),
					Height = (float) s.Read(list[1], typeof (float))
				};
			} else throw new DeserializeException($"Cannot deserialize SizeF from non-Group/List node at path \"{node.FullPath}\".");
		}
	}
}
