using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Halfling.Graphics
{
	/// <summary>
	/// Manages drawing primitives.
	/// </summary>
	public partial class PrimitiveManager<T> : IEnumerable, IDisposable where T : unmanaged
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PrimitiveManager{T}"/> class.
		/// </summary>
		/// <param name="gfx">The graphics device on which to create the primitive data.</param>
		/// <param name="perfMode">The performance mode of the primitive data.</param>
		/// <exception cref="ArgumentNullException"><paramref name="gfx"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="perfMode"/> must be <see cref="PerformanceMode.Static"/> or <see cref="PerformanceMode.Dynamic"/>.</exception>
		public PrimitiveManager(GraphicsManager gfx, PerformanceMode perfMode)
		{
			if (gfx == null) throw new ArgumentNullException(nameof(gfx));
			if (perfMode == PerformanceMode.Immutable || perfMode == PerformanceMode.DynamicStreaming) throw new ArgumentException($"{nameof(perfMode)} cannot be {nameof(PerformanceMode.Immutable)} or {nameof(PerformanceMode.DynamicStreaming)}.", nameof(perfMode));
			_list = new GraphicsList<T>(gfx, perfMode);
			_managedPrimitives = new List<InternalManagedPrimitive>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PrimitiveManager{T}"/> class.
		/// </summary>
		/// <param name="gfx">The graphics device on which to create the primitive data.</param>
		/// <param name="initialCapacity">The initial element capacity to allocate on the device's memory.</param>
		/// <param name="perfMode">The performance mode of the primitive data.</param>
		/// <exception cref="ArgumentNullException"><paramref name="gfx"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="perfMode"/> must be <see cref="PerformanceMode.Static"/> or <see cref="PerformanceMode.Dynamic"/>.</exception>
		public PrimitiveManager(GraphicsManager gfx, int initialCapacity, PerformanceMode perfMode)
		{
			if (gfx == null) throw new ArgumentNullException(nameof(gfx));
			if (perfMode == PerformanceMode.Immutable || perfMode == PerformanceMode.DynamicStreaming) throw new ArgumentException($"{nameof(perfMode)} cannot be {nameof(PerformanceMode.Immutable)} or {nameof(PerformanceMode.DynamicStreaming)}.", nameof(perfMode));
			_list = new GraphicsList<T>(gfx, initialCapacity, perfMode);
			_managedPrimitives = new List<InternalManagedPrimitive>(initialCapacity);
		}

		/// <summary>
		/// Gets the count of primitives being managed.
		/// </summary>
		public int Count { get => _list.Count; }

		/// <inheritdoc/>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <inheritdoc cref="Dispose()"/>
		/// <param name="disposing">Whether we should dispose <see langword="managed"/> resources or not.</param>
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

		/// <summary>
		/// Creates a primitive to be managed.
		/// </summary>
		/// <param name="primitive">The managed primitive object wrapping the primitive.</param>
		public ManagedPrimitive<T> CreatePrimitive(T primitive)
		{
			Debug.Assert(!_disposed);
			var count = _managedPrimitives.Count;
			var r = new InternalManagedPrimitive(this, count);
			_managedPrimitives.Add(r);
			_list.Add(primitive);
			return r;
		}

		/// <summary>
		/// Destroys a primitive created by this primitive manager.
		/// </summary>
		/// <param name="mp">The primitive to destroy, which must have been created by this primitive manager.</param>
		/// <returns><see langword="true"/> if <paramref name="mp"/> was destroyed; <see langword="false"/> if <paramref name="mp"/> is already destroyed or was not created by this primitive manager.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="mp"/> is <see langword="null"/>.</exception>
		public bool DestroyPrimitive(ManagedPrimitive<T> mp)
		{
			Debug.Assert(!_disposed);
			if (mp == null) throw new ArgumentNullException(nameof(mp));
			if (mp is InternalManagedPrimitive impt && impt.Manager == this)
			{
				impt.Dispose();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Destroys all primitives, resulting in <see cref="Count"/> being 0.
		/// </summary>
		public void Clear()
		{
			Debug.Assert(!_disposed);
			while (Count > 0) DestroyPrimitive(_managedPrimitives[Count - 1]);
		}

		/// <inheritdoc cref="GraphicsList{T}.UploadHint"/>
		public void UploadHint()
		{
			Debug.Assert(!_disposed);
			_list.UploadHint();
		}

		/// <inheritdoc cref="GraphicsList{T}.Draw(GraphicsManager)"/>
		public void Draw(GraphicsManager gfx)
		{
			Debug.Assert(!_disposed);
			_list.Draw(gfx);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator over the managed primitives.
		/// </summary>
		public IEnumerator<ManagedPrimitive<T>> GetEnumerator()
		{
			Debug.Assert(!_disposed);
			return _managedPrimitives.GetEnumerator();
		}

		private partial class InternalManagedPrimitive : ManagedPrimitive<T>
		{
			public override PrimitiveManager<T> Manager
			{
				get
				{
					return _pm;
				}
			}
			public override T Data
			{
				get
				{
					Debug.Assert(_pm != null);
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
					var back = _pm._managedPrimitives[_pm._managedPrimitives.Count - 1];
					if (back == this)
					{
						_pm._managedPrimitives.RemoveAt(_index);
						_pm._list.RemoveAt(_index);
					}
					else
					{
						back.MoveIndex(_index);
					}
					_pm = null;
					_index = -1;
				}
			}

			private void MoveIndex(int newIndex)
			{
#pragma warning disable CA1031 // Do not catch general exception types
				try
				{
					_pm._managedPrimitives[newIndex] = this;
					_pm._list[newIndex] = _pm._list[_index];
				}
				catch
				{
					Logging.Logger.Log("_managedPrimitives.Count: " + _pm._managedPrimitives.Count);
					Logging.Logger.Log("newIndex: " + newIndex);
					Logging.Logger.Log("_list.Count: " + _pm._list.Count);
					Logging.Logger.Log("_index: " + _index);
					throw;
				}
#pragma warning restore CA1031 // Do not catch general exception types
				_pm._managedPrimitives.RemoveAt(_index);
				_pm._list.RemoveAt(_index);
				_index = newIndex;
			}
		}
	}
}
