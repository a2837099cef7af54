/*
 * Converts a string-keyed dictionary of PartComponentRules to and from an object-text group node
 * with one child per entry. Writing turns a non-group node into a group, deletes children whose
 * names are not dictionary keys, then writes each value under its ID. Reading needs a group and
 * rebuilds the dictionary, taking each ID from its child node's name.
 */
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;

using System;
using System.Collections.Generic;

namespace ZennoVik.Ships.Parts
{
    [DefaultSerializer]
    class PartComponentRulesDictionarySerializer : IObjectTextSerializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(Dictionary<string, PartComponentRules>);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type,
            ProgressTracker progressTracker)
        {
            var dict = (Dictionary<string, PartComponentRules>)obj;

            // A node that is not a group is replaced by a group whose child names are the
            // dictionary keys.
            if (!(node is Group group))
            {
                var keys = new string[dict.Count];
                dict.Keys.CopyTo(keys, 0);
                group = Group.Replace(node, keys, new string[0]);
            }

            // Unmatched children are gathered first and removed afterwards, so LocalChildren is
            // not changed while it is being enumerated.
            var toRemove = new List<INode>();
            foreach (var childNode in group.LocalChildren)
            {
                if (!dict.ContainsKey(childNode.Name))
                    toRemove.Add(childNode);
            }
            foreach (var nodeToRemove in toRemove)
            {
                ((ChildCollection)group.LocalChildren).Remove(nodeToRemove);
            }

            foreach (var def in dict.Values)
            {
                s.Write(group, def.ID, def);
            }
        }

        public bool CanRead(Type type)
        {
            return type == typeof(Dictionary<string, PartComponentRules>);
        }

        public object Read(ObjectTextSerializer s, INode node, Type type,
            ProgressTracker progressTracker)
        {
            if (!(node is Group group))
                throw new InvalidOperationException("Dictionaries of PartComponentRules can only be deserialized from group nodes.");

            var result = new Dictionary<string, PartComponentRules>();

            foreach (var defNode in group)
            {
                var def = s.Read<PartComponentRules>(defNode);
                // The node name overrides any stored ID, and Add throws if two children share a
                // name.
                def.ID = defNode.Name;
                result.Add(def.ID, def);
            }

            return result;
        }
    }
}
