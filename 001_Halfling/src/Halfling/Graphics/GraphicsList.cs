/*
 * Keeps a graphics list of struct primitives alongside a parallel list of handles, so callers can
 * edit or remove an element through a handle even as its position changes. CreatePrimitive appends
 * at the same index in both lists. Destroying a handle moves the last element into the freed slot
 * and shrinks both lists by one, then updates the moved handle's stored index. Both lists
 * therefore stay packed and in step, and element order is not creation order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Halfling.Graphics
{
	public abstract partial class ManagedPrimitive<T> : IDisposable
		where T : struct
	{
		protected ManagedPrimitive()
		{
		}
	}

	public partial class PrimitiveManager<T> : IEnumerable, IDisposable
		where T : struct
	{
		public int Count => _list.Count;

		public PrimitiveManager(GraphicsManager gfx, PerformanceMode perfMode)
		{
			if (gfx == null)
				throw new ArgumentNullException(nameof(gfx));
			// Only these two performance modes are refused; after creation, elements are
			// overwritten and removed in place through the handles.
			if (perfMode == PerformanceMode.Immutable || perfMode == PerformanceMode.DynamicDiscard)
				throw new ArgumentException($"{nameof(perfMode)} cannot be Immutable or DynamicDiscard.", nameof(perfMode));
			
			_list = new GraphicsList<T>(gfx, perfMode);
			_managedPrimitives = new List<InternalManagedPrimitive>();
		}

		public PrimitiveManager(GraphicsManager gfx, int initialCapacity, PerformanceMode perfMode)
		{
			if (gfx == null)
				throw new ArgumentNullException(nameof(gfx));
			if (perfMode == PerformanceMode.Immutable || perfMode == PerformanceMode.DynamicDiscard)
				throw new ArgumentException($"{nameof(perfMode)} cannot be Immutable or DynamicDiscard.", nameof(perfMode));
			
			_list = new GraphicsList<T>(gfx, initialCapacity, perfMode);
			_managedPrimitives = new List<InternalManagedPrimitive>(initialCapacity);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					_list.Dispose();
				}

				_disposed = true;
			}
		}

		public ManagedPrimitive<T> CreatePrimitive(T primitive)
		{
			Debug.Assert(!_disposed);
			
			// The new handle's index equals the current count, which is the slot _list.Add fills
			// next; with 3 primitives, the new one gets index 3 in both lists.
			var index = _managedPrimitives.Count;
			var mp = new InternalManagedPrimitive(this, index);
			
			_managedPrimitives.Add(mp);
			_list.Add(primitive);

			return mp;
		}

		public bool DestroyPrimitive(ManagedPrimitive<T> mp)
		{
			Debug.Assert(!_disposed);
			
			if (mp == null)
				throw new ArgumentNullException(nameof(mp));
			
			var imp = mp as InternalManagedPrimitive;
			// A handle from another manager is left alone and yields false. So is a handle already
			// destroyed, whose Manager is then null.
			if (imp != null && imp.Manager == this)
			{
				imp.Dispose();
				return true;
			}
			return false;
		}

		public void Clear()
		{
			Debug.Assert(!_disposed);
			
			// Destroying from the end always takes the last-element path, so nothing is moved.
			while (Count > 0)
				DestroyPrimitive(_managedPrimitives[Count - 1]);
		}

		public void UploadHint()
		{
			Debug.Assert(!_disposed);
			
			_list.UploadHint();
		}

		public void Draw(GraphicsManager gfx)
		{
			Debug.Assert(!_disposed);
			
			_list.Draw(gfx);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<ManagedPrimitive<T>> GetEnumerator()
		{
			Debug.Assert(!_disposed);
			
			// Handles come out in current storage order, which destroying reshuffles.
			return (IEnumerator<ManagedPrimitive<T>>)_managedPrimitives.GetEnumerator();
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////

		private partial class InternalManagedPrimitive : ManagedPrimitive<T>
		{
			public override PrimitiveManager<T> Manager => _pm;

			public override T Data
			{
				get
				{
					Debug.Assert(_pm != null);
					// Reads through the current index, which MoveIndex keeps updated, so the
					// handle still reaches its own element after swaps.
					return _pm._list[_index];
				}
				set
				{
					Debug.Assert(_pm != null);
					_pm._list[_index] = value;

				}
			}

			public InternalManagedPrimitive(PrimitiveManager<T> pm, int index)
			{
				_pm = pm;
				_index = index;
			}

			public override void Dispose()
			{
				if (_pm != null)
				{
					// Swap-removal: with handles at 0, 1 and 2, disposing index 0 moves handle 2
					// into slot 0 and both lists drop to length 2. Disposing index 2 just removes
					// the end.
					var last = _pm._managedPrimitives[_pm._managedPrimitives.Count - 1];
					if (last == this)
					{
						_pm._managedPrimitives.RemoveAt(_index);
						_pm._list.RemoveAt(_index);
					}
					else
					{
						last.MoveIndex(_index);
					}
					// Nulling the manager makes a second Dispose do nothing and makes
					// DestroyPrimitive reject this handle.
					_pm = null;
					_index = -1;
				}
			}

			/// <summary>
			/// Called on the last handle. It copies its entry and data into newIndex, then removes
			/// the old end slot, which is its own _index.
			/// </summary>
			void MoveIndex(int newIndex)
			{
				try
				{
					_pm._managedPrimitives[newIndex] = this;
					_pm._list[newIndex] = _pm._list[_index];
				}
				catch
				{
					// Logs both list sizes and both indices before rethrowing the original
					// exception.
					Halfling.Logging.Logger.Log("_managedPrimitives.Count: " + _pm._managedPrimitives.Count);
					Halfling.Logging.Logger.Log("newIndex: " + newIndex);
					Halfling.Logging.Logger.Log("_list.Count: " + _pm._list.Count);
					Halfling.Logging.Logger.Log("_index: " + _index);
					throw;
				}
				
				_pm._managedPrimitives.RemoveAt(_index);
				_pm._list.RemoveAt(_index);

				_index = newIndex;
			}
		}
	}
}
