/*
 * Writes an object into the ObjectText node it was built with, using its serializer, optionally
 * reformats that node, and then saves the node's whole original root. A single Save call therefore
 * persists the full document, not just this node.
 */
using System;
using Halfling.ObjectText;

namespace Halfling.Serialization.ObjectText
{
    public class ObjectTextObjectSaver : IObjectSaver
    {
        private readonly INode _node;
        private readonly ObjectTextSerializer _serializer;

        public ObjectTextObjectSaver(INode node, ObjectTextSerializer serializer)
        {
            _node = node;
            _serializer = serializer;
        }

        public void Save(object obj, Type type, IFormatter formatter = null)
        {
            _serializer.Write(_node, obj, type, WriteFlags.None, null);

            if (formatter != null)
            {
                _node.Format(formatter);
            }

            _node.OriginalRoot.SaveAll();
        }
    }
}
