/*
 * Node contract adding a Group parent, a settable name with a change event, and a hash-tag flag.
 */
using System;

namespace Halfling.ObjectText
{
	public interface IGroupedNode : INode
	{
		event EventHandler<EventArgs> NameChanged;

		Group Parent { get; }

		string Name { get; set; }

		bool HasHashTag { get; set; }
	}
}
