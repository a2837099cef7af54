/*
 * Computes a value lazily on the first read of Value, keeps it until Invalidate, then recomputes
 * on the next read; the factory runs under a lock shared with Invalidate.
 */
using System;
using System.Runtime;

namespace Halfling.Performance
{
    public partial class Cached<T>
    {
        public T Value
        {
            get
            {
                // Reading the field once into a local stops a concurrent Invalidate from nulling
                // it between the check and the use; the re-check under the lock stops a second
                // computation.
                Wrapper<T> result = _cachedResult;
                if (result != null)
                {
                    return result.Value;
                }
                
                lock (_lockObj)
                {
                    if (_cachedResult == null)
                    {
                        _cachedResult = new Wrapper<T>(_calculate());
                    }

                    return _cachedResult.Value;
                }
            }
        }

        public Cached(Func<T> calculate)
        {
            _lockObj = new LockObject();
            if (calculate == null) { throw new ArgumentNullException(nameof(calculate)); }
            _calculate = calculate;
        }

        public void Invalidate()
        {
            lock (_lockObj)
            {
                _cachedResult = null;
            }
        }
        
        public static implicit operator T(Cached<T> cached)
        {
            return cached.Value;
        }
    }
}
