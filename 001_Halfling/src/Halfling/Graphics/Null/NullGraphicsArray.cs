/*
 * Keeps primitives in a managed array and indexes it directly. GetUnsafeTempPointer pins that
 * array on first use and returns its address. Resize and Dispose free the pin, so the next pointer
 * request pins whichever array is current.
 */
using System;
using System.Runtime.InteropServices;

namespace Halfling.Graphics.Null
{
	/// <summary>
	/// A graphics array of <see cref="NullGraphicsManager"/>, kept in memory.
	/// </summary>
	public class NullGraphicsArray<T> : GraphicsArray<T> where T : struct, ICustomPrimitive
	{
		private T[] _items;
		/// <summary>
		/// Unallocated until the first pointer request, and freed again whenever the array may be
		/// replaced.
		/// </summary>
		private GCHandle _pin;

		public override T this[int i]
		{
			get { return _items[i]; }
			set { _items[i] = value; }
		}

		public override int Size => _items.Length;

		internal NullGraphicsArray(T[] items, PerformanceMode perfMode) : base(perfMode)
		{
			_items = items ?? throw new ArgumentNullException(nameof(items));
		}

		public override ref T GetRef(int index, bool readOnly = false)
		{
			return ref _items[index];
		}

		public override void Resize(int size, bool keepData = true)
		{
			if (size < 0) throw new ArgumentOutOfRangeException(nameof(size));
			// Array.Resize and new T[] both produce a new array, so the old pin is released first.
			// A later pointer request then pins the new array instead of the stale one.
			Unpin();
			if (keepData)
				Array.Resize(ref _items, size);
			else
				_items = new T[size];
		}

		public override IntPtr GetUnsafeTempPointer(bool readOnly)
		{
			// Immutable arrays hand out read-only pointers only.
			if (!readOnly && PerformanceMode == PerformanceMode.Immutable)
				throw new InvalidOperationException("Cannot get a writable temp pointer when PerformanceMode is Immutable.");
			if (!_pin.IsAllocated)
				_pin = GCHandle.Alloc(_items, GCHandleType.Pinned);
			return _pin.AddrOfPinnedObject();
		}

		protected override void Dispose(bool disposing)
		{
			Unpin();
			base.Dispose(disposing);
		}

		private void Unpin()
		{
			if (_pin.IsAllocated)
				_pin.Free();
		}
	}
}
