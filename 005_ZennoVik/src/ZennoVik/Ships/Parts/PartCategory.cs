/*
 * Interns category names as process-wide integer indices, so categories compare and hash as plain
 * ints and go back to their names only for text and serialization. Both constructors go through
 * GetIndex, which hands out the next free index under a shared lock and keeps the two static
 * dictionaries as exact inverse maps. Indices depend on the order in which names are first seen,
 * so serialization writes the name rather than the index.
 */
namespace ZennoVik.Ships.Parts {
	using System;
	using System.Collections.Generic;
	using Halfling.Performance;
	using Halfling.Serialization;
	using Halfling.Serialization.Generic;

	// Structure similar to "category" entities in Entitas. Allows easy bitfield checking against
	// categories by part rules and other systems.
	internal struct PartCategory : IEquatable<PartCategory>, IGenericSerializable {
		#region Fields

		private static readonly LockObject s_lockObj = new LockObject();
		private static readonly Dictionary<string, int> s_namesToIndices = new Dictionary<string, int>();
		private static readonly Dictionary<int, string> s_indicesToNames = new Dictionary<int, string>();

		/// <summary>
		/// Index into the shared name tables; this is the only per-instance state, so equality and
		/// hashing use it alone.
		/// </summary>
		private readonly int _index;

		#endregion // Fields

		#region Methods
		#region Construction

		public PartCategory(string name) {
			_index = GetIndex(name);
		}

		public PartCategory(GenericSerialReader reader) {
			string name = reader.Read<string>();
			_index = GetIndex(name);
		}

		#endregion // Construction

		public override bool Equals(object obj) {
			if(obj == null) return false;

			// The type test comes before the unboxing cast, so an object of another type returns
			// false.
			return obj is PartCategory && Equals((PartCategory)obj);
		}

		public bool Equals(PartCategory other) {
			return this._index == other._index;
		}

		public override int GetHashCode() {
			return _index;
		}

		public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker) {
			writer.Write(GetName(_index));
		}

		public override string ToString() {
			return GetName(_index);
		}

		public static bool operator ==(PartCategory left, PartCategory right) {
			return left.Equals(right);
		}

		public static bool operator !=(PartCategory left, PartCategory right) {
			return !left.Equals(right);
		}

		private static int GetIndex(string name) {
			lock(s_lockObj) {
				int index;
				if(!s_namesToIndices.TryGetValue(name, out index)) {
					// New names get consecutive indices: the first distinct name gets 0 and the
					// next gets 1, while a repeated name returns its existing index.
					index = s_namesToIndices.Count;
					s_namesToIndices.Add(name, index);
					s_indicesToNames.Add(index, name);
				}

				return index;
			}
		}

		private static string GetName(int index) {
			lock(s_lockObj) {
				// A default-constructed value has index 0, so it reads as the first registered
				// name, and this lookup throws KeyNotFoundException if no names exist yet.
				return s_indicesToNames[index];
			}
		}
		#endregion // Methods

		public class EqualityComparer : IEqualityComparer<PartCategory> {
			private EqualityComparer() { }

			public bool Equals(PartCategory x, PartCategory y) {
				return x._index == y._index;
			}

			public int GetHashCode(PartCategory obj) {
				return obj._index;
			}

			public static readonly EqualityComparer Instance = new EqualityComparer();
		}
	}
}
