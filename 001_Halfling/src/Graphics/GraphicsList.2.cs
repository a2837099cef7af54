/*
 * Two collections of structs are defined here. GraphicsArray<T> is a fixed-size block whose copies
 * move raw bytes through a temporary pointer from derived classes, pinning managed arrays while
 * they are used. GraphicsList<T> wraps one such array created by GraphicsManager and keeps its own
 * item count within the array's size. It grows the array on demand and passes it to
 * GraphicsManager for drawing. List edits shift items with the array's own CopyTo and CopyFrom, so
 * they share those bounds checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Halfling.Collections;

namespace Halfling.Graphics
{
	public abstract partial class GraphicsArray<T> : IDisposable, IEnumerable<T>
		where T : struct
	{
		/// <summary>
		/// Values outside the PerformanceMode enum, such as casts of arbitrary integers, are
		/// rejected before the mode is stored.
		/// </summary>
		protected GraphicsArray(PerformanceMode perfMode)
		{
			if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
				throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));

			PerformanceMode = perfMode;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// This does nothing here. Derived arrays override it to release what they hold, and
		/// Dispose calls it with true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// It is empty by default, so derived arrays may ignore the hint.
		/// </summary>
		public virtual void UploadHint()
		{
		}

		public IEnumerator<T> GetEnumerator()
		{
			// Enumeration covers all Size slots through the indexer.
			for (int i = 0; i < Size; i++)
				yield return this[i];
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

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
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			// For example, Size 10, index 8 and count 3 give 11 > 10, so it throws.
			if (index < 0 || count < 0 || index + count > Size)
				throw new ArgumentException("The source range of items to copy must be within the source GraphicsArray.");
			if (arrayIndex < 0 || arrayIndex + count > array.Size)
				throw new ArgumentException("The destination range of items to copy must be within the destination GraphicsArray.");

			// Byte offsets are the item index times Unsafe.SizeOf<T>. With a 16-byte T, index 3
			// starts 48 bytes in.
			var itemSize = Unsafe.SizeOf<T>();
			var src = (IntPtr)(GetUnsafeTempPointer(readOnly: true) + index * itemSize);
			var dest = (IntPtr)(array.GetUnsafeTempPointer(readOnly: false) + arrayIndex * itemSize);

			var byteCount = (uint)(itemSize * count);

			// Buffer.MemoryCopy takes the source first, then the destination. byteCount serves
			// both as the destination size limit and as the length to copy.
			Buffer.MemoryCopy(src.ToPointer(), dest.ToPointer(), byteCount, byteCount);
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
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			if (index < 0 || count < 0 || index + count > Size)
				throw new ArgumentException("The source range of items to copy must be within the source GraphicsArray.");
			if (arrayIndex < 0 || arrayIndex + count > array.Length)
				throw new ArgumentException("The destination range of items to copy must be within the destination GraphicsArray.");

			// Pinning stops the GC from moving the managed array while its address is used as a
			// raw pointer. The handle is freed after the copy.
			var gch = GCHandle.Alloc(array, GCHandleType.Pinned);
			var itemSize = Unsafe.SizeOf<T>();
			var src = (IntPtr)(GetUnsafeTempPointer(readOnly: true) + index * itemSize);
			var dest = gch.AddrOfPinnedObject() + arrayIndex * itemSize;

			var byteCount = (uint)(itemSize * count);

			// Unsafe.CopyBlock takes the destination before the source, the reverse of
			// Buffer.MemoryCopy.
			Unsafe.CopyBlock(dest.ToPointer(), src.ToPointer(), byteCount);

			gch.Free();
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
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			if (index < 0 || count < 0 || index + count > Size)
				throw new ArgumentException("The source range of items to copy must be within the source GraphicsArray.");
			if (arrayIndex < 0 || arrayIndex + count > array.Length)
				throw new ArgumentException("The destination range of items to copy must be within the destination GraphicsArray.");

			var gch = GCHandle.Alloc(array, GCHandleType.Pinned);
			var itemSize = Unsafe.SizeOf<T>();
			var src = gch.AddrOfPinnedObject() + arrayIndex * itemSize;
			var dest = (IntPtr)(GetUnsafeTempPointer(readOnly: false) + index * itemSize);

			var byteCount = (uint)(itemSize * count);

			Unsafe.CopyBlock(dest.ToPointer(), src.ToPointer(), byteCount);

			gch.Free();
		}

		public T[] ToArray()
		{
			// The result is sized to Size, so every slot is copied, not only used ones.
			var array = new T[Size];
			CopyTo(array);
			return array;
		}
	}

	public partial class GraphicsList<T> : ListBase<T>, IDisposable
		where T : struct
	{
		/// <summary>
		/// The list starts with room for 32 items.
		/// </summary>
		public GraphicsList(GraphicsManager gfx, PerformanceMode perfMode)
			: this(gfx, 32, perfMode)
		{
		}

		public GraphicsList(GraphicsManager gfx, int initialCapacity, PerformanceMode perfMode)
		{
			if (gfx == null)
				throw new ArgumentNullException(nameof(gfx));
			if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
				throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));
			// Immutable is refused because the list writes into and resizes its array.
			if (perfMode == PerformanceMode.Immutable)
				throw new ArgumentException("Performance mode cannot be Immutable.", nameof(perfMode));

			_array = gfx.CreateGraphicsArray<T>(initialCapacity, perfMode);
		}

		public override T this[int index]
		{
			get
			{
				// Debug.Assert runs only in debug builds, so use after Dispose goes unchecked in
				// release builds.
				Debug.Assert(!_disposed);
				return _array[index];
			}
			set
			{
				Debug.Assert(!_disposed);
				_array[index] = value;
			}
		}

		public override int Count
		{
			get
			{
				Debug.Assert(!_disposed);
				// The item count is tracked apart from the array's Size. Slots past it are spare
				// capacity.
				return _count;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// _disposed makes repeated calls do nothing. The array is disposed only when this is
		/// called with true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					_array.Dispose();
				}

				_disposed = true;
			}
		}

		public ref T GetRef(int index, bool readOnly = false)
		{
			Debug.Assert(!_disposed);
			return ref _array.GetRef(index, false);
		}

		public override void Add(T primitive)
		{
			Debug.Assert(!_disposed);
			// Growth doubles the needed count. With 32 items in a 32-slot array, adding one
			// resizes the array to 66.
			if (_count + 1 > _array.Size)
				_array.Resize((int)((_count + 1) * 2f), true);
			_array[_count] = primitive;
			++_count;
		}

		public void AddRange(params T[] primitives)
		{
			Debug.Assert(!_disposed);
			if (primitives == null)
				throw new ArgumentNullException(nameof(primitives));

			// For example, 10 items plus 5 new ones give 15. If the array holds 12 slots, it grows
			// to 30.
			var newCount = _count + primitives.Length;
			if (newCount > _array.Size)
				_array.Resize((int)(newCount * 2f), true);
			// New items are written right after the current last item.
			_array.CopyFrom(_count, primitives);
			_count = newCount;
		}

		public override void RemoveAt(int index)
		{
			RemoveRange(index, 1);
		}

		public override void RemoveRange(int index, int count)
		{
			Debug.Assert(!_disposed);
			if (index < 0)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (count < 1)
				throw new ArgumentOutOfRangeException(nameof(count));
			if (index + count > _count)
				throw new ArgumentException("Index of last Quad must not be past end of batch.");

			// The tail shifts left over the gap. Removing 3 at index 2 of 10 moves items 5..9 to
			// 2..6.
			var src = index + count;
			var srcCount = Count - src;
			_array.CopyTo(src, _array, index, srcCount);
			_count -= count;
		}

		/// <summary>
		/// This remove a range from a batch but alters the order of the primitives within by placing the last items at
		/// the index being removed. Use this function in cases where the order doesn't matter to improve copy performance.
		/// </summary>
		/// <param name="index">Index of the items to remove</param>
		/// <param name="count">Number of items to remove</param>
		public void FastRemoveRange(int index, int count)
		{
			Debug.Assert(!_disposed);
			if (index < 0)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (count < 1)
				throw new ArgumentOutOfRangeException(nameof(count));
			if (index + count > _count)
				throw new ArgumentException("Index of last Quad must not be past end of batch.");

			// At most count items move from the end into the gap. Removing 3 at index 2 of 10
			// copies items 7..9 to 2..4. Removing the last items copies nothing.
			var srcCount = Mathx.Min(_count - index - count, count);
			var src = _count - srcCount;
			_array.CopyTo(src, _array, index, srcCount);
			_count -= count;
		}

		public override void Insert(int index, T primitive)
		{
			Debug.Assert(!_disposed);
			// An index equal to _count is allowed and appends.
			if (index < 0 || index > _count)
				throw new ArgumentOutOfRangeException(nameof(index));

			var newCount = _count + 1;
			if (newCount > _array.Size)
				_array.Resize((int)(newCount * 2f), true);

			// The tail shifts right by one before the new item is written into the freed slot.
			_array.CopyTo(index, _array, index + 1, _count - index);
			_array[index] = primitive;
			_count = newCount;
		}

		public void InsertRange(int index, T[] primitives)
		{
			Debug.Assert(!_disposed);
			if (index < 0 || index > _count)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (primitives == null)
				throw new ArgumentNullException(nameof(primitives));

			var newCount = _count + primitives.Length;
			if (newCount > _array.Size)
				_array.Resize((int)(newCount * 2f), true);

			// This opens a gap of primitives.Length slots by moving the items from index onward to
			// the right.
			_array.CopyTo(index,
				array: _array,
				arrayIndex: index + primitives.Length,
				count: _count - index);

			// place new primitives into state vertex array
			_array.CopyFrom(index, primitives);

			_count = newCount;
		}

		public void ReplaceRange(int index, int count, T[] primitives)
		{
			Debug.Assert(!_disposed);
			if (primitives == null)
				throw new ArgumentNullException(nameof(primitives));
			if (index < 0 || index > _count)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (count < 0 || index + count > _count)
				throw new ArgumentOutOfRangeException(nameof(count));

			// For example, 10 items with 3 replaced at index 2 by 5 new ones give 12. The tail
			// 5..9 moves to 7..11, and the new items fill 2..6.
			var newCount = _count + primitives.Length - count;
			if (newCount > _array.Size)
				_array.Resize((int)(newCount * 2f), true);

			_array.CopyTo(index + count,
				array: _array,
				arrayIndex: index + primitives.Length,
				count: _count - index - count);

			// place new primitives into state vertex array
			_array.CopyFrom(index, primitives);

			_count = newCount;
		}

		public override void Clear()
		{
			Debug.Assert(!_disposed);
			// Only the count resets. The array contents and capacity stay.
			_count = 0;
		}

		public void UploadHint()
		{
			Debug.Assert(!_disposed);
			_array.UploadHint();
		}

		public void CopyTo(GraphicsArray<T> array)
		{
			CopyTo(0, array, 0, Count);
		}

		public void CopyTo(GraphicsArray<T> array, int arrayIndex)
		{
			CopyTo(0, array, arrayIndex, Count);
		}

		public void CopyTo(int index, GraphicsArray<T> array, int arrayIndex, int count)
		{
			Debug.Assert(!_disposed);
			if (array == null)
				throw new ArgumentNullException(nameof(array));

			// Items are copied one by one through both indexers rather than as a block, so any
			// range checking comes from those indexers.
			for (int i = 0; i < count; i++)
				array[i + arrayIndex] = this[i + index];
		}

		public void Draw(GraphicsManager gfx)
		{
			Draw(gfx, 0, _count);
		}

		public void Draw(GraphicsManager gfx, int index, int count)
		{
			Debug.Assert(!_disposed);
			if (index < 0)
				throw new ArgumentOutOfRangeException(nameof(index));
			if (count < 0)
				throw new ArgumentOutOfRangeException(nameof(count));
			if (index + count > _count)
				throw new ArgumentException("Index of last primitive must not be past end of batch.");

			gfx.Draw(_array, index, count);

			// In DynamicDiscard mode a draw empties the list, so the next Add starts again at slot
			// 0.
			if (_array.PerformanceMode == PerformanceMode.DynamicDiscard)
				_count = 0;
		}
	}
}
