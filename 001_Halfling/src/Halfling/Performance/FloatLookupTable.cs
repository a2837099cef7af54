using System;
using System.Runtime.CompilerServices;

namespace Halfling.Performance {
	public partial class FloatLookupTable {

		/// <summary>
		/// The minimum <see cref="InputT"/> of the input this
		/// table was created for. When performing a lookup,
		/// an input is mapped to the [0, <see cref="TableSize"/>-1]
		/// range.
		/// </summary>
		public float MinT {
			get => _minT;
			set => _minT = value;
		}

		/// <summary>
		/// The maximum <see cref="InputT"/> of the input this
		/// table was created for. When performing a lookup,
		/// an input is mapped to the [0, <see cref="TableSize"/>-1]
		/// range.
		/// </summary>
		public float MaxT {
			get => MinT + _tRange;
			set => _tRange = value - MinT;
		}

		public int TableSize {
			get => _table.Length;
		}

		public float this[int index] {
			get => _table[index];
			set {
				_table[index] = value;
			}
		}

		/// <summary>
		/// Creates a new lut with all elements set to 0.
		/// </summary>
		public FloatLookupTable(float minT, float maxT, int tableSize) {
			if (tableSize < 1) throw new ArgumentOutOfRangeException("tableSize");
			this.MinT = minT;
			this.MaxT = maxT;
			_table = new float[tableSize];
		}

		/// <summary>
		/// Creates and fills a new lookup table with the specified mapping
		/// function. The mapping function is called <see cref="tableSize"/> times
		/// with values evenly spaced from 0 to 1.
		/// </summary>
		public FloatLookupTable(float minT, float maxT, int tableSize, Func<float, float> mapFunc)
			: this(minT, maxT, tableSize) {
			if (mapFunc == null) throw new ArgumentNullException("mapFunc");
			for (int index = 0; index < tableSize; index++) {
				float t = Mathx.InverseLerp(0f, tableSize - 1, index);
				_table[index] = mapFunc(t);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float Lookup(float t) {
			float tPrime = (t - _minT) / _tRange;
			int max = _table.Length - 1;
			int indexFloat = (int)((tPrime * max) + 0.5f);
			int indexInt = Mathx.Clamp(indexFloat, 0, max);
			return _table[indexInt];
		}

		public float LookupLerp(float t) {
			float tPrime = (t - _minT) / _tRange;
			int max = _table.Length - 1;
			float indexFloat = tPrime * max;
			if (indexFloat <= 0) return _table[0];
			else if (indexFloat >= max) return _table[max];
			else {
				int indexA = (int)Mathx.Floor(indexFloat);
				int indexB = (int)Mathx.Ceiling(indexFloat);
				float lerpT = indexFloat - indexA;
				return Mathx.Lerp(_table[indexA], _table[indexB], lerpT);
			}
		}
	}
}
