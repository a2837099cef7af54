using Halfling.Collections;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Halfling.Graphics
{
	/// <summary>
	/// A growable list of unmanaged elements backed by a GraphicsArray.
	/// </summary>
	public partial class GraphicsList<T> : ListBase<T>, IDisposable
		where T : unmanaged
	{
		/// <summary>
		/// Gets the element at the specified index in the GraphicsList.
		/// </summary>
		/// <param name="index">The index to retrieve the element from.</param>
		/// <returns>Returns the element at the specified index.</returns>
		public override T this[int index]
		{
			get
			{
				Debug.Assert(!_disposed);

				return _array[index];
			}

			set
			{
				Debug.Assert(!_disposed);

				_array[index] = value;
			}
		}

		/// <summary>
		/// The number of elements in this GraphicsList.
		/// </summary>
		public override int Count
		{
			get
			{
				Debug.Assert(!_disposed);

				return _count;
			}
		}

		public GraphicsArray<T> InternalArray
		{
			get => _array;
		}

		/// <summary>
		/// Initializes a new instance of the GraphicsList class.
		/// </summary>
		/// <param name="gfx">The graphics manager creating this list.</param>
		/// <param name="perfMode">The performance mode of this list.</param>
		public GraphicsList(GraphicsManager gfx, PerformanceMode perfMode)
			: this(gfx, 32, perfMode)
		{
		}

		/// <summary>
		/// Initializes a new instance of the GraphicsList class.
		/// </summary>
		/// <param name="gfx">The graphics manager creating this list.</param>
		/// <param name="initialCapacity">The initial capacity of this list.</param>
		/// <param name="perfMode">The performance mode of this list.</param>
		public GraphicsList(GraphicsManager gfx, int initialCapacity, PerformanceMode perfMode)
		{
			if(gfx == null) throw new ArgumentNullException("gfx");
			if(!Enum.IsDefined(typeof(PerformanceMode), perfMode)) throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode));
			if(perfMode == PerformanceMode.Immutable) throw new ArgumentException("Performance mode cannot be Immutable.", "perfMode");

			_array = gfx.CreateGraphicsArray<T>(initialCapacity, perfMode);
		}

		/// <summary>
		/// Releases the unmanaged resources used by the GraphicsList.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Releases the unmanaged resources used by the GraphicsList.
		/// </summary>
		/// <param name="disposing">A value indicating whether this method is being invoked by
		/// the Dispose method (true) or the destructor (false).</param>
		protected virtual void Dispose(bool disposing)
		{
			if(!_disposed)
			{
				if(disposing)
				{
					_array.Dispose();
				}

				_disposed = true;
			}
		}

		/// <summary>
		/// Retrieves a reference to an element in this GraphicsList by index.
		/// </summary>
		/// <param name="index">The index of the element to retrieve.</param>
		/// <param name="readOnly">Whether or not to flag the returned data as read-only. This prevents any
		/// modification to the CPU data buffer from getting synced back to the GPU buffer later. This flag
		/// is only advisory and may result in no memory isolation.</param>
		public ref T GetRef(int index, bool readOnly = false)
		{
			Debug.Assert(!_disposed);

			return ref _array.GetRef(index, false);
		}

		/// <summary>
		/// Adds a primitive into this GraphicsList.
		/// </summary>
		/// <param name="primitive">The primitive to add.</param>
		public override void Add(T primitive)
		{
			Debug.Assert(!_disposed);

			if(_count + 1 > _array.Size)
				// Allocate twice the needed storage to avoid resizing the array often.
				_array.Resize((int)((_count + 1) * 2f), true);

			// Copy the vertices
			_array[_count] = primitive;

			_count++;
		}

		/// <summary>
		/// Adds the provided primitives to this GraphicsList.
		/// </summary>
		/// <param name="primitives">The primitives to add to this GraphicsList.</param>
		public void AddRange(params T[] primitives)
		{
			Debug.Assert(!_disposed);

			if(primitives == null) throw new ArgumentNullException("primitives");

			int newLength = _count + primitives.Length;

			if(newLength > _array.Size)
				// Allocate twice the needed storage to avoid resizing the array often.
				_array.Resize((int)(newLength * 2f), true);

			_array.CopyFrom(_count, primitives);

			_count = newLength;
		}

		/// <summary>
		/// Removes an element from the batch.
		/// </summary>
		/// <param name="index">The index of the element to remove.</param>
		public override void RemoveAt(int index)
		{
			RemoveRange(index, 1);
		}

		/// <summary>
		/// Removes a range of elements from the batch.
		/// </summary>
		/// <param name="index">The index to begin removing from.</param>
		/// <param name="count">The number of elements to remove.</param>
		public override void RemoveRange(int index, int count)
		{
			Debug.Assert(!_disposed);

			if(index < 0) throw new ArgumentOutOfRangeException("index");
			if(count < 1) throw new ArgumentOutOfRangeException("count");
			if(index + count > _count) throw new ArgumentException("Index of last Quad must not be past end of batch.");

			int srcIndex = index + count;
			int srcCount = Count - srcIndex;

			// Shift the appropriate elements one towards the beginning to cover the gap.
			_array.CopyTo(srcIndex, _array, index, srcCount);

			_count -= count;
		}

		/// <summary>
		/// Removes a range of elements from the batch without retaining their order.
		/// </summary>
		/// <param name="index">The index to begin removing from.</param>
		/// <param name="count">The number of elements to remove.</param>
		public void FastRemoveRange(int index, int count)
		{
			Debug.Assert(!_disposed);

			if(index < 0) throw new ArgumentOutOfRangeException("index");
			if(count < 1) throw new ArgumentOutOfRangeException("count");
			if(index + count > _count) throw new ArgumentException("Index of last Quad must not be past end of batch.");

			int copyCount = Mathx.Min(_count - index - count, count);
			int srcIndex = _count - copyCount;

			// Shift the appropriate elements one towards the beginning to cover the gap.
			_array.CopyTo(srcIndex, _array, index, copyCount);

			_count -= count;
		}

		/// <summary>
		/// Inserts an element into the batch.
		/// </summary>
		/// <param name="index">The index to insert the Quad at.</param>
		/// <param name="primitive">The element to insert.</param>
		public override void Insert(int index, T primitive)
		{
			Debug.Assert(!_disposed);


			if(index < 0 || index > _count) throw new ArgumentOutOfRangeException("index");

			int newLength = _count + 1;

			if(newLength > _array.Size)
				// Allocate twice the needed storage to avoid resizing the array often.
				_array.Resize((int)(newLength * 2f), true);

			// Shift the appropriate elements one away from the beginning to cover the gap.
			_array.CopyTo(index, _array, index + 1, _count - index);

			// Copy the vertices
			_array[index] = primitive;

			_count = newLength;
		}

		/// <summary>
		/// Inserts a range of elements into the batch.
		/// </summary>
		/// <param name="index">The index to insert the range of elements at.</param>
		/// <param name="primitives">The elements to insert.</param>
		public void InsertRange(int index, T[] primitives)
		{
			Debug.Assert(!_disposed);


			if(index < 0 || index > _count) throw new ArgumentOutOfRangeException("index");
			if(primitives == null) throw new ArgumentNullException("primitives");


			int newLength = _count + primitives.Length;

			if(newLength > _array.Size)
				// Allocate twice the needed storage to avoid resizing the array often.
				_array.Resize((int)(newLength * 2f), true);

			// Shift the appropriate elements one away from the beginning to cover the gap.
			_array.CopyTo(index, _array, index + primitives.Length, _count - index);

			// Copy the vertices
			_array.CopyFrom(index, primitives);

			_count = newLength;
		}

		/// <summary>
		/// Replaces a range of elements in the batch with the elements from another batch.
		/// </summary>
		/// <param name="index">The index to replace elements at.</param>
		/// <param name="count">The number of elements to replace.</param>
		/// <param name="primitives">The elements to replace the specified range with.</param>
		public void ReplaceRange(int index, int count, T[] primitives)
		{
			Debug.Assert(!_disposed);


			if(primitives == null) throw new ArgumentNullException("primitives");
			if(index < 0 || index > _count) throw new ArgumentOutOfRangeException("index");
			if(count < 0 || index + count > _count) throw new ArgumentOutOfRangeException("count");

			int newLength = _count + primitives.Length - count;

			if(newLength > _array.Size)
				// Allocate twice the needed storage to avoid resizing the array often.
				_array.Resize((int)(newLength * 2f), true);

			// Shift the appropriate elements one away from the beginning to cover the gap / or in place for the replacement if the amounts are the same.
			_array.CopyTo(index + count, _array, index + primitives.Length, _count - index - count);

			// Copy the vertices
			_array.CopyFrom(index, primitives);

			_count = newLength;
		}

		/// <summary>
		/// Removes all elements from the batch.
		/// </summary>
		public override void Clear()
		{
			Debug.Assert(!_disposed);

			_count = 0;
		}

		/// <summary>
		/// A performance hint notifying the data that it was modified and should be re-uploaded.
		/// </summary>
		public void UploadHint()
		{
			Debug.Assert(!_disposed);

			_array.UploadHint();
		}

		#region CopyBatchItems

		/// <summary>
		/// Copies the contents of the GraphicsList to a GraphicsArray.
		/// </summary>
		/// <param name="array">The array to copy the elements of the GraphicsList to.</param>
		public void CopyTo(GraphicsArray<T> array)
		{
			CopyTo(0, array, 0, Count);
		}

		/// <summary>
		/// Copies the contents of the GraphicsList to a GraphicsArray.
		/// </summary>
		/// <param name="array">The array to copy the elements of the GraphicsList to.</param>
		/// <param name="arrayIndex">The index to begin copying to in the array.</param>
		public void CopyTo(GraphicsArray<T> array, int arrayIndex)
		{
			CopyTo(0, array, arrayIndex, Count);
		}

		/// <summary>
		/// Copies the contents of the GraphicsList to a GraphicsArray.
		/// </summary>
		/// <param name="index">The index to begin copying from this GraphicsList.</param>
		/// <param name="array">The array to copy the elements of the GraphicsList to.</param>
		/// <param name="arrayIndex">The index to begin copying to in the array.</param>
		/// <param name="count">The number of elements to copy.</param>
		public void CopyTo(int index, GraphicsArray<T> array, int arrayIndex, int count)
		{
			Debug.Assert(!_disposed);

			if(array == null) throw new ArgumentNullException("array");

			for(int i = 0; i < count; i++)
				array[i + arrayIndex] = this[i + index];
		}

		#endregion

		/// <summary>
		/// Draws all primitives in the list using the graphics manager.
		/// </summary>
		/// <param name="gfx">The graphics manager to draw the list with.</param>
		public void Draw(GraphicsManager gfx)
		{
			Draw(gfx, 0, _count);
		}

		/// <summary>
		/// Draws a subset of the primitives in the list using the graphics manager.
		/// </summary>
		/// <param name="gfx">The graphics manager to draw the list with.</param>
		/// <param name="index">The index to begin drawing.</param>
		/// <param name="count">The number of primitives to draw.</param>
		public void Draw(GraphicsManager gfx, int index, int count)
		{
			Debug.Assert(!_disposed);

			if(index < 0) throw new ArgumentOutOfRangeException("index");
			if(count < 0) throw new ArgumentOutOfRangeException("count");
			if(index + count > _count) throw new ArgumentException("Index of last primitive must not be past end of batch.");

			gfx.Draw(_array, index, count);

			if(_array.PerformanceMode == PerformanceMode.DynamicStreaming)
				_count = 0;
		}
	}
}
