using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Generation
{
	/// <summary>
	/// A Markov chain of n-order.
	/// 
	/// The idea is that "word-like" values can be generated from n-order Markov chains.
	/// Learn(word) calls can be made to teach the chain. n is always kept 0 while learning,
	/// and this relationship needs to be implicitly understood for in-order data like words.
	/// 
	/// 1st-order: next character depends on previous character.
	/// 2nd-order: next character depends on previous 2 characters.
	/// 
	/// ... etc.
	/// </summary>
	/// <typeparam name="T">Type of values which this Markov Chain operates with</typeparam>
	public partial class MarkovChain<T> : IGenericSerializable
	{
		public MarkovChain (int order)
		{
			if (order <= 0) {
				throw new ArgumentOutOfRangeException ("order");
			}
			
			this.Order = order;
			
			this._frequencies = new Dictionary<SubChain, Dictionary<ValueTuple<T>, int>> ();
		}
		
		[GenericConstructor]
		private MarkovChain (GenericSerialReader reader)
		{
			this.Order = reader.Read<int> ("Order");
			this._frequencies = reader.Read<Dictionary<SubChain, Dictionary<ValueTuple<T>, int>>> ("Frequencies");
		}
		
		/// <summary>
		/// Teaches the chain new knowledge.
		/// During learning, n is always assumed to be zero.
		/// 
		/// The "end" will also be learnt.
		/// </summary>
		/// <param name="word">Word to learn.</param>
		public void Learn (IReadOnlyList<T> word)
		{
			if (word == null) {
				throw new ArgumentNullException ("word");
			}
			
			int nWord = word.Count;
			for (int i = 0; i < nWord; ++i) {
				// find previous sub-chain
				SubChain prev = new SubChain (word, i - Order, Order);
				
				// obtain next
				T next = word[i];
				
				// count adjustment
				AddOneCount (prev, next);
			}
			
			// "end of list" will be considered as well
			AddOneCount (new SubChain (word, nWord - Order, Order), default(T));
		}
		
		public void Learn (IList<T> word)
		{
			// slightly a bit wasteful due to wrapper object, but doesn't seem worth to duplicate other wrappers into IList
			// and jugle between them anyway..
			Learn ((IReadOnlyList<T>)new ReadOnlyCollection<T> (word));
		}
		
		/// <summary>
		/// Gets "the next logical value" to be considered from the given values so far.
		/// This is the central theme of Markov chains: generate words by synthesizing new ones based on knowledge of old.
		/// </summary>
		/// <returns>The value.</returns>
		public T GetNextValue (IReadOnlyList<T> wordSoFar, Rand rand)
		{
			if (wordSoFar == null) {
				throw new ArgumentNullException ("wordSoFar");
			}
			
			if (rand == null) {
				throw new ArgumentNullException ("rand");
			}
			
			SubChain previous = new SubChain (wordSoFar, wordSoFar.Count - Order, Order);
			
			// Lookup is expected to pass successfully - this also validates the input
			Dictionary<ValueTuple<T>,int> nexts = this._frequencies[previous];
			
			// Total number of alternative values possible
			int innertotal = nexts.Values.Sum ();
			
			foreach (KeyValuePair<ValueTuple<T>,int> kv in nexts) {
				int selection = rand.Int32 (0, innertotal - 1);
				if (selection < kv.Value) {
					return kv.Key.Item1;
				}
				
				innertotal -= kv.Value;
			}
			
			throw new Exception ("Internal error.");
		}
		
		public T GetNextValue (IList<T> wordSoFar, Rand rand)
		{
			return GetNextValue ((IReadOnlyList<T>)new ReadOnlyCollection<T> (wordSoFar), rand);
		}
		
		void IGenericSerializable.WriteTo (GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			writer.Write ("Order", Order);
			writer.Write ("Frequencies", _frequencies);
		}
		
		private void AddOneCount (SubChain prev, T next)
		{
			Dictionary<ValueTuple<T>,int> nexts;
			if (!this._frequencies.TryGetValue (prev, out nexts)) {
				this._frequencies.Add (prev, nexts = new Dictionary<ValueTuple<T>, int> ());
			}
			
			var key = new ValueTuple<T> (next);
			int count;
			if (nexts.TryGetValue (key, out count)) {
				nexts[key] = count + 1;
			} else {
				nexts[key] = 1;
			}
		}
		
		/// <summary>
		/// SubChain is our compound key to the Markov Chain.
		/// This works similarly as String does - individual hashes of the elements are combined together to produce a fast Dictionary.
		/// 
		/// Could also have used
		/// Tuple<T0, T1, ...>, but then we would have absolute maximum of 15 possible ns in total as those classes have limits on number of
		/// elements. This is why we're rolling our own with variable-size T[].
		/// </summary>
		private partial struct SubChain : IGenericSerializable
		{
			public SubChain (IReadOnlyList<T> word, int start, int count)
			{
				this._values = new T[count];
				this._hash = 17;
				for (int i = 0; i < count; i++) {
					int index = i + start;
					T value = index < 0 || index >= word.Count ? default(T) : word[index];
					this._values[i] = value;
					
					int numhash = value == null ? 0 : value.GetHashCode ();
					this._hash = this._hash * 23 + numhash;
				}
			}
			
			public bool Equals (SubChain other)
			{
				// Different values will obviously be nearly always different at this point. The hash can be used for
				// comparing for cases where content may match.
				if (other._values == this._values)
					return true;
				if (other._values.Length != this._values.Length)
					return false;
				
				for (int i = 0; i < this._values.Length; ++i) {
					if (!EqualityComparer<T>.Default.Equals (other._values[i], this._values[i])) {
						return false;
					}
				}
				
				return true;
			}
			
			public override bool Equals (object obj)
			{
				if (obj == null)
					return false;
				
				// Shortcuts to faster Equals method if possible (only value types get boxed here)
				return (obj is SubChain) && Equals ((SubChain)obj);
			}
			
			public override int GetHashCode ()
			{
				return this._hash;
			}
			
			public override string ToString ()
			{
				StringBuilder sb = new StringBuilder ();
				foreach (T t in this._values) {
					if (sb.Length > 0) {
						sb.Append (',');
					}
					sb.Append (t);
				}
				return sb.ToString ();
			}
			
			void IGenericSerializable.WriteTo (GenericSerialWriter writer, ProgressTracker progressTracker)
			{
				writer.Write (_values, typeof(T[]), WriteFlags.None, progressTracker);
			}
		}
	}
}
