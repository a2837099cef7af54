/*
 * Converts System.Drawing.PointF values for both the generic and ObjectText formats. A single
 * public CanWrite and a single CanRead implement the matching members of every interface listed,
 * and each accepts only the exact PointF type. The generic path stores two named floats, X and Y,
 * and reads them back by the same keys. The ObjectText path hands each float to the serializer s,
 * so float formatting is decided there.
 */
using System;
using System.Drawing;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers {
	[DefaultSerializer]
	public class PointFSerializer : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer {
		// Generic
		public bool CanWrite(Type type) {
			return type == typeof (PointF);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			PointF pointF = (PointF) obj;
			writer.Write("X", pointF.X);
			writer.Write("Y", pointF.Y);
		}

		public bool CanRead(Type type) {
			return type == typeof (PointF);
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			return new PointF {
				X = reader.Read<float>("X"),
				Y = reader.Read<float>("Y")
			};
		}

		// ObjectText
		public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker) {
			PointF pointF = (PointF) obj;
			// A List target gets X at index "0" and Y at "1", so PointF(1.5, -2) becomes the list
			// [1.5, -2]. Any other node is replaced by a Group with X and Y slots, which the two
			// writes then fill.
			if (node is List) {
				s.Write(node, "0", pointF.X);
				s.Write(node, "1", pointF.Y);
			} else {
				Group n = Group.Replace(node, new[] { "X", "Y" });
				s.Write(n, "X", pointF.X);
				s.Write(n, "Y", pointF.Y);
			}
		}

		public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker) {
			// Accepts both layouts that Write produces. A Field or any other node type throws
			// DeserializeException with the node's full path.
			if (node is Group group) {
				return new PointF {
					X = (float) s.Read(group["X"], typeof (float)),
					Y = (float) s.Read(group["Y"], typeof (float))
				};
			} else if (node is List list) {
				return new PointF {
					X = (float) s.Read(list[0], typeof (float)),
					Y = (float) s.Read(list[1], typeof (float))
				};
			} else throw new DeserializeException($"Cannot read PointF from non-Group/List node at path \"{node.FullPath}\".");
		}
	}
}
