/*
 * Holds a set of general tile types keyed by integer and resolves finer-grained keys down to
 * individual unambiguous variants. Each key is kept in a dictionary for lookup and also in two
 * parallel arrays, `_keys` and `_types`, whose shared index gives a stable order for enumeration,
 * random picks and writing. A `TypeKey` is resolved in three steps: its general key picks a
 * general type, its situation picks a list of variants, and its index picks one variant from that
 * list. Every constructor fills the three collections first and only then totals the variant
 * count, because that count enumerates `_types`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.ObjectText;
using Halfling.PortableHashing;
using Halfling.PortableHashing.DefaultHashers;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.Game.Maps.Terrain
{
	[DeserializeOnceAndSave]
	[ReflectivePortableHashable]
	public class TileSet<T> : ITileSet<TypeKey, UnambiguousType<T>>, IGenericSerializable, IObjectTextSerializable, IEquatable<TileSet<T>> where T : GeneralType<T>
	{
		[PortableHash]
		private readonly Dictionary<int, T> _dict;
		/// <summary>
		/// Parallel to `_types`: slot i holds the key of `_types[i]`.
		/// </summary>
		private readonly int[] _keys;
		private readonly T[] _types;

		/// <summary>
		/// Gets the GeneralType with the specified key. This is not type-safe, use it at your own risk.
		/// </summary>
		public T this[int key]
		{
			get { return this._dict[key]; }
		}
		/// <summary>
		/// Resolves general key, then situation, then position in that situation's list; a missing
		/// general key throws KeyNotFoundException from the dictionary.
		/// </summary>
		public UnambiguousType<T> this[TypeKey key]
		{
			get
			{
				T generalType = this[key.GeneralType];
				return generalType.GetUnambiguousTypes(key.Situation)[key.Index];
			}
		}

		/// <summary>
		/// Gets the number of general types in the TileSet.
		/// </summary>
		public int GeneralCount
		{
			get { return this._types.Length; }
		}
		int ITileSet<TypeKey, UnambiguousType<T>>.Count
		{
			get { return this.UnambiguousCount; }
		}
		public int UnambiguousCount { get; private set; }

		public TileSet(IEnumerable<KeyValuePair<int, T>> types)
		{
			if (types == null)
				throw new ArgumentNullException("types");

			// Adding to the dictionary first means a repeated key in the input throws before the
			// arrays are built.
			this._dict = new Dictionary<int, T>();
			foreach (KeyValuePair<int, T> kvp in types)
			{
				this._dict.Add(kvp.Key, kvp.Value);
			}
			this._keys = new int[this._dict.Count];
			this._types = new T[this._dict.Count];

			// The arrays follow the dictionary's enumeration order, so positions need not match
			// the order of the input sequence.
			int index = 0;
			foreach (KeyValuePair<int, T> kvp in this._dict)
			{
				this._keys[index] = kvp.Key;
				this._types[index] = kvp.Value;
				index++;
			}

			this.CalculateUnambiguousCount();
		}

		/// <summary>
		/// Reads the same key/type pair array that the generic `WriteTo` writes.
		/// </summary>
		public TileSet(GenericSerialReader reader)
			: this(reader.Read<KeyValuePair<int, T>[]>(false, false)) { }

		public TileSet(ObjectTextSerializer s, INode node)
		{
			if (s == null)
				throw new ArgumentNullException("s");
			if (node == null)
				throw new ArgumentNullException("node");

			Parent par = node as Parent;
			if (par != null)
			{
				// Names are hashed with a portable hasher that has only the string hasher
				// registered, so a name gives the same key wherever it is loaded.
				PortableHasher hasher =  PortableHasher.MakeWithoutDefaults();
				hasher.RegisterCustomHasher(new StringHasher());

				this._types = new T[par.Count];
				this._keys = new int[par.Count];
				this._dict = new Dictionary<int, T>(par.Count);
				for (int i = 0; i < par.Count; i++)
				{
					int key;
					Group parNode = par[i] as Group;
					// Key choice for each child: an explicit "Key" entry wins, then the hash of a
					// grouped node's name, and otherwise the child's position, so the third child
					// gets key 2.
					if (parNode != null && parNode.Contains("Key"))
					{
						key = s.Read<int>(parNode["Key"], false, false, false, null);
					}
					else if (par[i] is IGroupedNode)
					{
						key = hasher.GetPortableHash(par[i].Name);
					}
					else
					{
						key = i;
					}
					// A repeated key is reported together with the path of the earlier child,
					// which is found by looking up the key's first slot in `_keys`.
					if (this._dict.ContainsKey(key))
					{
						throw new DeserializeException("GeneralType at path \"" + par[i].FullPath +
						                               "\" has the same key as GeneralType at path \"" + par[Array.IndexOf(this._keys, key)].FullPath + "\".");
					}
					this._types[i] = s.Read<T>(par[i], false, false, false, null);
					this._keys[i] = key;
					this._dict.Add(this._keys[i], this._types[i]);
				}

				this.CalculateUnambiguousCount();
			}
			else
			{
				throw new DeserializeException("Unable to deserialize a TileSet from node at path \"" + node.FullPath + "\".");
			}
		}

		public override bool Equals(object obj)
		{
			// Two sets are equal when their key-to-type maps compare equal through
			// `UnorderedEqual`; array order is not compared.
			return obj is TileSet<T> && this.Equals((TileSet<T>)obj);
		}
		public bool Equals(TileSet<T> tileSet)
		{
			return tileSet != null && this._dict.UnorderedEqual(tileSet._dict);
		}
		public override int GetHashCode()
		{
			return this._dict.GetSequenceHashCode();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		public IEnumerator<T> GetEnumerator()
		{
			foreach (T type in this._types)
			{
				yield return type;
			}
		}

		/// <summary>
		/// Yields variants grouped by general type in array order, and within each type by
		/// situation 0 to 255.
		/// </summary>
		IEnumerator<UnambiguousType<T>> IEnumerable<UnambiguousType<T>>.GetEnumerator()
		{
			foreach (T type in this._types)
			{
				for (int a = 0; a < 256; a++)
				{
					foreach (UnambiguousType<T> ambType in type.GetUnambiguousTypes(a))
					{
						yield return ambType;
					}
				}
			}
		}

		/// <summary>
		/// Linear search using `Object.Equals`; when several slots match, the lowest index wins.
		/// </summary>
		public int KeyOf(T type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			for (int i = 0; i < this._types.Length; i++)
			{
				if (Object.Equals(this._types[i], type))
					return this._keys[i];
			}

			throw new KeyNotFoundException("The specified tile type does not exist in the specified TileSet.");
		}
		public int KeyOf(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			for (int i = 0; i < this._types.Length; i++)
			{
				// Names are matched without regard to case, using the invariant culture.
				if (this._types[i].Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
					return this._keys[i];
			}

			throw new KeyNotFoundException("The specified tile type name does is not associated with any tile in the specified TileSet.");
		}
		public int KeyOf(int index)
		{
			return this._keys[index];
		}
		public TypeKey KeyOf(UnambiguousType<T> type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			// The situation fits in a byte because situation codes have eight binary digits, which
			// gives 0 to 255; the index is the variant's position in that situation's list.
			int genKey = this.KeyOf(type.GeneralType);
			byte situation = (byte)type.SituationCodeInt;
			byte index = (byte)type.GeneralType.GetUnambiguousTypes(type.SituationCodeInt).IndexOf(type);

			return new TypeKey(genKey, situation, index);
		}

		public int PickRandomGeneralKey(IRand rand)
		{
			if (rand == null)
				throw new ArgumentNullException("rand");

			// Picks a key by array slot, so each general type has one slot whatever its number of
			// variants.
			return this._keys[rand.Int32(0, this._keys.Length - 1)];
		}
		TypeKey ITileSet<TypeKey, UnambiguousType<T>>.PickRandomKey(IRand rand)
		{
			return this.PickRandomUnambiguousKey(rand);
		}
		public TypeKey PickRandomUnambiguousKey(IRand rand)
		{
			if (rand == null)
				throw new ArgumentNullException("rand");

			// First picks a general type, then passes a random situation and the random source to
			// that type's own variant picker, and finally converts the chosen variant back into a
			// `TypeKey`.
			int generalKey = this.PickRandomGeneralKey(rand);
			var generalType = this[generalKey];
			int situation = rand.Int32();
			return this.KeyOf(generalType.GetRandomUnambiguousType(situation, rand));
		}
		public bool ContainsKey(TypeKey key)
		{
			T generalType;
			if (this._dict.TryGetValue(key.GeneralType, out generalType))
			{
				var ambTypes = generalType.GetUnambiguousTypes(key.Situation);
				// Any index below the list length is accepted; a negative key index is not
				// rejected by this check.
				return key.Index < ambTypes.Count;
			}
			else
				return false;
		}

		public T GetAtIndex(int index)
		{
			return this._types[index];
		}

		public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// The pairs are written in array order, as the generic-reader constructor expects to
			// read them.
			var dictionaryValue = new KeyValuePair<int, T>[this._types.Length];
			for (int i = 0; i < dictionaryValue.Length; i++)
			{
				dictionaryValue[i] = new KeyValuePair<int, T>(this._keys[i], this._types[i]);
			}

			writer.Write(dictionaryValue, false, false, progressTracker);
		}
		public void WriteTo(ObjectTextSerializer s, INode node, ProgressTracker progressTracker)
		{
			if (s == null)
				throw new ArgumentNullException("s");
			if (node == null)
				throw new ArgumentNullException("node");

			// Writes one list entry per type, with a "Key" child holding its key, which the
			// node-reading constructor reads back in preference to hashing the name.
			var list = List.Replace(node, this._types.Length);
			for (int i = 0; i < this._types.Length; i++)
			{
				s.Write(list[i], this._types[i]);
				s.Write(list[i], "Key", this._keys[i]);
			}
		}

		#region Private methods

		/// <summary>
		/// Adds up the list sizes for all 256 situations of every general type; `foreach (T type in
		/// this)` uses the public enumerator over `_types`.
		/// </summary>
		private void CalculateUnambiguousCount()
		{
			this.UnambiguousCount = 0;
			foreach (T type in this)
			{
				for (int i = 0; i < 256; i++)
				{
					this.UnambiguousCount += type.GetUnambiguousTypes(i).Count;
				}
			}
		}

		#endregion
	}
}
