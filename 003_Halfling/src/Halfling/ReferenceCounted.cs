/*
 * A base class for objects that start with one reference and call Destroy when Release brings the
 * count to zero. Retain and Release throw once that has happened. Dispose counts as one Release.
 */
using System;

namespace Halfling {
    public abstract class ReferenceCounted : IReferenceCounted, IDisposable {
        public bool IsDestroyed { get { return this._refCount == 0; } }

        protected ReferenceCounted() { }

        public void Retain() {
            if(this.IsDestroyed) throw new InvalidOperationException("Cannot retain an object whose reference count is zero and thus has been destroyed.");

            ++this._refCount;
        }
        public void Release() {
            if(this.IsDestroyed) throw new InvalidOperationException("Cannot further release an object whose reference count is zero and thus has been destroyed.");

            --this._refCount;
            if(this._refCount == 0) {
                this.Destroy();
            }
        }

        protected abstract void Destroy();

        void IDisposable.Dispose() { this.Release(); }

        /// <summary>
        /// Starts at 1, so the creator holds the first reference and must release it for Destroy to
        /// run.
        /// </summary>
        protected int _refCount = 1;
    }
}
