using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Halfling.Serialization;
using Halfling.PortableHashing;
using Halfling.Serialization.Generic;

namespace Halfling.Performance
{
	/// <summary>
	/// A FastClearArray is a 1-dimensional array whose read and write operations are
	/// O(1), where setting an element takes place by writing that element to an array. 
	/// Getting and setting elements simply requires an incremental addition of an 
	/// "int". FastClearArray also allows instant clearing of the entire array to 
	/// its initial value; call Clear to do this.
	/// 
	/// How is it possible the Clear is also O(1)? This is accomplished with an 
	/// additional "int" per element. Each element only knows if it's "up to date". 
	/// On Clear, the current "clear count" of the array is incremented. When
	/// the current "clear count" exceeds the values in all the elements, no clearing
	/// is required.
	/// </summary>
	public partial class FastClearArray<T> : IEnumerable<T>, ICloneable, IGenericSerializable, IGenericContentDeserializable
	{
		#region Properties
		// ----------------------------------------------
		// Properties
		// ----------------------------------------------

		public int Length {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this._array.Length; }
		}

		public T this[int index] {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				ref Element e = ref this._array[index];

				// If this is an old element, "e.Value" is considered a default value.
				return (e.ClearCount < this._curClearCount) ? default : e.Value;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				ref Element e = ref this._array[index];
				e.Value = value;
				e.ClearCount = this._curClearCount;
			}
		}

		/// <summary>
		/// Internal elements of the entire array. Do not use unless you know what you're doing. This uses
		/// a special element structure.
		/// </summary>
		public Element[] InternalArray {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this._array; }
		}
		#endregion

		// ----------------------------------------------
		// Constructor methods
		// ----------------------------------------------
		#region Constructor methods

		public FastClearArray(int length) {
			if (length < 0) throw new ArgumentOutOfRangeException("length");

			this._array = new Element[length];
		}

		/// <summary>
		/// Copies elements from one array to a new FastClearArray&lt;T&gt;.
		/// </summary>
		public FastClearArray(T[] copyFrom) {
			if (copyFrom == null) throw new ArgumentNullException("copyFrom");

			this._array = new Element[copyFrom.Length];
			for (int i = 0; i < copyFrom.Length; i++) {
				this[i] = copyFrom[i];
			}
		}

		/// <summary>
		/// Copies elements from one array to a new FastClearArray&lt;T&gt;.
		/// </summary>
		public FastClearArray(FastClearArray<T> copyFrom) {
			if (copyFrom == null) throw new ArgumentNullException("copyFrom");

			this._array = new Element[copyFrom._array.Length];
			copyFrom._array.CopyTo(this._array, 0);
			this._curClearCount = copyFrom._curClearCount;
		}

		[GenericConstructor]
		protected FastClearArray(GenericSerialReader reader, ProgressTracker pt)
			: this(reader.Read<T[]>(ReadFlags.None, pt)) {
		}

		#endregion

		#region IEnumerable<T> implementation
		// ----------------------------------------------
		// IEnumerable<T> implementation
		// ----------------------------------------------

		public void Clear() {
			// If possible, just increment the "internal clear" to say that all objects are 
			// outdated. Resetting "_curClearCount" every UInt32.MaxValue occurrences
			if (this._curClearCount < UInt32.MaxValue) {
				this._curClearCount++;
			}
			else {
				Array.Clear(this._array, 0, this._array.Length);
				this._curClearCount = 0;
			}
		}

		public IEnumerator<T> GetEnumerator() {
			for (int i = 0; i < this._array.Length; i++) {
				yield return this[i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion

		// ----------------------------------------------
		// Methods
		// ----------------------------------------------
		#region CopyFrom / CopyTo / ToSlowArray
		/// <summary>
		/// Copies all elements from one array to 
		/// the same location in this array.
		/// </summary>
		public void CopyFrom(FastClearArray<T> sourceArray) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");
			if (sourceArray.Length != this.Length)
				throw new ArgumentException("The length of the specified array must be identical to this FastClearArray.");

			sourceArray._array.CopyTo(this._array, 0);
			this._curClearCount = sourceArray._curClearCount;
		}

		/// <summary>
		/// Copies a range of elements from one array to
		/// a new location in this array.
		/// </summary>
		public void CopyFrom(FastClearArray<T> sourceArray, int sourceIndex, int destIndex, int length) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");

			if (sourceIndex == 0 && destIndex == 0 && length == this.Length && length == sourceArray.Length) {
				sourceArray._array.CopyTo(this._array, 0);
				this._curClearCount = sourceArray._curClearCount;
			}
			else {
				if (destIndex < 0 || destIndex + length > this.Length)
					throw new ArgumentException("Dest coordinates are out of bounds.");
				if (sourceIndex < 0 || sourceIndex + length > sourceArray.Length)
					throw new ArgumentException("Source coordinates are out of bounds.");

				for (int i = 0; i < length; i++) {
					this[i + destIndex] = sourceArray[i + sourceIndex];
				}
			}
		}

		/// <summary>
		/// Copies all elements from a "slow" T[] array to the same location in this FastClearArray.
		/// </summary>
		public void CopyFrom(T[] sourceArray) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");
			if (sourceArray.Length != this.Length)
				throw new ArgumentException("The length of the specified array must be identical to this FastClearArray.");

			for (int i = 0; i < this.Length; i++) {
				this[i] = sourceArray[i];
			}
		}

		/// <summary>
		/// Copies a range of elements from a "slow" T[] array to a new location in this FastClearArray.
		/// </summary>
		public void CopyFrom(T[] sourceArray, int sourceIndex, int destIndex, int length) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");
			if (destIndex < 0 || destIndex + length > this.Length)
				throw new ArgumentException("Dest coordinates are out of bounds.");
			if (sourceIndex < 0 || sourceIndex + length > sourceArray.Length)
				throw new ArgumentException("Source coordinates are out of bounds.");

			for (int i = 0; i < length; i++) {
				this[i + destIndex] = sourceArray[i + sourceIndex];
			}
		}

		/// <summary>
		/// Copies all elements from the same location in this FastClearArray to a "slow" T[] array.
		/// </summary>
		public void CopyTo(T[] destArray) {
			if (destArray == null) throw new ArgumentNullException("destArray");
			if (destArray.Length != this.Length)
				throw new ArgumentException("The length of the specified array must be identical to this FastClearArray.");

			for (int i = 0; i < this.Length; i++) {
				destArray[i] = this[i];
			}
		}

		/// <summary>
		/// Copies a range of elements from this FastClearArray to a "slow" T[] array.
		/// </summary>
		public void CopyTo(T[] destArray, int sourceIndex, int destIndex, int length) {
			if (destArray == null) throw new ArgumentNullException("destArray");
			if (sourceIndex < 0 || sourceIndex + length > this.Length)
				throw new ArgumentException("Source coordinates are out of bounds.");
			if (destIndex < 0 || destIndex + length > destArray.Length)
				throw new ArgumentException("Dest coordinates are out of bounds.");

			for (int i = 0; i < length; i++) {
				destArray[i + destIndex] = this[i + sourceIndex];
			}
		}

		/// <summary>
		/// Converts the FastClearArray to a "slow" &lt;T&gt;[] array.
		/// </summary>
		public T[] ToSlowArray() {
			var result = new T[this.Length];

			for (int i = 0; i < this.Length; i++) {
				result[i] = this[i];
			}

			return result;
		}
		#endregion
		#region Clone

		public FastClearArray<T> Clone() {
			return new FastClearArray<T>(this);
		}

		object ICloneable.Clone() {
			return Clone();
		}
		#endregion
		#region IndexOf / LastIndexOf / FindIndex / FindLastIndex

		public int IndexOf(T value) {
			for (int i = 0; i < this._array.Length; i++) {
				var item = this._array[i];

				// Don't use item.Equals; item might be null and could crash for this reason
				if (Equals((item.ClearCount < this._curClearCount) ? default : item.Value, value)) {
					return i;
				}
			}

			return -1;
		}

		public int LastIndexOf(T value) {
			for (int i = this._array.Length - 1; i >= 0; i--) {
				var item = this._array[i];

				// Don't use item.Equals; item might be null and could crash for this reason
				if (Equals((item.ClearCount < this._curClearCount) ? default : item.Value, value)) {
					return i;
				}
			}

			return -1;
		}

		public int FindIndex(Predicate<T> match) {
			for (int i = 0; i < this._array.Length; i++) {
				var item = this._array[i];

				if (match((item.ClearCount < this._curClearCount) ? default : item.Value)) {
					return i;
				}
			}

			return -1;
		}

		public int FindLastIndex(Predicate<T> match) {
			for (int i = this._array.Length - 1; i >= 0; i--) {
				var item = this._array[i];

				if (match((item.ClearCount < this._curClearCount) ? default : item.Value)) {
					return i;
				}
			}

			return -1;
		}
		#endregion

		/// <summary>
		/// Gets a hash code for this object that will be consistent across platforms for two instances
		/// where Equals(object, object) == true.
		/// </summary>
		public int GetPortableHash(PortableHasher hasher) {
			if (hasher == null) throw new ArgumentNullException("hasher");

			int result = 17;

			for (int index = 0; index < this.Length; index++) {
				result = (result * 23) + hasher.GetPortableHash(this[index]);
			}

			return result;
		}

		#region Generic Serialization

		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker pt) {
			writer.Write(this.ToSlowArray(), WriteFlags.None, pt);
		}

		void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker) {
			var array = new T[this.Length];
			reader.ReadContent(array, ReadFlags.None, progressTracker);
			this.CopyFrom(array);
		}
		#endregion
	}
}
