using System;
using System.Collections; using System.Collections.Generic;

namespace Halfling.Graphics
{
	/// <summary>
	/// Represents a device-managed buffer for primitives.
	/// </summary>
	/// <typeparam name="T">The type of primitive this buffer stores.</typeparam>
	public abstract class GraphicsArray<T> : IDisposable, IEnumerable<T> where T : struct
	{
		#region Indexers
		/// <summary>
		/// Gets or sets the primitive at the given index.
		/// </summary>
		/// <param name="i">The index of the primitive to get or set.</param>
		/// <returns>The primitive at the given index.</returns>
		public abstract T this[int i] { get; set; }
		#endregion

		#region Properties
		/// <summary>
		/// Gets the allocated size of this buffer.
		/// </summary>
		public abstract int Size { get; }

		/// <summary>
		/// Gets how the device keeps this buffer.
		/// </summary>
		public PerformanceMode PerformanceMode { get; }
		#endregion

		#region Constructors
		protected GraphicsArray(PerformanceMode perfMode)
		{
			if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
				throw new System.ComponentModel.InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));

			PerformanceMode = perfMode;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Resizes this buffer to a new size.
		/// </summary>
		/// <param name="size">The new size of this buffer.</param>
		public virtual void Resize(int size) { Resize(size, true); }

		/// <summary>
		/// Resizes this buffer to a new size, keeping or dropping the data in it.
		/// </summary>
		public abstract void Resize(int size, bool keepData = true);

		/// <summary>
		/// Gets a reference to the primitive at the given index.
		/// </summary>
		public abstract ref T GetRef(int index, bool readOnly = false);

		/// <summary>
		/// Gets a pointer to the data of this buffer, valid until the buffer is next changed or resized.
		/// </summary>
		public abstract IntPtr GetUnsafeTempPointer(bool readOnly);
		
		/// <summary>
		/// Applies changes made to the data in this buffer.
		/// </summary>
		public virtual void Apply() { }

		/// <summary>
		/// Tells the device that the data may be uploaded now; devices that buffer changes override this.
		/// </summary>
		public virtual void UploadHint() { }
		#endregion

		#region Dispose
		/// <summary>
		/// Disposes this buffer.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Disposes this buffer.
		/// </summary>
		/// <param name="disposing">true if disposing, false if finalizing.</param>
		protected virtual void Dispose(bool disposing) { }
		#endregion

		#region IEnumerable<T> Members
		/// <summary>
		/// Gets an enumerator for enumerating this buffer.
		/// </summary>
		/// <returns>An enumerator for enumerating the primitives in this buffer.</returns>
		public IEnumerator<T> GetEnumerator()
		{
			// Loop through all primitives and return them.
			for(int i = 0; i < Size; i++) {
				yield return this[i];
			}
		}
		#endregion

		#region IEnumerable Members
		/// <summary>
		/// Gets an enumerator for enumerating this buffer.
		/// </summary>
		/// <returns>An enumerator for enumerating the primitives in this buffer.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			// Delegate to GetEnumerator.
			return GetEnumerator();
		}
		#endregion

		#region Copying
		/// <summary>
		/// Copies the entire buffer to another buffer starting at index 0.
		/// </summary>
		/// <param name="array">The buffer to copy the data to.</param>
		public void CopyTo(GraphicsArray<T> array)
		{
			// Delegate to ranged version.
			CopyTo(0, array, 0, Size);
		}

		/// <summary>
		/// Copies the entire buffer to another buffer starting at a specified index.
		/// </summary>
		/// <param name="array">The buffer to copy the data to.</param>
		/// <param name="arrayIndex">The index within the given buffer to start copying data to.</param>
		public void CopyTo(GraphicsArray<T> array, int arrayIndex)
		{
			// Delegate to ranged version.
			CopyTo(0, array, arrayIndex, Size);
		}

		/// <summary>
		/// Copies a range of primitives from this buffer to the given buffer.
		/// </summary>
		/// <param name="index">The index of the first primitive in this buffer to be copied.</param>
		/// <param name="array">The buffer to copy the data into.</param>
		/// <param name="arrayIndex">The index within the given buffer to start copying data.</param>
		/// <param name="count">The number of primitives to copy.</param>
		public void CopyTo(int index, GraphicsArray<T> array, int arrayIndex, int count)
		{
			// Check for invalid arguments.
			if(array == null) {
				throw new ArgumentNullException("array");
			}

			// Copy all primitives.
			for(int i = 0; i < count; i++) {
				array[i + arrayIndex] = this[i + index];
			}
		}

		/// <summary>
		/// Copies the entire buffer to a normal array starting at index 0.
		/// </summary>
		/// <param name="array">The array to copy the data to.</param>
		public void CopyTo(T[] array)
		{
			// Delegate to ranged version.
			CopyTo(0, array, 0, Size);
		}

		/// <summary>
		/// Copies the entire buffer to a normal array starting at a specified index.
		/// </summary>
		/// <param name="array">The array to copy the data to.</param>
		/// <param name="arrayIndex">The index within the given array to start copying data to.</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			// Delegate to ranged version.
			CopyTo(0, array, arrayIndex, Size);
		}

		/// <summary>
		/// Copies a range of primitives from this buffer to the given array.
		/// </summary>
		/// <param name="index">The index of the first primitive in this buffer to be copied.</param>
		/// <param name="array">The array to copy the data into.</param>
		/// <param name="arrayIndex">The index within the given array to start copying data.</param>
		/// <param name="count">The number of primitives to copy.</param>
		public void CopyTo(int index, T[] array, int arrayIndex, int count)
		{
			// Check for invalid arguments.
			if(array == null) {
				throw new ArgumentNullException("array");
			}

			// Copy all primitives.
			for(int i = 0; i < count; i++) {
				array[i + arrayIndex] = this[i + index];
			}
		}

		/// <summary>
		/// Converts this buffer to an array of primitives.
		/// </summary>
		/// <returns>An array of primitives created from this buffer.</returns>
		public T[] ToArray()
		{
			// Create the return array.
			T[] ret = new T[Size];

			// Copy this buffer's data to the array.
			CopyTo(ret);

			// Return the result.
			return ret;
		}
		#endregion
	}
}
