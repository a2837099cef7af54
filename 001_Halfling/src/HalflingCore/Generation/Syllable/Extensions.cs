/*
 * Lets a character Markov chain learn from, and extend, words held in a string or a StringBuilder.
 * Each input is wrapped in a small read-only character list view that keeps a reference to the
 * text instead of copying it. The chain's list-based Learn and GetNextValue calls can then take
 * either kind of input. Null arguments are rejected before any wrapper is built.
 */
using System;
using System.Collections.Generic;
using Halfling.Random;

namespace Halfling.Generation
{
    public static partial class Extensions
    {
        public static void Learn(
            this MarkovChain<char> markovChain,
            string word)
        {
            if (markovChain == null) { throw new ArgumentNullException(nameof(markovChain)); }
            if (word == null) { throw new ArgumentNullException(nameof(word)); }

            // The wrapper stores only a reference to the string, and strings are immutable, so the
            // chain always sees the exact word passed in.
            markovChain.Learn(new StringWrapper(word));
        }
        public static void Learn(
            this MarkovChain<char> markovChain,
            System.Text.StringBuilder word)
        {
            if (markovChain == null) { throw new ArgumentNullException(nameof(markovChain)); }
            if (word == null) { throw new ArgumentNullException(nameof(word)); }

            // The builder wrapper reads through the builder's indexer on every access rather than
            // taking a snapshot. It therefore reflects whatever the builder holds at the moment it
            // is read.
            markovChain.Learn(new StringBuilderWrapper(word));
        }
        public static char GetNextValue(
            this MarkovChain<char> markovChain,
            string wordSoFar,
            Rand rand)
        {
            if (markovChain == null) { throw new ArgumentNullException(nameof(markovChain)); }
            if (wordSoFar == null) { throw new ArgumentNullException(nameof(wordSoFar)); }

            // wordSoFar becomes the prefix the chain continues from, and rand is passed straight
            // through to the chain.
            return markovChain.GetNextValue(new StringWrapper(wordSoFar), rand);
        }
        public static char GetNextValue(
            this MarkovChain<char> markovChain,
            System.Text.StringBuilder wordSoFar,
            Rand rand)
        {
            if (markovChain == null) { throw new ArgumentNullException(nameof(markovChain)); }
            if (wordSoFar == null) { throw new ArgumentNullException(nameof(wordSoFar)); }

            return markovChain.GetNextValue(new StringBuilderWrapper(wordSoFar), rand);
        }
        private partial class StringWrapper : IReadOnlyList<char>
        {
            /// <summary>
            /// Count and the indexer forward to the wrapped string, so the list view always has the
            /// string's length and characters.
            /// </summary>
            public int Count => _string.Length;

            public char this[int index] => _string[index];

            public StringWrapper(string str) => _string = str;

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
            public IEnumerator<char> GetEnumerator() => _string.GetEnumerator();
        }
        private partial class StringBuilderWrapper : IReadOnlyList<char>
        {
            public int Count => _sb.Length;

            public char this[int index] => _sb[index];

            public StringBuilderWrapper(System.Text.StringBuilder sb) => _sb = sb;

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
            public IEnumerator<char> GetEnumerator()
            {
                // Length is re-read on each step, so enumeration follows the builder's current
                // length rather than the length when enumeration began.
                for(int i = 0; i < _sb.Length; i++)
                {
                    yield return _sb[i];
                }
            }
        }
    }
}
