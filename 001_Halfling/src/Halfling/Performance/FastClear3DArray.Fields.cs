using Halfling.PortableHashing;

namespace Halfling.Performance
{
	public partial class FastClear3DArray<T>
	{
		/// <summary>
		/// One cell of the array: its value counts only while its clear-count matches the array's.
		/// </summary>
		public struct Element
		{
			/// <summary>
			/// The array's clear-count when this value was set; an older count means the cell reads as default(T).
			/// </summary>
			public uint ClearCount;

			/// <summary>
			/// The stored value.
			/// </summary>
			public T Value;
		}

		[Portable]
		private Element[] _array;

		[Portable]
		private int _width;

		[Portable]
		private int _height;

		[Portable]
		private int _depth;

		[Portable]
		private uint _curClearCount;
	}
}
