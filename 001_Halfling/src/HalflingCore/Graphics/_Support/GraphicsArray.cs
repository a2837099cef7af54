using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Halfling.Performance;

namespace Halfling.Graphics {
	/// <summary>
	/// Represents functionality for creating, modifying, and destroying a mutable collection of primitives.
	/// </summary>
	/// <typeparam name="T">The type of primitive the set can store.</typeparam>
	/// <remarks>
	/// <para>
	/// The GraphicsArray class lowers function-call overhead by copying data into a
	/// hardware-accessible buffer in bulk, if possible. Thus, batching primitives in a single GraphicsArray
	/// object will increase rendering speed.</para>
	/// </remarks>
	public abstract partial class GraphicsArray<T> : IDisposable, IEnumerable<T> where T : struct, ICustomPrimitive {
		protected GraphicsArray(PerformanceMode perfMode) {
			if (!Enum.IsDefined(typeof(PerformanceMode), perfMode)) {
				throw new InvalidEnumArgumentException(argumentName: "perfMode", invalidValue: (int)perfMode, enumClass: typeof(PerformanceMode));
			}
			PerformanceMode = perfMode;
		}
		public void Dispose()
			=> Dispose(true);
		protected virtual void Dispose(bool disposing) {
		}
		public virtual void UploadHint() {
		}

		#region IEnumerable
		public IEnumerator<T> GetEnumerator() {
			for (var i = 0; i < Size; i++) {
				yield return this[i];
			}
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			=> GetEnumerator();
		#endregion

		#region Infrastructure
		/// <summary>
		/// Copies all of the primitives of the source batch into this one.
		/// </summary>
		/// <param name="array">The source batch.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
		/// <exception cref="ArgumentException">The source range of items to copy set is not within the
		/// source GraphicsArray, or the destination range of items to copy set is not within the destination
		/// GraphicsArray.</exception>
		/// <remarks>
		/// <para>This method incurs not performance hit when copying.</para>
		/// </remarks>
		public void CopyTo(GraphicsArray<T> array)
			=> CopyTo(0, array, 0, Size);
		/// <summary>
		/// Copies the set of primitives into another one.
		/// </summary>
		/// <param name="array">The destination batch.</param>
		/// <param name="arrayIndex">The index to start writing to on the destination GraphicsArray.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="arrayIndex"/> is not greater than or equal to zero, or 
		/// <paramref name="arrayIndex"/> plus the size of elements of this GraphicsArray is greater
		/// than the size of the destination GraphicsArray.</exception>	
		/// <remarks>
		/// <para>This method incurs not performance hit when copying.</para>
		/// </remarks>
		public void CopyTo(GraphicsArray<T> array, int arrayIndex)
			=> CopyTo(0, array, arrayIndex, Size);
		/// <summary>
		/// Copies the set of primitives to another set, but only copies a range of the items.
		/// </summary>
		/// <param name="index">The index to start copying from in this GraphicsArray.</param>
		/// <param name="array">The destination set to write to.</param>
		/// <param name="arrayIndex">The index to start writing to on the destination set.</param>
		/// <param name="count">The number of primitives to copy.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="index"/> and <paramref name="count"/> specify a range outside of
		/// the source GraphicsArray, or <paramref name="arrayIndex"/> plus the the destination GraphicsArray.</exception>
		/// <remarks>
		/// <para>This method incurs not performance hit when copying.</para>
		/// </remarks>
		public void CopyTo(int index, GraphicsArray<T> array, int arrayIndex, int count) {
			if (array == null) {
				throw new ArgumentNullException(paramName: nameof(array));
			}
			if (index < 0 || count < 0 || index + count > Size) {
				throw new ArgumentException(message: "The source range of items to copy must be within the source GraphicsArray.");
			}
			if (arrayIndex < 0 || arrayIndex + count > array.Size) {
				throw new ArgumentException(message: "The destination range of items to copy must be within the destination GraphicsArray.");
			}

			var elemSize = Marshal.SizeOf(typeof(T));
			var srcPtr = GetUnsafeTempPointer(PointerMode.ReadOnly) + index * elemSize;
			var destPtr =
				array.GetUnsafeTempPointer(
					arrayIndex == 0 && count == array.Size ? // whole range?
					PointerMode.Overwrite :									// tell implementation to drop buffer content
					PointerMode.ReadWrite										// implementation does buffer sync (possibly costly)
					)
				+
				arrayIndex * elemSize;

			var size = elemSize * count;
			MemoryTools.MemCpy(destPtr, srcPtr, size);
		}
		/// <summary>
		/// Copies the set of primitives to an array.
		/// </summary>
		/// <param name="array">The destination array to copy to.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
		/// <exception cref="ArgumentException">The source range of items to copy set is not within the
		/// source GraphicsArray, or the destination range of items to copy set is not within the destination
		/// GraphicsArray.</exception>
		/// <remarks>
		/// <para>This method performs a byte-by-byte copy from the buffer into the array.</para>
		/// </remarks>
		public void CopyTo(T[] array)
			=> CopyTo(0, array, 0, Size);
		/// <summary>
		/// Copies the set of primitives into an array.
		/// </summary>
		/// <param name="array">The destination array.</param>
		/// <param name="arrayIndex">The index to start writing to on the destination GraphicsArray.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="arrayIndex"/> is not greater than or equal to zero, or 
		/// <paramref name="arrayIndex"/> plus the size of elements of this GraphicsArray is greater
		/// than the size of the destination GraphicsArray.</exception>	
		/// <remarks>
		/// <para>This method performs a byte-by-byte copy from the buffer into the array.</para>
		/// </remarks>
		public void CopyTo(T[] array, int arrayIndex)
			=> CopyTo(0, array, arrayIndex, Size);

			/// <summary>
			/// Copies the set of primitives to an array, but only copies a range of the items.
			/// </summary>
			/// <param name="index">The index to start copying from in this GraphicsArray.</param>
			/// <param name="array">The destination array to write to.</param>
			/// <param name="arrayIndex">The index to start writing to on the destination array.</param>
			/// <param name="count">The number of primitives to copy.</param>
			/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
			/// <exception cref="ArgumentException"><paramref name="index"/> and <paramref name="count"/> specify a range outside of
			/// the source GraphicsArray, or <paramref name="arrayIndex"/> plus the the destination array.</exception>
			/// <remarks>
			/// <para>This method performs a byte-by-byte copy from the buffer into the array.</para>
			/// </remarks>
		public void CopyTo(int index, T[] array, int arrayIndex, int count) {
			if (array == null) {
				throw new ArgumentNullException(paramName: nameof(array));
			}
			if (index < 0 || count < 0 || index + count > Size) {
				throw new ArgumentException(message: "The source range of items to copy must be within the source GraphicsArray.");
			}
			if (arrayIndex < 0 || arrayIndex + count > array.Length) {
				throw new ArgumentException(message: "The destination range of items to copy must be within the destination GraphicsArray.");
			}

			var arrHandle = GCHandle.Alloc(array, GCHandleType.Pinned);

			var elemSize = Marshal.SizeOf(typeof(T));
			var srcPtr = GetUnsafeTempPointer(PointerMode.ReadOnly) + index * elemSize;
			var destPtr = arrHandle.AddrOfPinnedObject() + arrayIndex * elemSize;

			var size = elemSize * count;
			MemoryTools.MemCpy(destPtr, srcPtr, size);

			arrHandle.Free();
		}
		/// <summary>
		/// Copies set of primitives from an array.
		/// </summary>
		/// <param name="array">The source array.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
		/// <exception cref="ArgumentException">The source range of items to copy set is not within the
		/// source GraphicsArray, or the destination range of items to copy set is not within the destination
		/// GraphicsArray.</exception>
		/// <remarks>
		/// <para>This method performs a byte-by-byte copy from the array into the buffer.</para>
		/// </remarks>
		public void CopyFrom(T[] array)
			=> CopyFrom(0, array, 0, array.Length);
		/// <summary>
		/// Copies the set of primitives from an array.
		/// </summary>
		/// <param name="array">The source array.</param>
		/// <param name="arrayIndex">The index to start reading from on the source array.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="arrayIndex"/> is not greater than or equal to zero, or 
		/// <paramref name="arrayIndex"/> plus the size of elements of this GraphicsArray is greater
		/// than the size of the destination GraphicsArray.</exception>	
		/// <remarks>
		/// <para>This method performs a byte-by-byte copy from the array into the buffer.</para>
		/// </remarks>
		public void CopyFrom(T[] array, int arrayIndex)
			=> CopyFrom(0, array, arrayIndex, array.Length - arrayIndex);
		/// <summary>
		/// Copies the set of primitives to an array, but only copies a range of the items.
		/// </summary>
		/// <param name="index">The index to start copying from in this GraphicsArray.</param>
		/// <param name="array">The source array to read from.</param>
		/// <param name="arrayIndex">The destination index to start reading to on the source array.</param>
		/// <param name="count">The number of primitives to copy.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="index"/> and <paramref name="count"/> specify a range outside of
		/// the source GraphicsArray, or <paramref name="arrayIndex"/> plus the the source array.</exception>
		/// <remarks>
		/// <para>This method performs a byte-by-byte copy from the array into the buffer.</para>
		/// </remarks>
		public void CopyFrom(int index, T[] array, int arrayIndex, int count) {
			if (array == null) {
				throw new ArgumentNullException(paramName: nameof(array));
			}
			if (index < 0 || count < 0 || index + count > Size) {
				throw new ArgumentException(message: "The source range of items to copy must be within the source GraphicsArray.");
			}
			if (arrayIndex < 0 || arrayIndex + count > array.Length) {
				throw new ArgumentException(message: "The destination range of items to copy must be within the destination GraphicsArray.");
			}

			var arrHandle = GCHandle.Alloc(array, GCHandleType.Pinned);

			var elemSize = Marshal.SizeOf(typeof(T));
			var srcPtr = arrHandle.AddrOfPinnedObject() + arrayIndex * elemSize;
			var destPtr =
				GetUnsafeTempPointer(
					index == 0 && count == Size ?			// whole range?
					PointerMode.Overwrite :					// tell implementation to drop buffer content
					PointerMode.ReadWrite					// implementation does buffer sync (possibly costly)
					)
					+ index * elemSize;

			var size = elemSize * count;
			MemoryTools.MemCpy(destPtr, srcPtr, size);

			arrHandle.Free();
		}
		/// <summary>
		/// Creates an array containing all of the primitives in this set.
		/// </summary>
		/// <returns>An array containing all of the primitives in this GraphicsArray.</returns>
		/// <remarks>
		/// <para>This method performs a byte-by-byte copy from the buffer into the array.</para>
		/// </remarks>
		public T[] ToArray() {
			var array = new T[Size];
			CopyTo(array);
			return array;
		}
		#endregion
	}
}
