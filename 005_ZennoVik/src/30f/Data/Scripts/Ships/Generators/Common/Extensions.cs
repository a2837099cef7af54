/*
 * Adds helpers for generator stages: one wraps a sequence of commands into a single Multiple
 * command, and one draws a random integer that tolerates an empty range.
 */
using System.Collections.Generic;
using Halfling.Random;
using ZennoVik.Ships.Generators.Stages;

namespace ZennoVik.Ships.Generators
{
	internal static class Extensions
	{
		public static GeneratorCommand.Multiple ToMultiple<T>(this IEnumerable<T> commands, bool executeAsOne = false)
			where T : GeneratorCommand
		{
			return new GeneratorCommand.Multiple(commands, executeAsOne);
		}

		/// <summary>
		/// Returns max without drawing when max &lt;= min, so SafeRange(4, 4) and SafeRange(5, 3)
		/// give 4 and 3.
		/// </summary>
		public static int SafeRange(this IRand rand, int min, int max)
		{
			if (rand == null)
				throw new System.ArgumentNullException("rand");
			if (max <= min)
				return max;
			return rand.Int32(min, max);
		}
	}
}
