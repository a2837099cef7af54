namespace Halfling.Performance
{
	public partial class FloatLookupTable
	{
		/// <summary>
		/// The lowest lookup value (maps to the first entry).
		/// </summary>
		private float _minT;

		/// <summary>
		/// MaxT - MinT.
		/// </summary>
		private float _tRange;

		/// <summary>
		/// The precomputed values, evenly spaced over [MinT, MaxT].
		/// </summary>
		private float[] _table;
	}
}
