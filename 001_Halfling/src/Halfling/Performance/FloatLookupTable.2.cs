using System;
using System.Runtime.CompilerServices;

namespace Halfling.Performance
{
    /// <summary>
    /// Provides a simple lookup table for evenly-spaced float functions.
    /// </summary>
    public partial class FloatLookupTable
    {
        /// <summary>
        /// Gets or sets the minimum t-value.
        /// </summary>
        public float MinT
        {
            get
            {
                return _minT;
            }
            set
            {
                _minT = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum t-value.
        /// </summary>
        public float MaxT
        {
            get
            {
                return MinT + _tRange;
            }
            set
            {
                _tRange = value - MinT;
            }
        }

        /// <summary>
        /// Gets the size of the internal lookup table.
        /// </summary>
        public int TableSize
        {
            get
            {
                return _table.Length;
            }
        }

        /// <summary>
        /// Gets or sets the table item at the specified raw table index.
        /// </summary>
        public float this[int index]
        {
            get 
            {
                return _table[index];
            }
            set
            {
                _table[index] = value;
            }
        }

        /// <summary>
        /// Initializes a new lookup table.
        /// </summary>
        /// <param name="minT">The minimum t-value.</param>
        /// <param name="maxT">The maximum t-value.</param>
        /// <param name="tableSize">The size of the table. Must be at least 1.</param>
        public FloatLookupTable(float minT, float maxT, int tableSize)
        {
            if (tableSize < 1)
            {
                throw new ArgumentOutOfRangeException("tableSize");
            }
            
            MinT = minT;
            MaxT = maxT;
            _table = new float[tableSize];
        }

        /// <summary>
        /// Initializes a new lookup table with the given map function.
        /// </summary>
        /// <param name="minT">The minimum t-value.</param>
        /// <param name="maxT">The maximum t-value.</param>
        /// <param name="tableSize">The size of the table. Must be at least 1.</param>
        /// <param name="mapFunc">The map function to copy data from.</param>
        public FloatLookupTable(float minT, float maxT, int tableSize, Func<float, float> mapFunc)
            :this(minT, maxT, tableSize)
        {
            if (mapFunc == null)
            {
                throw new ArgumentNullException("mapFunc");
            }

            for (int i = 0; i < tableSize; i++)
            {
                float normT = Mathx.InverseLerp(0.0f, tableSize - 1, i);
                _table[i] = mapFunc(normT);
            }
        }

        /// <summary>
        /// Performs a fast table lookup on the given t value.
        /// </summary>
        /// <param name="t">The t-value to lookup (must be between MinT and MaxT).</param>
        /// <returns>
        /// A mapped value looked up within the internal table of values.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float Lookup(float t)
        {
            float normT = (t - _minT) / _tRange;
            int maxIndex = _table.Length - 1;
            int lookupIndex = (int)(normT * maxIndex + 0.5f);
            return _table[Mathx.Clamp(lookupIndex, 0, maxIndex)];
        }

        /// <summary>
        /// Performs a fast table lookup on the given t value, performing linear interpolation between the two
        /// closest entries. This method is not as fast as the default lookup since it requires more calculations
        /// and higher cache usage. Prefer to use higher resolution tables to minimize the need for this method.
        /// </summary>
        /// <param name="t">The t-value to lookup (must be between MinT and MaxT).</param>
        /// <returns>
        /// A mapped value looked up within the internal table of values.
        /// </returns>
        public float LookupLerp(float t)
        {
            float normT = (t - _minT) / _tRange;
            int maxIndex = _table.Length - 1;
            float exactLookupIndex = normT * maxIndex;
            if (exactLookupIndex <= 0.0f)
            {
                return _table[0];
            }
            else if (exactLookupIndex >= maxIndex)
            {
                return _table[maxIndex];
            }
            else
            {
                int index0 = (int)Mathx.Floor(exactLookupIndex);
                int index1 = (int)Mathx.Ceiling(exactLookupIndex);
                float remainder = exactLookupIndex - index0;
                return Mathx.Lerp(_table[index0], _table[index1], remainder);
            }
        }
    }
}
