/*
 * Counts how often each value follows every window of Order consecutive values seen in training
 * sequences, then samples a next value in proportion to those counts. Learn slides the window over
 * a sequence and fills positions before its start with default(T). It records default(T) as the
 * successor of the final window to mark the end. GetNextValue builds the same window from the tail
 * of a prefix and draws from its counts. Both share _frequencies, which serialization writes and
 * restores along with Order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Halfling.Random;
using Halfling.Serialization.Generic;

namespace Halfling.Generation
{
	public partial class MarkovChain<T> : IGenericSerializable
	{
		private partial struct SubChain : IGenericSerializable
		{
			/// <summary>
			/// Positions outside the list become default(T), so start may be negative: for example,
			/// start -2 with count 2 on "ab" gives (default, default).
			/// </summary>
			public SubChain(IReadOnlyList<T> word, int start, int count)
			{
				_values = new T[count];
				_hash = 17;
				for (int i = 0; i < count; i++)
				{
					int index = i + start;
					var val = index < 0 || index >= word.Count ? default(T) : word[index];
					_values[i] = val;

					int hash = val != null ? val.GetHashCode() : 0;
					_hash = (_hash * 23) + hash;
				}
			}

			public bool Equals(SubChain other)
			{
				if (other._values == _values)
					return true;
				else if (other._values.Length != _values.Length)
					return false;
				else
				{
					for (int i = 0; i < _values.Length; i++)
					{
						if (!EqualityComparer<T>.Default.Equals(other._values[i], _values[i]))
							return false;
					}
					return true;
				}
			}

			public override bool Equals(object obj)
			{
				return obj is SubChain ? Equals((SubChain)obj) : false;
			}

			public override int GetHashCode()
			{
				return _hash;
			}

			public override string ToString()
			{
				var sb = new StringBuilder();
				foreach (var item in _values)
				{
					if (sb.Length > 0)
						sb.Append(',');
					sb.Append(item);
				}
				return sb.ToString();
			}

			void IGenericSerializable.WriteTo(GenericSerialWriter writer, Serialization.ProgressTracker progressTracker)
			{
				writer.Write(_values, typeof(T[]), Serialization.WriteFlags.None, progressTracker);
			}
		}

		public MarkovChain(int order)
		{
			if (order <= 0)
				throw new ArgumentOutOfRangeException("order");
			Order = order;
			_frequencies = new Dictionary<SubChain, Dictionary<ValueTuple<T>, int>>();
		}

		[GenericConstructor]
		private MarkovChain(GenericSerialReader reader)
		{
			Order = reader.ReadFromPath<int>("Order");
			_frequencies = reader.ReadFromPath<Dictionary<SubChain, Dictionary<ValueTuple<T>, int>>>("Frequencies");
		}

		public void Learn(IReadOnlyList<T> word)
		{
			if (word == null)
				throw new ArgumentNullException("word");

			int maxIndex = word.Count;
			for (int i = 0; i < maxIndex; i++)
			{
				var subChain = new SubChain(word, i - Order, Order);
				var next = word[i];
				AddOneCount(subChain, next);
			}
			// With Order 2, "ab" records (default, default)→a, then (default, a)→b, then (a,
			// b)→default as the end marker.
			AddOneCount(new SubChain(word, maxIndex - Order, Order), default(T));
		}

		public void Learn(IList<T> word)
		{
			Learn((IReadOnlyList<T>)new System.Collections.ObjectModel.ReadOnlyCollection<T>(word));
		}

		public T GetNextValue(IReadOnlyList<T> wordSoFar, Rand rand)
		{
			if (wordSoFar == null)
				throw new ArgumentNullException("wordSoFar");
			if (rand == null)
				throw new ArgumentNullException("rand");

			var subChain = new SubChain(wordSoFar, wordSoFar.Count - Order, Order);
			// The indexer throws KeyNotFoundException when this window never occurred in any
			// learned sequence.
			var dictionary = _frequencies[subChain];
			int total = dictionary.Values.Sum();
			foreach (var (value, freq) in dictionary)
			{
				// Each entry is tried in turn against the remaining total. With counts x:3 and
				// y:1, total is 4 and a draw below 3 picks x. Otherwise total drops to 1 and y is
				// tried against that remainder.
				int rng = rand.Int32(0, total - 1);
				if (rng < freq)
					return value.Item1;
				total -= freq;
			}
			throw new Exception("Internal error.");
		}

		public T GetNextValue(IList<T> wordSoFar, Rand rand)
		{
			return GetNextValue((IReadOnlyList<T>)new System.Collections.ObjectModel.ReadOnlyCollection<T>(wordSoFar), rand);
		}

		void IGenericSerializable.WriteTo(GenericSerialWriter writer, Serialization.ProgressTracker progressTracker)
		{
			writer.WriteToPath("Order", Order);
			writer.WriteToPath("Frequencies", _frequencies);
		}

		private void AddOneCount(SubChain prev, T next)
		{
			if (!_frequencies.TryGetValue(prev, out var sub))
			{
				_frequencies.Add(prev, sub = new Dictionary<ValueTuple<T>, int>());
			}

			// Wrapping the value in ValueTuple<T> lets default(T) serve as a dictionary key even
			// when it is null.
			var key = new ValueTuple<T>(next);
			if (sub.TryGetValue(key, out int freq))
				sub[key] = freq + 1;
			else
				sub[key] = 1;
		}
	}
}
