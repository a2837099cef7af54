/*
 * Passes object-text nodes through as themselves for any type assignable to IOTNode. Writing swaps
 * the destination node in its parent for the defining text of the given node, and reading hands
 * back the source node unparsed.
 */
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

using System;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class ObjectTextNodeSerializer : IOTNodeSerializer, IOTNodeDeserializer
    {
        public bool CanWrite(Type type) => typeof(IOTNode).IsAssignableFrom(type);
        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            node.Parent.LocalChildren.Replace(node, ((IOTNode) obj).GetDefiningText());
        }

        public bool CanRead(Type type) => typeof(IOTNode).IsAssignableFrom(type);

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            return node;
        }
    }
}
