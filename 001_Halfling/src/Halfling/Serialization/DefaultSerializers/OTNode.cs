/*
 * Passes ObjectText nodes through serialization as text. Writing swaps the target node in its
 * parent for the value's defining text, and reading hands back the node itself with no conversion.
 */
using System;
using Halfling.ObjectText;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class ObjectTextNodeSerializer : IObjectTextSerializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            // Matches IOTNode and every type that implements it, not a single exact type.
            return typeof(IOTNode).IsAssignableFrom(type);
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            node.Parent.LocalChildren.Replace(node, ((IOTNode)obj).GetDefiningText());
        }

        public bool CanRead(Type type)
        {
            return typeof(IOTNode).IsAssignableFrom(type);
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            return node;
        }
    }
}
