/*
 * Computes a value lazily through the supplied function and caches it; double-checked locking lets
 * concurrent readers share one result, and Invalidate makes the next read recompute.
 */
using System;

namespace Halfling.Performance
{
	public class Cached<T>
	{
		private Wrapper<T> _cachedResult;
		private Func<T> _calculate;
		private readonly LockObject _lockObj = new LockObject();

		public T Value {
			get {
				// Reading into a local keeps a concurrent Invalidate from nulling the field
				// between the check and the read.
				var tempResult = this._cachedResult;

				if (tempResult != null) { // Exists outside lock
					return tempResult.Value;
				}

				lock (this._lockObj) {
					// Checked again because another thread may have computed the value while this
					// one waited for the lock.
					if (this._cachedResult == null) {
						this._cachedResult = new Wrapper<T>(this._calculate());
					}

					return this._cachedResult.Value;
				}
			}
		}

		/// <summary>
		/// Creates an object that lazily calculates the value requested through "Value".
		/// </summary>
		public Cached(Func<T> calculate) {
			if (calculate == null) throw new ArgumentNullException("calculate");
			this._calculate = calculate;
		}

		public void Invalidate() {
			lock (this._lockObj) {
				this._cachedResult = null;
			}
		}

		public static implicit operator T(Cached<T> cached) {
			return cached.Value;
		}
	}
}
