/*
 * Implements IObjectSaver by writing an object into a node held from construction with the given
 * serializer, then saving everything from that node's original root.
 */
using Halfling.ObjectText;
using System;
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

        public void Save(object obj, Type type)
        {
            _serializer.Write(_node, obj, type, false, false, null);

            // Runs after the write so the saved output includes the object just written.
            _node.OriginalRoot.SaveAll();
        }
    }
}
