using System;

namespace Halfling.Parsing
{
	/// <summary>
	/// A state of a <see cref="TokenizerFSM"/>.
	/// </summary>
	public class State
	{
		/// <param name="accepted">What happens to the character that moves the tokenizer into this state.</param>
		/// <param name="acceptId">The state to move to when no transition matches the input (-1 ends the token, -2 is an error).</param>
		/// <param name="fallbackId">The state to move to at the end of the input (-1 ends the token, -2 is an error).</param>
		/// <param name="transitions">The transitions, tried in order.</param>
		public State(StateAction accepted, int acceptId, int fallbackId, Transition[] transitions = null)
		{
			Accepted = accepted;
			AcceptId = acceptId;
			FallbackId = fallbackId;
			Transitions = transitions ?? new Transition[0];
		}

		public StateAction Accepted { get; }
		public int AcceptId { get; }
		public int FallbackId { get; }
		public Transition[] Transitions { get; }

		/// <summary>
		/// Gets the id of the state that the input character leads to.
		/// </summary>
		public int GetNext(char input)
		{
			foreach (Transition t in Transitions)
			{
				if (t.Condition(input))
					return t.TargetId;
			}
			return AcceptId;
		}
	}
}
