using System;
using Halfling.Performance;

namespace Halfling
{
    public class Cached<T>
    {
        #region Fields and properties

        private readonly Func<T> _calculate;

        private readonly LockObject _lockObj = new LockObject();

        private volatile Wrapper<T> _cachedResult;

        public T Value
        {
            get
            {
                // Don't lock unless we have to to avoid unnecessary contention.

                var result = _cachedResult;
                if (result != null)
                {
                    return result.Value;
                }

                lock (_lockObj)
                {
                    if (_cachedResult == null)
                    {
                        // Cached in volatile so that all cores will see the value.
                        _cachedResult = new Wrapper<T>(_calculate());
                    }

                    return _cachedResult.Value;
                }
            }
        }

        #endregion

        #region Constructors

        public Cached(Func<T> calculate)
        {
            if (calculate == null)
            {
                throw new ArgumentNullException("calculate");
            }

            _calculate = calculate;
        }

        #endregion

        /// <summary>
        /// Invalidates the cached result, requiring it to be recalculated the next demand for it.
        /// </summary>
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
