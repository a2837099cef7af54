using System.Collections.Generic;

namespace Halfling.Generation
{
	// The state half of MarkovChain (MarkovChain.cs holds the methods).

	public partial class MarkovChain<T>
	{
		#region Fields

		/// <summary>The number of values before the next one that choose it.</summary>
		public int Order { get; }

		/// <summary>For each run of Order values, how often each next value followed it (wrapped, so that the end, default(T), is a key even where it is null).</summary>
		private readonly Dictionary<SubChain, Dictionary<System.ValueTuple<T>, int>> _frequencies;

		#endregion

		private partial struct SubChain
		{
			#region Fields

			private readonly T[] _values;
			private readonly int _hash;

			#endregion
		}
	}
}
