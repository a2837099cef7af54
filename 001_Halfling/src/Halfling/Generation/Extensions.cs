/*
 * Lets a MarkovChain<char> learn from, and predict after, a string or StringBuilder. Each one is
 * wrapped in a read-only list view and passed to the chain's IReadOnlyList<char> methods. Each
 * extension checks for null before wrapping, so the chain never receives a wrapper around null.
 * The wrappers keep the original object and read characters from it on demand instead of copying
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Halfling.Random;

namespace Halfling.Generation
{
	public static partial class Extensions
	{
		public static void Learn(this MarkovChain<char> markovChain, string word)
		{
			if (markovChain == null) throw new ArgumentNullException("markovChain");
			if (word == null) throw new ArgumentNullException("word");
			markovChain.Learn(new StringWrapper(word));
		}

		public static void Learn(this MarkovChain<char> markovChain, StringBuilder word)
		{
			if (markovChain == null) throw new ArgumentNullException("markovChain");
			if (word == null) throw new ArgumentNullException("word");
			markovChain.Learn(new StringBuilderWrapper(word));
		}

		public static char GetNextValue(this MarkovChain<char> markovChain, string wordSoFar, Rand rand)
		{
			if (markovChain == null) throw new ArgumentNullException("markovChain");
			if (wordSoFar == null) throw new ArgumentNullException("wordSoFar");
			return markovChain.GetNextValue(new StringWrapper(wordSoFar), rand);
		}

		public static char GetNextValue(this MarkovChain<char> markovChain, StringBuilder wordSoFar, Rand rand)
		{
			if (markovChain == null) throw new ArgumentNullException("markovChain");
			if (wordSoFar == null) throw new ArgumentNullException("wordSoFar");
			return markovChain.GetNextValue(new StringBuilderWrapper(wordSoFar), rand);
		}

		private partial class StringWrapper : IReadOnlyList<char>
		{
			public int Count { get { return _string.Length; } }

			public char this[int index] { get { return _string[index]; } }

			public StringWrapper(string str)
			{
				_string = str;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public IEnumerator<char> GetEnumerator()
			{
				return _string.GetEnumerator();
			}
		}

		private partial class StringBuilderWrapper : IReadOnlyList<char>
		{
			/// <summary>
			/// The length is read from the builder on every access rather than captured at
			/// construction, so it tracks the builder as it is now.
			/// </summary>
			public int Count { get { return _sb.Length; } }

			public char this[int index] { get { return _sb[index]; } }

			public StringBuilderWrapper(StringBuilder sb)
			{
				_sb = sb;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public IEnumerator<char> GetEnumerator()
			{
				// The builder is indexed instead of copied, and the bound is rechecked on each
				// step, so a change in the builder's length during enumeration changes how many
				// characters are yielded.
				for (int i = 0; i < _sb.Length; i++)
					yield return _sb[i];
			}
		}
	}
}
