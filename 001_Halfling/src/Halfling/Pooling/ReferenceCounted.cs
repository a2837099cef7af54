using System;

// ReSharper disable once CheckNamespace

namespace Halfling.Pooling
{
	/// <summary>
	/// This is a super duper simple and stupid manual reference counter.
	/// It destroys the object when the reference count reaches 0.
	/// Use Retain() and Release() as needed.
	/// </summary>
	public abstract partial class ReferenceCounted : IDisposable
	{
		/// <summary>
		/// Gets whether this object has been destroyed.
		/// </summary>
		public bool IsDestroyed { get { return _refCount == 0; } }

		protected internal int _refCount;

		/// <summary>
		/// Indicates the object is going into use.
		/// </summary>
		/// <returns>The return is for backwards compatibility.</returns>
		public IDisposable Retain()
		{
			if (IsDestroyed) throw new InvalidOperationException("Cannot retain an object whose reference count is zero and thus has been destroyed.");

			_refCount += 1;
			return this;
		}

		/// <summary>
		/// Indicates the object is no longer being used and it can be reused or destroyed.
		/// </summary>
		public void Release()
		{
			if (IsDestroyed) throw new InvalidOperationException("Cannot further release an object whose reference count is zero and thus has been destroyed.");

			_refCount -= 1;
			if (_refCount == 0) Destroy();
		}

		void IDisposable.Dispose() { Release(); }

		protected ReferenceCounted()
		{
			_refCount = 1;
		}
	}
}
