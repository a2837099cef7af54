/*
 * Keeps a graphics list of primitive structs in step with a list of handle objects, so that the
 * handle at position i reads and writes element i. Creating a primitive appends to both lists
 * together. Destroying a handle moves the last handle and its data into the freed slot, which
 * keeps both lists dense and the same length. Each handle holds its manager and its current index,
 * and a disposed handle drops both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Serialization;

namespace Halfling.Graphics
{
	public abstract class ManagedPrimitive<T> : IDisposable
		where T : struct, ICustomPrimitive
	{
		public abstract PrimitiveManager<T> Manager { get; }
		public abstract T Data { get; set; }

		protected ManagedPrimitive()
		{
		}

		public abstract void Dispose();
	}

	public partial class PrimitiveManager<T> : IEnumerable, IDisposable
		where T : struct, ICustomPrimitive
	{
		private GraphicsList<T> _list;
		/// <summary>
		/// Runs parallel to _list, with the same length and order, so a handle's position here is
		/// also its data's index there.
		/// </summary>
		private List<InternalManagedPrimitive> _managedPrimitives;
		private bool _disposed;

		public int Count
		{
			get { return _list.Count; }
		}

		public PrimitiveManager(GraphicsManager gfx)
			: this(gfx, PerformanceMode.Dynamic)
		{
		}
		public PrimitiveManager(GraphicsManager gfx, PerformanceMode perfMode)
		{
			if(gfx == null)
				throw new ArgumentNullException("gfx");

			_list = new GraphicsList<T>(gfx, perfMode);
			_managedPrimitives = new List<InternalManagedPrimitive>();
		}
		public PrimitiveManager(GraphicsManager gfx, int initialCapacity, PerformanceMode perfMode)
		{
			if(gfx == null)
				throw new ArgumentNullException("gfx");

			_list = new GraphicsList<T>(gfx, initialCapacity, perfMode);
			_managedPrimitives = new List<InternalManagedPrimitive>(initialCapacity);
		}

		public void Dispose()
		{
			Dispose(true);
		}
		protected virtual void Dispose(bool disposing)
		{
			if(!_disposed)
			{
				if(disposing)
				{
					_list.Dispose();
				}

				_disposed = true;
			}
		}

		public ManagedPrimitive<T> CreatePrimitive(T primitive)
		{
			// The index is read before either Add, so it equals the position where both appends
			// land.
			int index = _managedPrimitives.Count;
			InternalManagedPrimitive mp = new InternalManagedPrimitive(this, index);

			_managedPrimitives.Add(mp);
			_list.Add(primitive);

			return mp;
		}
		public bool DestroyPrimitive(ManagedPrimitive<T> mp)
		{
			if(mp == null)
				throw new ArgumentNullException("mp");

			InternalManagedPrimitive imp = mp as InternalManagedPrimitive;
			// Only handles made by this manager are accepted. A handle from another manager, or
			// one already disposed (whose Manager is then null), returns false.
			if(imp != null && imp.Manager == this)
			{
				imp.Dispose();
				return true;
			}
			else
			{
				return false;
			}
		}

		public void Clear()
		{
			// Always destroys the last handle, which takes the direct-removal branch in the
			// handle's Dispose, so no data is moved.
			while(Count > 0)
			{
				DestroyPrimitive(_managedPrimitives[Count - 1]);
			}
		}
		public void UploadHint()
		{
			_list.UploadHint();
		}
		public void Draw(GraphicsManager gfx)
		{
			_list.Draw(gfx);
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		public IEnumerator<ManagedPrimitive<T>> GetEnumerator()
		{
			return _managedPrimitives.GetEnumerator();
		}

		private partial class InternalManagedPrimitive : ManagedPrimitive<T>
		{
			private PrimitiveManager<T> _pm;
			private int _index;

			public override PrimitiveManager<T> Manager
			{
				get { return _pm; }
			}
			public override T Data
			{
				get { return _pm._list[_index]; }
				set { _pm._list[_index] = value; }
			}

			public InternalManagedPrimitive(PrimitiveManager<T> pm, int index)
			{
				_pm = pm;
				_index = index;
			}

			public override void Dispose()
			{
				// A null manager means the handle was already disposed, so a second Dispose does
				// nothing.
				if(_pm != null)
				{
					// Swap-remove: with four entries and this handle at 1, the handle at 3 moves
					// into slot 1 and slot 3 is removed, leaving three dense entries.
					InternalManagedPrimitive last =
						_pm._managedPrimitives[_pm._managedPrimitives.Count - 1];
					if(last == this)
					{
						_pm._managedPrimitives.RemoveAt(_index);
						_pm._list.RemoveAt(_index);
					}
					else
					{
						last.MoveIndex(_index);
					}

					_pm = null;
					_index = -1;
				}
			}

			private void MoveIndex(int newIndex)
			{
				_pm._managedPrimitives[newIndex] = this;
				// The data is copied out before the old slot is removed. _index still holds the
				// old position here and changes only at the end.
				_pm._list[newIndex] = _pm._list[_index];

				_pm._managedPrimitives.RemoveAt(_index);
				_pm._list.RemoveAt(_index);

				_index = newIndex;
			}
		}
	}
}
