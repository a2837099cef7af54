/*
 * Lets ObjectText nodes pass through serialization as themselves. Writing splices the source
 * node's defining text into the tree in place of the target node, and reading returns the node it
 * was given, unchanged.
 */
using System;
using Halfling.ObjectText;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers {
	[DefaultSerializer]
	public class ObjectTextNodeSerializer : IObjectTextSerializer, IObjectTextDeserializer {
		public bool CanWrite(Type type) {
			return typeof (INode).IsAssignableFrom(type);
		}

		public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker) {
			INode underEdit = (INode) obj;
			// The target node must have a parent, because the swap happens in that parent's child
			// list; the replacement text comes from the object being written.
			node.Parent.LocalChildren.Replace(node, underEdit.GetDefiningText());
		}

		public bool CanRead(Type type) {
			return typeof (INode).IsAssignableFrom(type);
		}

		public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker) {
			return node;
		}
	}
}
