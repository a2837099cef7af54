using System;
using System.Runtime.CompilerServices;

namespace Halfling.Performance
{
    /// <summary>
    /// Table that is useful for fast lookups within a certain range.
    /// </summary>
    public partial class FloatLookupTable
    {
        /// <summary>
        /// The minimum T value that can be used for a lookup.
        /// </summary>
        public float MinT { get => _minT; set => _minT = value; }
        /// <summary>
        /// The maximum T value that can be used for a lookup.
        /// </summary>
        public float MaxT
        {
            get => MinT + _tRange;
            set
            {
                _tRange = value - MinT;
            }
        }
        /// <summary>
        /// The size of the table to perform lookups on.
        /// </summary>
        public int TableSize { get => _table.Length; }
        /// <summary>
        /// Gets or sets the entry in the table.
        /// </summary>
        /// <param name="index">The index of the entry to get. Range: [0, TableSize - 1].</param>
        /// <returns>The entry at the given index.</returns>
        public float this[int index] { get => _table[index]; set { _table[index] = value; } }

        /// <summary>
        /// Creates a new FloatLookupTable. Entries are initialized to 0.
        /// </summary>
        /// <param name="minT">The minimum value of T that can be used for a lookup.</param>
        /// <param name="maxT">The maximum value of T that can be used for a lookup. Must be &gt; minT.</param>
        /// <param name="tableSize">The size of the table.</param>
        public FloatLookupTable(float minT, float maxT, int tableSize)
        {
            if (tableSize < 1) throw new ArgumentOutOfRangeException("tableSize");

            MinT = minT;
            MaxT = maxT;
            _table = new float[tableSize];
        }

        /// <summary>
        /// Creates and populates a new FloatLookupTable.
        /// </summary>
        /// <param name="minT">The minimum value of T that can be used for a lookup.</param>
        /// <param name="maxT">The maximum value of T that can be used for a lookup. Must be &gt; minT.</param>
        /// <param name="tableSize">The size of the table.</param>
        /// <param name="mapFunc">The callback used to populate table entries.</param>
        public FloatLookupTable(float minT, float maxT, int tableSize, 
            Func<float, float> mapFunc)
            : this(minT, maxT, tableSize)
        {
            if (mapFunc == null) throw new ArgumentNullException("mapFunc");

            for(int i = 0; i < tableSize; i++)
            {
                float t = Mathx.InverseLerp(0f, tableSize - 1, i);
                _table[i] = mapFunc.Invoke(t);
            }
        }

        /// <summary>
        /// Performs an exact lookup in this table. Will be rounded to the nearest index,
        /// or the first/last index if a value outside of the table's range is given.
        /// </summary>
        /// <param name="t">The lookup value to match, inclusive of MinT and MaxT.</param>
        /// <returns>The value for the matching index in the table. Rounded to the nearest lookup index.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float Lookup(float t)
        {
            float interpT = (t - _minT) / _tRange;

            int maxIndex = _table.Length - 1;
            int tableIndex = (int)(interpT * maxIndex + 0.5f);
            return _table[Mathx.Clamp(tableIndex, 0, maxIndex)];
        }

        /// <summary>
        /// Performs an exact lookup in this table with a standard lerp used to interpolate between
        /// two indexes.
        /// </summary>
        /// <param name="t">The lookup value to match, inclusive of MinT and MaxT.</param>
        /// <returns>The value for the matching indexes in the table, 
        /// linearly interpolated using the standard lerp function.</returns>
        public float LookupLerp(float t)
        {
            float interpT = (t - _minT) / _tRange;
            
            int maxIndex = _table.Length - 1;
            float exactIndex = interpT * maxIndex;

            if(exactIndex <= 0)
                return _table[0];
            else if(exactIndex >= maxIndex)
                return _table[maxIndex];

            int floorIndex = (int)Mathx.Floor(exactIndex);
            int ceilIndex = (int)Mathx.Ceiling(exactIndex);

            float localInterp = exactIndex - floorIndex;

            return Mathx.Lerp(_table[floorIndex], _table[ceilIndex], localInterp);
        }
    }
}
