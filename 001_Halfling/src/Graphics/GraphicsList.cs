using System;
using System.Collections; using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Graphics
{
	/// <summary>
	/// Represents a renderable sequence of custom primitives.
	/// </summary>
	/// <typeparam name="T">The type of primitive this batch contains.</typeparam>
	public class GraphicsList<T> : ListBase<T>, IRenderable, IDisposable where T : struct, ICustomPrimitive
	{
		#region Private fields
		private const int INIT_ARRAY_SIZE = 32;
		private const float ARRAY_RESIZE_RATIO = 2f;
		private readonly GraphicsArray<T> _array;
		private int _count;
		private bool _disposed;
		#endregion

		#region ListBase<T> Overrides
		/// <summary>
		/// Gets or sets the primitive at the given index.
		/// </summary>
		/// <param name="index">The index of the primitive to get or set.</param>
		/// <returns>The primitive at the given index.</returns>
		public override T this[int index]
		{
			get
			{
				if(_disposed) {
					throw new ObjectDisposedException(GetType().FullName);
				}

				return _array[index];
			}
			set
			{
				if(_disposed) {
					throw new ObjectDisposedException(GetType().FullName);
				}

				_array[index] = value;
			}
		}

		/// <summary>
		/// Gets the number of primitives stored in the batch.
		/// </summary>
		public override int Count
		{
			get
			{
				if(_disposed) {
					throw new ObjectDisposedException(GetType().FullName);
				}

				return _count;
			}
		}
		#endregion

		#region Initialization
		/// <summary>
		/// Creates a batch for drawing.
		/// </summary>
		/// <param name="ren">The renderer that will draw this batch.</param>
		public GraphicsList(Renderer ren) : this(ren, INIT_ARRAY_SIZE)
		{
		}

		/// <summary>
		/// Creates a batch for drawing.
		/// </summary>
		/// <param name="ren">The renderer that will draw this batch.</param>
		/// <param name="initialCapacity">The initial storage size of this batch.</param>
		public GraphicsList(Renderer ren, int initialCapacity)
		{
			// Check for invalid parameters.
			if(ren == null) {
				throw new ArgumentNullException("ren");
			}

			// Initialize fields
			_array = ren.CreateGraphicsArray<T>(initialCapacity);
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Disposes this batch.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Disposes this batch.
		/// </summary>
		/// <param name="disposing">true if disposing, false if finalizing.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Check whether or not we have already been disposed.
			if(!_disposed) {
				// Free managed resources.
				if(disposing) {
					_array.Dispose();
				}

				// Set flag.
				_disposed = true;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Adds a primitive to the end of the batch.
		/// </summary>
		/// <param name="primitive">The primitive to add.</param>
		public override void Add(T primitive)
		{
			// Resize array if needed.
			if(_count + 1 > _array.Size) {
				_array.Resize((int)((_count + 1) * ARRAY_RESIZE_RATIO));
			}

			// Insert primitive.
			_array[_count] = primitive;
			_count++;
		}

		/// <summary>
		/// Adds a number of primitives to the end of the batch.
		/// </summary>
		/// <param name="primitives">The primitives to add to the batch.</param>
		public void AddRange(params T[] primitives)
		{
			// Check for null argument.
			if(primitives == null) {
				throw new ArgumentNullException("primitives");
			}

			// Resize array if needed.
			if(_count + primitives.Length > _array.Size) {
				_array.Resize((int)((_count + primitives.Length) * ARRAY_RESIZE_RATIO));
			}

			// Add each primitive in the collection.
			for(int i = 0; i < primitives.Length; i++) {
				_array[_count] = primitives[i];
				_count++;
			}
		}

		/// <summary>
		/// Removes the primitive at the given index from this batch.
		/// </summary>
		/// <param name="index">The index of the primitive to remove.</param>
		public override void RemoveAt(int index)
		{
			// Delegate to RemoveRange.
			RemoveRange(index, 1);
		}

		/// <summary>
		/// Removes a range of primitives from the batch.
		/// </summary>
		/// <param name="index">The index of the first primitive to remove.</param>
		/// <param name="count">The number of primitives to remove.</param>
		public override void RemoveRange(int index, int count)
		{
			// Check for invalid arguments.
			if(index < 0) {
				throw new ArgumentOutOfRangeException("index");
			}
			if(count < 1) {
				throw new ArgumentOutOfRangeException("count");
			}
			if(index + count > _count) {
				throw new ArgumentException("Index of last Quad must not be past end of batch.");
			}

			// Shift elements.
			for(int i = index; i < _count - count; i++) {
				_array[i] = _array[i + count];
			}

			// Update count.
			_count -= count;
		}

		/// <summary>
		/// Inserts a primitive into this batch at the given index.
		/// </summary>
		/// <param name="index">The index to insert the primitive at.</param>
		/// <param name="primitive">The primitive to insert.</param>
		public override void Insert(int index, T primitive)
		{
			// Forward to ReplaceRange.
			ReplaceRange(index, 0, primitive);
		}

		/// <summary>
		/// Inserts a collection of primitives into this batch starting at the given index.
		/// </summary>
		/// <param name="index">The index to insert the primitives at.</param>
		/// <param name="primitives">The primitives to insert into the batch.</param>
		public void InsertRange(int index, params T[] primitives)
		{
			// Forward to ReplaceRange.
			ReplaceRange(index, 0, primitives);
		}

		/// <summary>
		/// Inserts a collection of primitives into this batch starting at the given index.
		/// </summary>
		/// <param name="index">The index to insert the primitives at.</param>
		/// <param name="primitives">The primitives to insert into the batch.</param>
		public void InsertRange(int index, IList<T> primitives)
		{
			// Forward to ReplaceRange.
			ReplaceRange(index, 0, primitives);
		}

		/// <summary>
		/// Replaces a range of primitives in the batch, possibly changing the number of primitives
		/// in the batch in the process.
		/// </summary>
		/// <param name="index">The index to insert the primitives at.</param>
		/// <param name="count">The number of primitives to remove from their starting index.</param>
		/// <param name="primitives">The primitives to insert in the batch.</param>
		public void ReplaceRange(int index, int count, params T[] primitives)
		{
			ReplaceRange(index, count, (IList<T>)primitives);
		}

		/// <summary>
		/// Replaces a range of primitives in the batch, possibly changing the number of primitives
		/// in the batch in the process.
		/// </summary>
		/// <param name="index">The index to insert the primitives at.</param>
		/// <param name="count">The number of primitives to remove from their starting index.</param>
		/// <param name="primitives">The primitives to insert in the batch.</param>
		public void ReplaceRange(int index, int count, IList<T> primitives)
		{
			// Check argument.
			if(primitives == null) {
				throw new ArgumentNullException("primitives");
			}
			if(index < 0 || index > _count) {
				throw new ArgumentOutOfRangeException("index");
			}
			if(count < 0 || index + count > _count) {
				throw new ArgumentOutOfRangeException("count");
			}

			// Do we need to resize the array to insert the given elements?
			int newCount = _count + primitives.Count - count;
			if(newCount > _array.Size) {
				_array.Resize((int)(newCount * ARRAY_RESIZE_RATIO));
			}

			// Are we inserting at all?
			int shift = newCount - _count;
			if(shift > 0) {
				// We are inserting primitives.
				_count = newCount;
				for(int i = _count - 1; i >= index + shift; i--) {
					_array[i] = _array[i - shift];
				}
			} else if(shift < 0) {
				// We are removing primitives.
				_count = newCount;
				for(int i = index + primitives.Count; i < _count; i++) {
					_array[i] = _array[i - shift];
				}
			}

			// Insert the elements at the given index.
			for(int i = 0; i < primitives.Count; i++) {
				_array[index + i] = primitives[i];
			}
		}

		/// <summary>
		/// Clears all primitives from this batch.
		/// </summary>
		public override void Clear()
		{
			_count = 0;
		}

		/// <summary>
		/// Applies changes made to the primitives in this batch.
		/// </summary>
		public void Apply()
		{
			// Forward to array.
			_array.Apply();
		}
		#endregion

		#region Copying
		/// <summary>
		/// Copies the entire batch to another buffer starting at index 0.
		/// </summary>
		/// <param name="array">The buffer to copy the data to.</param>
		public void CopyTo(GraphicsArray<T> array)
		{
			// Delegate to ranged version.
			CopyTo(0, array, 0, Count);
		}

		/// <summary>
		/// Copies the entire batch to another buffer starting at a specified index.
		/// </summary>
		/// <param name="array">The buffer to copy the data to.</param>
		/// <param name="arrayIndex">The index within the given buffer to start copying data to.</param>
		public void CopyTo(GraphicsArray<T> array, int arrayIndex)
		{
			// Delegate to ranged version.
			CopyTo(0, array, arrayIndex, Count);
		}

		/// <summary>
		/// Copies a range of primitives from this batch to the given buffer.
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
		#endregion

		#region Drawing
		/// <summary>
		/// Draws the primitives in this batch.
		/// </summary>
		/// <param name="ren">The renderer to draw the primitives with.</param>
		public void Draw(Renderer ren)
		{
			// Delegate to ranged version.
			Draw(ren, 0, _count);
		}

		/// <summary>
		/// Draws a range of primitives in this batch.
		/// </summary>
		/// <param name="ren">The renderer to draw the primitives with.</param>
		/// <param name="index">The index to start drawing from.</param>
		/// <param name="count">The number of primitives to draw.</param>
		public void Draw(Renderer ren, int index, int count)
		{
			// Check for invalid arguments.
			if(ren == null) {
				throw new ArgumentNullException("ren");
			}
			if(_disposed) {
				throw new ObjectDisposedException(GetType().FullName);
			}
			if(index < 0) {
				throw new ArgumentException("index");
			}
			if(count < 0) {
				throw new ArgumentException("count");
			}
			if(index + count > _count) {
				throw new ArgumentException("Index of last primitive must not be past end of batch.");
			}

			// Draw array.
			ren.Draw(_array, index, count);
		}
		#endregion
	}
}
