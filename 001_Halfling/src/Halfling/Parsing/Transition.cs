using System;

namespace Halfling.Parsing
{
	/// <summary>
	/// A move from one <see cref="State"/> to another, taken when the condition holds for the input character.
	/// </summary>
	public class Transition
	{
		public Transition(Func<char, bool> condition, int targetId)
		{
			Condition = condition ?? throw new ArgumentNullException(nameof(condition));
			TargetId = targetId;
		}

		public Func<char, bool> Condition { get; }

		/// <summary>The state to move to; -1 ends the token, -2 is an error.</summary>
		public int TargetId { get; }
	}
}
