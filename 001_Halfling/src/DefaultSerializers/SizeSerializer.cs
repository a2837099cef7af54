/*
 * Converts System.Drawing.Size values for the generic and ObjectText formats, using int Width and
 * Height. The shared CanWrite and CanRead match only the exact Size type. The generic format keys
 * the two ints by name. In ObjectText, the node handed to Write chooses between a positional list
 * and a named group, and Read understands both.
 */
using System;
using System.Drawing;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers {
	[DefaultSerializer]
	public class SizeSerializer : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer {
		// Generic
		public bool CanWrite(Type type) {
			return type == typeof (Size);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			Size size = (Size) obj;
			writer.Write("Width", size.Width);
			writer.Write("Height", size.Height);
		}

		public bool CanRead(Type type) {
			return type == typeof (Size);
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			return new Size {
				Width = reader.Read<int>("Width"),
				Height = reader.Read<int>("Height")
			};
		}

		// ObjectText
		public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker) {
			Size size = (Size) obj;
			// For a List node, Size(640, 480) is written as [640, 480], with Width first. Any
			// other node is replaced by a Group holding Width and Height.
			if (node is List) {
				s.Write(node, "0", size.Width);
				s.Write(node, "1", size.Height);
			} else {
				Group n = Group.Replace(node, new[] { "Width", "Height" });
				s.Write(n, "Width", size.Width);
				s.Write(n, "Height", size.Height);
			}
		}

		public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker) {
			// Group children are looked up by name. A List is read by position in the next branch,
			// and every other node kind throws DeserializeException.
			if (node is Group group) {
				return new Size {
					Width = (int)s.Read(group["Width"], typeof(int)),
					Height = (int)s.Read(group["Height"], typeof(int))
				};
			} else if (node is List list) {
				return new Size {
					Width = (int) s.Read(list[0], typeof (int)),
					Height = (int) s.Read(list[1], typeof (int))
				};
			} else throw new DeserializeException($"Cannot deserialize Size from non-Group/List at path \"{node.FullPath}\".");
		}
	}
}
