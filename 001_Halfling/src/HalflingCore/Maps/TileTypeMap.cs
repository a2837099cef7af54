/*
 * Maps arbitrary integer keys to tile types, keeping a dictionary for key lookup and two parallel
 * arrays that hold keys and types in input order for enumeration, access by position, random picks
 * and writing. It can be built from a list of pairs, read through the generic serializer as an
 * array of pairs, or read from an object-text tree where each key comes from a Key child, a node
 * name's hash or the child's position. Both writers emit keys and types in array order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Collections;
using Halfling.PortableHashing;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.ObjectText;

namespace Halfling.Game.Maps
{
    [DeserializeOnceAndSave]
    [ReflectivePortableHashable]
    public class TileTypeMap<T> :
        ITileSet<int, T>,
        IGenericSerializable, IObjectTextSerializable, IEquatable<TileTypeMap<T>>
        where T : class, ITileType
    {
        /// <summary>
        /// Key lookup; of the three collections, only this one is marked for portable hashing.
        /// </summary>
        [PortableHash]
        private readonly Dictionary<int, T> _dict;

        /// <summary>
        /// _keys[i] is the key of _types[i]; both keep input order.
        /// </summary>
        private readonly int[] _keys;
        private readonly T[] _types;

        #region Members from TileTypeMap

        public T this[int key]
        {
            get { return _dict[key]; }
        }

        /// <summary>
        /// Every constructor fills the arrays and the dictionary with the same entries, so the
        /// array length equals the key count.
        /// </summary>
        public int Count
        {
            get { return _types.Length; }
        }

        #endregion

        public TileTypeMap(IList<KeyValuePair<int, T>> types)
        {
            if (types == null)
                throw new ArgumentNullException("types");

            // Dictionary.Add throws on a duplicate key, before the arrays are built.
            _dict = new Dictionary<int, T>(types.Count);
            foreach (var v in types)
                _dict.Add(v.Key, v.Value);

            _keys = new int[types.Count];
            _types = new T[types.Count];

            for (int i = 0; i < types.Count; i++)
            {
                _keys[i] = types[i].Key;
                _types[i] = types[i].Value;
            }
        }

        /// <summary>
        /// Reads the array of pairs that the generic WriteTo writes.
        /// </summary>
        public TileTypeMap(GenericSerialReader reader, ProgressTracker progressTracker)
            : this(reader.Read<KeyValuePair<int, T>[]>(false, false, false, progressTracker))
        {
        }

        public TileTypeMap(ObjectTextSerializer s, INode node)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (node == null)
                throw new ArgumentNullException("node");

            if (!(node is Parent))
                throw new DeserializeException("Unable to deserialize a TileTypeMap from node at path \"" + node.FullPath + "\".");

            Parent p = (Parent)node;

            _types = new T[p.Count];
            _keys = new int[p.Count];
            _dict = new Dictionary<int, T>(p.Count);

            for (int i = 0; i < p.Count; i++)
            {
                int key;
                // Key choice per child: an explicit Key value inside a group, else the hash of a
                // grouped node's name, else the child's position, so a third plain child gets key
                // 2.
                if (p[i] is Group && ((Parent)p[i]).Contains("Key"))
                {
                    key = s.Read<int>(((Group)p[i])["Key"], false, false, false, null);
                }
                else if (p[i] is IGroupedNode)
                {
                    key = p[i].Name.GetHashCode();
                }
                else
                {
                    key = i;
                }

                // Duplicate keys throw a DeserializeException naming both paths; earlier children
                // are already stored when this happens.
                if (_dict.ContainsKey(key))
                    throw new DeserializeException("Tile type at path \"" + p[i].FullPath + "\" has the same key as tile type at path \"" + p[Array.IndexOf(_keys, key)].FullPath + "\".");

                _types[i] = s.Read<T>(p[i], false, false, false, null);
                _keys[i] = key;
                _dict.Add(_keys[i], _types[i]);
            }
        }

        public override bool Equals(object obj)
        {
            return obj is TileTypeMap<T> && Equals((TileTypeMap<T>)obj);
        }
        public bool Equals(TileTypeMap<T> tileTypeMap)
        {
            return ExtensionsIEnumerable.UnorderedEqual<KeyValuePair<int, T>>(_dict, tileTypeMap._dict);
        }

        public override int GetHashCode()
        {
            return ExtensionsIEnumerable.GetSequenceHashCode((IEnumerable)_dict);
        }

        #region Members from TileTypeMap

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_types).GetEnumerator();
        }

        #endregion

        public int KeyOf(T type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // The key at the type's position is returned; an absent type throws
            // KeyNotFoundException instead of giving a sentinel.
            int index = Algorithms.IndexOf(_types, type);
            if (index < 0)
                throw new KeyNotFoundException("The specified tile type does not exist in the specified TileTypeMap.");
            return _keys[index];
        }
        public int KeyAt(int index)
        {
            return _keys[index];
        }

        public int PickRandomKey(IRand rand)
        {
            if (rand == null)
                throw new ArgumentNullException("rand");

            // Picks a position with bounds 0 and Length - 1 and returns the key stored there.
            return _keys[rand.Int32(0, _keys.Length - 1)];
        }
        public bool ContainsKey(int key)
        {
            return _dict.ContainsKey(key);
        }
        public T GetAtIndex(int index)
        {
            return _types[index];
        }

        #region IGenericSerializable Members

        public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Pairs are rebuilt in array order, the shape the generic-reader constructor reads.
            var types = new KeyValuePair<int, T>[_types.Length];
            for (int i = 0; i < types.Length; i++)
                types[i] = new KeyValuePair<int, T>(_keys[i], _types[i]);
            writer.Write(types, false, false, progressTracker);
        }

        #endregion

        #region IObjectTextSerializable Members

        public void WriteTo(ObjectTextSerializer s, INode node, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (node == null)
                throw new ArgumentNullException("node");

            List list = List.Replace(node, _types.Length);
            for (int i = 0; i < _types.Length; i++)
            {
                // Each list element gets the type and then a Key entry, the child the object-text
                // constructor looks for when reading keys.
                s.Write(list[i], _types[i]);
                s.Write(list[i], "Key", _keys[i]);
            }
        }

        #endregion

        #endregion
    }
}
