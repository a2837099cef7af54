using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Halfling.Graphics
{
	/// <summary>
	/// An array of unmanaged elements on the GPU that can be manipulated by the CPU with relative ease.
	/// Unlike normal arrays, this keeps a linked copy of the data on the CPU that it can sync up with the
	/// GPU later as needed.
	/// </summary>
	/// <typeparam name="T">The unmanaged type stored in this array.</typeparam>
	public abstract partial class GraphicsArray<T> : IDisposable, IEnumerable<T>
		where T : unmanaged
	{
		/// <summary>
		/// Initializes a new instance of the GraphicsArray class.
		/// </summary>
		/// <param name="perfMode">The performance mode of the array.</param>
		protected GraphicsArray(PerformanceMode perfMode)
		{
			if(!Enum.IsDefined(typeof(PerformanceMode), perfMode)) throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode));

			PerformanceMode = perfMode;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public virtual void UploadHint()
		{
		}

		public IEnumerator<T> GetEnumerator()
		{
			for(int i = 0; i < Size; ++i) yield return this[i];
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region CopyBatchItems

		public void CopyTo(GraphicsArray<T> array)
		{
			CopyTo(0, array, 0, Size);
		}

		public void CopyTo(GraphicsArray<T> array, int arrayIndex)
		{
			CopyTo(0, array, arrayIndex, Size);
		}

		public unsafe void CopyTo(int index, GraphicsArray<T> array, int arrayIndex, int count)
		{
			if(array == null) throw new ArgumentNullException("array");
			if(index < 0 || count < 0 || index + count > Size)
				throw new ArgumentException("The source range of items to copy must be within the source GraphicsArray.");

			if(arrayIndex < 0 || arrayIndex + count > array.Size)
				throw new ArgumentException("The destination range of items to copy must be within the destination GraphicsArray.");

			var thisPtr = GetUnsafeTempPointer(true);
			var otherPtr = array.GetUnsafeTempPointer(false);

			Buffer.MemoryCopy(thisPtr + index, otherPtr + arrayIndex, (long)sizeof(T) * count, (long)sizeof(T) * count);
		}

		public void CopyTo(T[] array)
		{
			CopyTo(0, array, 0, Size);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			CopyTo(0, array, arrayIndex, Size);
		}

		public unsafe void CopyTo(int index, T[] array, int arrayIndex, int count)
		{
			if(array == null) throw new ArgumentNullException("array");
			if(index < 0 || count < 0 || index + count > Size)
				throw new ArgumentException("The source range of items to copy must be within the source GraphicsArray.");

			if(arrayIndex < 0 || arrayIndex + count > array.Length)
				throw new ArgumentException("The destination range of items to copy must be within the destination GraphicsArray.");

			// Copy from us to destination.
			var thisPtr = GetUnsafeTempPointer(true);

			fixed(T* otherPtr = array)
				Unsafe.CopyBlock(otherPtr + arrayIndex, thisPtr + index, (uint)(count * sizeof(T)));
		}

		public void CopyFrom(T[] array)
		{
			CopyFrom(0, array, 0, array.Length);
		}

		public void CopyFrom(int index, T[] array)
		{
			CopyFrom(index, array, 0, array.Length);
		}

		public unsafe void CopyFrom(int index, T[] array, int arrayIndex, int count)
		{
			if(array == null) throw new ArgumentNullException("array");
			if(index < 0 || count < 0 || index + count > Size)
				throw new ArgumentException("The source range of items to copy must be within the source GraphicsArray.");

			if(arrayIndex < 0 || arrayIndex + count > array.Length)
				throw new ArgumentException("The destination range of items to copy must be within the destination GraphicsArray.");

			// Copy from other to us.
			var thisPtr = GetUnsafeTempPointer(false);

			fixed(T* otherPtr = array)
				Unsafe.CopyBlock(thisPtr + index, otherPtr + arrayIndex, (uint)(sizeof(T) * count));
		}

		#endregion

		public T[] ToArray()
		{
			var result = new T[Size];
			CopyTo(result);
			return result;
		}
	}
}
