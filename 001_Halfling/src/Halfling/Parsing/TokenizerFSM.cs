using System;

namespace Halfling.Parsing
{
	/// <summary>
	/// The finite state machine that drives a <see cref="Tokenizer"/>. State 0 is the start state of every token.
	/// </summary>
	public class TokenizerFSM
	{
		public TokenizerFSM(State[] states)
		{
			if (states == null || states.Length == 0)
				throw new ArgumentException("A tokenizer needs at least one state.", nameof(states));
			States = states;
		}

		public State[] States { get; }
	}
}
