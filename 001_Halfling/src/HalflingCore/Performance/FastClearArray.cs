/*
 * Holds a fixed-length array whose Clear usually runs in constant time. Each slot stores its value
 * together with the clear count that was current when it was written; a slot whose stamp is below
 * the array's current clear count is stale and reads as default(T). The indexer, the enumerator,
 * IndexOf and the Find methods all apply that rule, and the setter stamps each write with the
 * current count. Copies that move raw slots also copy the clear count so the stamps keep their
 * meaning, while copies through the indexer resolve stale slots and restamp them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Performance
{
    public partial class FastClearArray<T> : IEnumerable<T>, ICloneable, IGenericSerializable, IGenericContentDeserializable
    {
        /// <summary>
        /// Deserialization path: reads the plain T[] written by WriteTo and stamps every element
        /// with the current clear count through the T[] constructor.
        /// </summary>
        [GenericConstructor]
        protected FastClearArray(GenericSerialReader reader, ProgressTracker pt) :
            this(reader.Read<T[]>(ReadFlags.None, pt)) {}
        
        public int Length
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _array.Length; }
        }
        
        /// <summary>
        /// Example: with the clear count at 0, writing 5 to slot 1 stamps it 0; after Clear the
        /// count is 1, so slot 1 reads as default(T) even though 5 is still stored.
        /// </summary>
        public T this[int index]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                ref Element element = ref _array[index];
                if (element.ClearCount < _curClearCount)
                {
                    return default(T);
                }
                return element.Value;
            }
            
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                ref Element element = ref _array[index];
                element.Value = value;
                element.ClearCount = _curClearCount;
            }
        }

        /// <summary>
        /// Exposes the live slot array, stale slots included; a slot's stored value is current only
        /// when its ClearCount is not below the array's clear count.
        /// </summary>
        public Element[] InternalArray
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _array; }
        }
        
        /// <summary>
        /// Negative lengths are rejected; zero gives an empty array.
        /// </summary>
        public FastClearArray(int length)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }
            
            _array = new Element[length];
        }

        /// <summary>
        /// Goes through the indexer so each copied value is stamped with this array's clear count.
        /// </summary>
        public FastClearArray(T[] copyFrom)
        {
            if (copyFrom == null) { throw new ArgumentNullException(nameof(copyFrom)); }
                
            _array = new Element[copyFrom.Length];

            for (int i = 0; i < copyFrom.Length; i++)
            {
                this[i] = copyFrom[i];
            }
        }

        /// <summary>
        /// The clear count is copied along with the raw slots because each slot's stamp is only
        /// meaningful relative to the count it was compared against in the source.
        /// </summary>
        public FastClearArray(FastClearArray<T> copyFrom)
        {
            if (copyFrom == null)
            {
                throw new ArgumentNullException(nameof(copyFrom));
            }
            
            _array = new Element[copyFrom._array.Length];
            Array.Copy(copyFrom._array, 0, _array, 0, _array.Length);
            _curClearCount = copyFrom._curClearCount;
        }

        /// <summary>
        /// Normally just advances the count, which makes every existing slot stale at once.
        /// </summary>
        public void Clear()
        {
            if (_curClearCount < uint.MaxValue)
            {
                _curClearCount++;
            }
            else
            {
                // When the count cannot grow further, Array.Clear resets every slot to its default
                // contents and the count restarts at 0, so nothing written before survives the
                // wrap.
                Array.Clear(_array, 0, _array.Length);
                _curClearCount = 0;
            }
        }

        /// <summary>
        /// Yields resolved values, so stale slots come out as default(T).
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _array.Length; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Same-length bulk copy of raw slots together with the source's clear count, so this array
        /// then reads exactly as the source does.
        /// </summary>
        public void CopyFrom(FastClearArray<T> sourceArray)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException(nameof(sourceArray));
            }

            if (sourceArray.Length != Length)
            {
                throw new ArgumentException("The length of the specified array must be identical to this FastClearArray.");
            }
            
            Array.Copy(sourceArray._array, 0, _array, 0, _array.Length);
            _curClearCount = sourceArray._curClearCount;
        }
        
        public void CopyFrom(FastClearArray<T> sourceArray, int sourceIndex, int destIndex, int length)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException(nameof(sourceArray));
            }

            // When the range starts at 0 in both arrays and covers both fully, raw slots and the
            // clear count are copied in bulk as in the overload above.
            if (sourceIndex == 0 && destIndex == 0 && length == Length && length == sourceArray.Length)
            {
                Array.Copy(sourceArray._array, 0, _array, 0, _array.Length);
                _curClearCount = sourceArray._curClearCount;
            }
            else
            {
                if (destIndex < 0 || destIndex + length > Length)
                {
                    throw new ArgumentException("Dest coordinates are out of bounds.");
                }

                if (sourceIndex < 0 || sourceIndex + length > sourceArray.Length)
                {
                    throw new ArgumentException("Source coordinates are out of bounds.");
                }

                // Element-by-element copy through both indexers, which resolves stale source slots
                // to default(T) and stamps each value with this array's count.
                for (int offset = 0; offset < length; offset++)
                {
                    this[destIndex + offset] = sourceArray[sourceIndex + offset];
                }
            }
        }
        
        /// <summary>
        /// Whole-array copy from a plain array of the same length, each value stamped with the
        /// current count.
        /// </summary>
        public void CopyFrom(T[] sourceArray)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException(nameof(sourceArray));
            }

            if (sourceArray.Length != Length)
            {
                throw new ArgumentException("The length of the specified array must be identical to this FastClearArray.");
            }

            for (int i = 0; i < Length; i++)
            {
                this[i] = sourceArray[i];
            }
        }

        /// <summary>
        /// Range copy from a plain array; for example destIndex 3 with length 4 on a length-6 array
        /// fails because 3 + 4 &gt; 6.
        /// </summary>
        public void CopyFrom(T[] sourceArray, int sourceIndex, int destIndex, int length)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException(nameof(sourceArray));
            }

            if (destIndex < 0 || destIndex + length > Length)
            {
                throw new ArgumentException("Dest coordinates are out of bounds.");
            }
            
            if (sourceIndex < 0 || sourceIndex + length > sourceArray.Length)
            {
                throw new ArgumentException("Source coordinates are out of bounds.");
            }
            
            for (int offset = 0; offset < length; offset++)
            {
                this[destIndex + offset] = sourceArray[sourceIndex + offset];
            }
        }

        /// <summary>
        /// Writes resolved values, so stale slots arrive in destArray as default(T).
        /// </summary>
        public void CopyTo(T[] destArray)
        {
            if (destArray == null)
            {
                throw new ArgumentNullException(nameof(destArray));
            }

            if (destArray.Length != Length)
            {
                throw new ArgumentException(
                    "The length of the specified array must be identical to this FastClearArray.");
            }

            for (int i = 0; i < Length; i++)
            {
                destArray[i] = this[i];
            }
        }
        
        /// <summary>
        /// Range version of CopyTo; the source range is checked against Length before the
        /// destination range is checked against destArray.
        /// </summary>
        public void CopyTo(T[] destArray, int sourceIndex, int destIndex, int length)
        {
            if (destArray == null)
            {
                throw new ArgumentNullException(nameof(destArray));
            }
            
            if (sourceIndex < 0 || sourceIndex + length > Length)
            {
                throw new ArgumentException("Source coordinates are out of bounds.");
            }

            if (destIndex < 0 || destIndex + length > destArray.Length)
            {
                throw new ArgumentException("Dest coordinates are out of bounds.");
            }

            for (int offset = 0; offset < length; offset++)
            {
                destArray[destIndex + offset] = this[sourceIndex + offset];
            }
        }

        /// <summary>
        /// Builds a plain array of resolved values, with stale slots as default(T).
        /// </summary>
        public T[] ToSlowArray()
        {
            T[] result = new T[Length];
            for (int i = 0; i < Length; i++)
            {
                result[i] = this[i];
            }

            return result;
        }

        /// <summary>
        /// Independent copy via the copy constructor, carrying over the slots and the clear count.
        /// </summary>
        public FastClearArray<T> Clone()
        {
            return new FastClearArray<T>(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Resolves each slot inline with the same stale rule as the indexer and compares with the
        /// static object.Equals, so searching for default(T) also matches stale slots.
        /// </summary>
        public int IndexOf(T value)
        {
            for (int i = 0; i < _array.Length; i++)
            {
                ref Element element = ref _array[i];
                T currentValue = element.ClearCount >= _curClearCount ? element.Value : default(T);
                if (Equals(currentValue, value))
                {
                    return i;
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Same as IndexOf but scans from the end, returning the highest matching index.
        /// </summary>
        public int LastIndexOf(T value)
        {
            for (int i = _array.Length - 1; i >= 0; i--)
            {
                ref Element element = ref _array[i];
                T currentValue = element.ClearCount >= _curClearCount ? element.Value : default(T);
                if (Equals(currentValue, value))
                {
                    return i;
                }
            }

            return -1;
        }
        
        /// <summary>
        /// The predicate sees resolved values, so stale slots are passed to it as default(T).
        /// </summary>
        public int FindIndex(Predicate<T> match)
        {
            for (int i = 0; i < _array.Length; i++)
            {
                ref Element element = ref _array[i];
                T currentValue = element.ClearCount >= _curClearCount ? element.Value : default(T);
                if (match(currentValue))
                {
                    return i;
                }
            }

            return -1;
        }
        
        public int FindLastIndex(Predicate<T> match)
        {
            for (int i = _array.Length - 1; i >= 0; i--)
            {
                ref Element element = ref _array[i];
                T currentValue = element.ClearCount >= _curClearCount ? element.Value : default(T);
                if (match(currentValue))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Combines hashes of resolved values, so two arrays that read the same hash the same
        /// whatever stale data they hold. For two elements with hashes a and b the result is (17 *
        /// 23 + a) * 23 + b.
        /// </summary>
        public int GetPortableHash(PortableHasher hasher)
        {
            if (hasher == null) { throw new ArgumentNullException(nameof(hasher)); }
            
            int hash = 17;
            for (int i = 0; i < Length; i++)
            {
                hash = hash * 23 + hasher.GetPortableHash(this[i]);
            }

            return hash;
        }

        /// <summary>
        /// Writes only resolved values as a plain T[]; clear counts are not stored.
        /// </summary>
        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker pt)
        {
            writer.Write(ToSlowArray(), WriteFlags.None, pt);
        }

        /// <summary>
        /// Reads into a buffer of the current Length and copies it through CopyFrom(T[]), which
        /// stamps every value with the current count; the length is not changed.
        /// </summary>
        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
        {
            T[] temp = new T[Length];
            reader.ReadContent(temp, ReadFlags.None, progressTracker);
            CopyFrom(temp);
        }
    }
}
