/*
 * Counts owners of an object, starting at one on construction. Retain adds one, and Release, also
 * reached through Dispose, subtracts one and calls Destroy when the count reaches zero. Any Retain
 * or Release after that throws.
 */
using System;

namespace Halfling.Pooling
{
    public abstract partial class ReferenceCounted : IDisposable
    {
        protected ReferenceCounted()
        {
            _refCount = 1;
        }


        public bool IsDestroyed => _refCount == 0;

        /// <summary>
        /// Returns itself as IDisposable so a using block pairs each Retain with a Release.
        /// </summary>
        public IDisposable Retain()
        {
            if (IsDestroyed)
                throw new InvalidOperationException(
                    $"Cannot retain an object whose reference count is zero and thus has been destroyed.");

            _refCount++;
            return this;
        }
        public void Release()
        {
            if (IsDestroyed)
                throw new InvalidOperationException(
                    $"Cannot further release an object whose reference count is zero and thus has been destroyed.");

            _refCount--;

            if (_refCount == 0)
                Destroy();
        }


        void IDisposable.Dispose()
        {
            Release();
        }
    }
}
