/*
 * Declares the abstract settings every ship AI kind derives from, plus the default text serializer
 * for a dictionary of them keyed by ID. Reading a group node gives a dictionary where each child's
 * name becomes both the key and the rule's ID. Writing keeps the same node layout in step with the
 * dictionary, so the two directions round-trip.
 */
using System.Collections.Generic;
using Halfling;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Timing;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.AI
{
	[ReflectiveSerializable(Explicit = true)]
	[SerialBaseType(TypeFieldName = "Type", ValueFieldName = "")]
	abstract class ShipAIRules
	{
		/// <summary>
		/// Time since last AI update. If the time evaluates to default, the AI will be updated every tick.
		/// </summary>
		[SerialAttribute]
		public Time UpdateInterval;

		/// <summary>
		/// Not serialized as a field. Read fills it from the node name, and Write uses it as the
		/// child name.
		/// </summary>
		public string ID;

		public abstract ShipAI CreateAI();
	}

	[DefaultSerializer]
	class ShipAIRulesDictionarySerializer : IObjectTextSerializer, IObjectTextDeserializer
	{
		public bool CanWrite(System.Type type)
		{
			return type == typeof(Dictionary<string, ShipAIRules>);
		}

		public void Write(ObjectTextSerializer s, INode node, object obj, System.Type type, ProgressTracker progressTracker)
		{
			var shipAIRules = (Dictionary<string, ShipAIRules>)obj;
			var keys = new string[shipAIRules.Count];
			shipAIRules.Keys.CopyTo(keys, 0);
			// If the target node is not a group, it is swapped for a group before any children are
			// written.
			var group = node as Group ?? Group.Replace(node, keys, new string[0]);

			// Children whose names are not dictionary keys are gathered first and removed
			// afterwards. Removing them inside the loop would change the collection being
			// enumerated.
			var leftover = new List<INode>();
			foreach (var child in group.LocalChildren)
			{
				if (!shipAIRules.ContainsKey(child.Name))
					leftover.Add(child);
			}
			foreach (var l in leftover)
				group.LocalChildren.Remove(l);

			foreach (var aiRule in shipAIRules.Values)
			{
				// Each rule is written under its ID rather than its dictionary key, so the two
				// must match.
				s.Write(group, aiRule.ID, aiRule);
			}
		}

		public bool CanRead(System.Type type)
		{
			return type == typeof(Dictionary<string, ShipAIRules>);
		}

		public object Read(ObjectTextSerializer s, INode node, System.Type type, ProgressTracker progressTracker)
		{
			var group = node as Group;
			if (group == null)
				throw new System.InvalidOperationException("Dictionaries of ShipAIRules can only be deserialized from group nodes.");

			var dictionary = new Dictionary<string, ShipAIRules>();
			foreach (var child in group)
			{
				var shipAIRule = s.Read<ShipAIRules>(child);
				shipAIRule.ID = child.Name;
				// Two children with the same name make Dictionary.Add throw.
				dictionary.Add(shipAIRule.ID, shipAIRule);
			}

			return dictionary;
		}
	}
}
