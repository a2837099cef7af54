/*
 * Stores tile types in a fixed array whose indices serve as the keys of ITileSet, so lookups, key
 * checks and random picks all work on index ranges. The array is copied on construction, by
 * ToArray and by conversion to T[], so a caller's array and this set never share storage, though
 * the T elements themselves are shared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Collections;
using Halfling.PortableHashing;
using Halfling.Random;
using Halfling.Serialization;

namespace Halfling.Game.Maps
{
    /// <summary>
    /// Represents an array of tile types. Keys into this array are just indices
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    [DeserializeOnceAndSave]
    [ReflectivePortableHashable]
    public class TileTypeArray<T> : ITileSet<int, T>, IEquatable<TileTypeArray<T>>
        where T : class, ITileType
    {
        [Serial(Alias = "")]
        [PortableHash]
        private readonly T[] _types;

        #region ITileSet Members

        public T this[int index]
        {
            get { return _types[index]; }
        }

        /// <summary>
        /// Keys run from 0 to Length - 1, so the key count is the array length.
        /// </summary>
        int ITileSet<int, T>.Count
        {
            get { return Length; }
        }
        public int Length
        {
            get { return _types.Length; }
        }

        #endregion

        public TileTypeArray(T[] types)
        {
            if (types == null)
                throw new ArgumentNullException("types");

            // Shallow copy: later changes to the caller's array don't reach this set, but the T
            // objects are the same instances.
            _types = (T[])types.Clone();
        }

        public override bool Equals(object obj)
        {
            return obj is TileTypeArray<T> && Equals((TileTypeArray<T>)obj);
        }
        public bool Equals(TileTypeArray<T> tileTypeArray)
        {
            return ExtensionsIEnumerable.UnorderedEqual<T>(_types, tileTypeArray._types);
        }

        public override int GetHashCode()
        {
            return ExtensionsIEnumerable.GetSequenceHashCode((IEnumerable)_types);
        }

        #region Members from TileTypeArray

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public IEnumerator<T> GetEnumerator()
        {
            foreach (T type in _types)
                yield return type;
        }

        #endregion

        int ITileSet<int, T>.KeyOf(T type)
        {
            return IndexOf(type);
        }
        /// <summary>
        /// Absent types give -1, as Array.IndexOf does, while a null type throws instead.
        /// </summary>
        public int IndexOf(T type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            return Array.IndexOf(_types, type);
        }

        int ITileSet<int, T>.PickRandomKey(IRand rand)
        {
            return PickRandomIndex(rand);
        }
        public int PickRandomIndex(IRand rand)
        {
            if (rand == null)
                throw new ArgumentNullException("rand");

            // Bounds 0 and Length - 1 are the first and last valid indices.
            return rand.Int32(0, Length - 1);
        }
        bool ITileSet<int, T>.ContainsKey(int key)
        {
            // A key is valid exactly when it indexes the array.
            return key >= 0 && key < Length;
        }

        public T[] ToArray()
        {
            return (T[])_types.Clone();
        }

        /// <summary>
        /// Null converts to null instead of throwing as the constructor would; a non-null array is
        /// copied.
        /// </summary>
        public static implicit operator TileTypeArray<T>(T[] types)
        {
            if (types != null)
                return new TileTypeArray<T>(types);
            return null;
        }
        /// <summary>
        /// Each conversion returns a fresh copy, so changes to the result don't reach this set.
        /// </summary>
        public static implicit operator T[](TileTypeArray<T> tta)
        {
            if (tta != null)
                return tta.ToArray();
            return null;
        }

        #endregion
    }
}
