using System;
using System.Runtime.CompilerServices;
using Halfling.Math;

namespace Halfling.Performance {
    /// <summary>
    ///		Value storing lookup table. Initialized with start value and end value and size of table, and a function from 0-1.
    ///	When looking up, pass in float value whose origin is the same as the start value. For example, float T is 15, minT=10, 
    ///	maxT=20, so range=10, and T-minT is 5. We will lerp 5/10 to [0-1] and return the array value given a function of
    ///	f(locationRatio) to store in the tables (passed in func takes a ratio 0-1 and returns some value from that).
    /// </summary>
    public partial class FloatLookupTable {
        /// <summary>
        /// Gets or sets the minimum T. Start value. Lookups passed in are offset from this value.
        /// </summary>
        /// <value>Minimum T.</value>
        public float MinT {
            get => _minT;
            set => _minT = value;
        }

        /// <summary>
        /// Gets or sets the maximum T. End value. Lookups passed in are offset from the MinT value, so this can be confusing.
        /// </summary>
        /// <value>Maximum T.</value>
        public float MaxT {
            get => MinT + _tRange;
            set => _tRange = value - MinT;
        }

        /// <summary>
        /// Gets the size of the lookup table.
        /// </summary>
        /// <value>The size of the table.</value>
        public int TableSize {
            get => _table.Length;
        }

        /// <summary>
        /// Gets or sets the value at the specified index.
        /// </summary>
        /// <value>The value.</value>
        /// <param name="index">The index.</param>
        public float this[int index] {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _table[index];

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => _table[index] = value;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="FloatLookupTable"/> class with empty values with the specified parameters.
        /// WARNING:	Use Lookup rather than LookupLerp if you will be using this empty table.
        /// </summary>
        /// <param name="minT">The minimum T.</param>
        /// <param name="maxT">The maximum T.</param>
        /// <param name="tableSize">Size of the table.</param>
        public FloatLookupTable(float minT, float maxT, int tableSize) {
            if (tableSize < 1)
                throw new ArgumentOutOfRangeException(nameof(tableSize));

            MinT = minT;
            MaxT = maxT;
            _table = new float[tableSize];
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="FloatLookupTable"/> class with the specified parameters. The
        ///	table is initialized with the values from the mapFunc. For each index, the index is inverse lerped to a ratio
        ///	where 0 is the lowest index, and 1 is the ratio of the highest index.
        ///		
        ///		I.E.	
        ///								mapFunc values:        0   0.25    0.5    0.75   1		(ratio)
        ///		lookup table values:  > 10	 12		14 		16		18		20
        /// </summary>
        /// <param name="minT">The minimum T.</param>
        /// <param name="maxT">The maximum T.</param>
        /// <param name="tableSize">Size of the table.</param>
        /// <param name="mapFunc">The map function.</param>
        public FloatLookupTable(float minT, float maxT, int tableSize, Func<float, float> mapFunc)
            : this(minT, maxT, tableSize) {
            if (mapFunc == null)
                throw new ArgumentNullException(nameof(mapFunc));

            //Generate table.
            for (int i = 0; i < tableSize; ++i) {
                float ratio = Mathx.InverseLerp(0, tableSize - 1, i);
                _table[i] = mapFunc(ratio);
            }
        }


        /// <summary>
        /// Lookup a specified value. Returned value is [t] inverse lerped by the range between min t and max t,
        ///	then that ratio that is obtained is rounded to a int value for an index in the table. So the closest index value
        ///	is returned. (The passed in t needs to be within this range.)
        /// </summary>
        /// <param name="t">T.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float Lookup(float t) {
            //inverse lerping
            float ratio = ((t - _minT) / _tRange);
            int maxIndex = _table.Length - 1;
            int index = (int)((ratio * maxIndex) + 0.5f);
            return _table[Mathx.Clamp(index, 0, maxIndex)];
        }

        /// <summary>
        /// Lookups the value and interpolates between the returned index and the next one.
        /// </summary>
        public float LookupLerp(float t) {
            //inverse lerping
            float ratio = (t - _minT) / _tRange;
            int maxIndex = _table.Length - 1;
            float index = ratio * (float)maxIndex;
            if (index <= 0)
                return _table[0];
            if (index >= maxIndex)
                return _table[maxIndex];

            //Index is within the table, get floor and ceiling and lerp between.
            int floor = (int)Mathx.Floor(index);
            int ceiling = (int)Mathx.Ceiling(index);
            float fraction = index - floor;

            return Mathx.Lerp(_table[floor], _table[ceiling], fraction);
        }
    }
}
