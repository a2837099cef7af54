/*
 * Converts System.Drawing.Point values for the generic and ObjectText formats, mirroring the
 * PointF converter but with int coordinates. The shared CanWrite and CanRead match only the exact
 * Point type. The generic path uses the keys X and Y in both directions. ObjectText output is
 * either a two-element list or an X/Y group, depending on the node it is given.
 */
using System;
using System.Drawing;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers {
	[DefaultSerializer]
	public class PointSerializer : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer {
		// Generic
		public bool CanWrite(Type type) {
			return type == typeof (Point);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			Point point = (Point) obj;
			writer.Write("X", point.X);
			writer.Write("Y", point.Y);
		}

		public bool CanRead(Type type) {
			return type == typeof (Point);
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			return new Point {
				X = reader.Read<int>("X"),
				Y = reader.Read<int>("Y")
			};
		}

		// ObjectText
		public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker) {
			Point point = (Point) obj;
			// If the node is already a List, its slots "0" and "1" are used, so Point(3, 4) is
			// written as [3, 4]. Otherwise the node is swapped for a Group with X and Y children.
			if (node is List) {
				s.Write(node, "0", point.X);
				s.Write(node, "1", point.Y);
			} else {
				Group n = Group.Replace(node, new[] { "X", "Y" });
				s.Write(n, "X", point.X);
				s.Write(n, "Y", point.Y);
			}
		}

		public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker) {
			if (node is Group group) {
				return new Point {
					X = (int) s.Read(group["X"], typeof (int)),
					Y = (int) s.Read(group["Y"], typeof (int))
				};
			}
			// The Group branch above returns, so this separate check acts as an else-if. Index 0
			// is X and index 1 is Y, matching Write.
			if (node is List list) {
				return new Point {
					X = (int) s.Read(list[0], typeof (int)),
					Y = (int) s.Read(list[1], typeof (int))
				};
			} else throw new DeserializeException($"Cannot read Point from non-Group/List node at path \"{node.FullPath}\".");
		}
	}
}
