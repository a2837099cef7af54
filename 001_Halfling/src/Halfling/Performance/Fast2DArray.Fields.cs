namespace Halfling.Performance
{
	public partial class Fast2DArray<T>
	{
		/// <summary>
		/// The elements, row by row (index = y * width + x).
		/// </summary>
		private T[] _array;
		private int _width;
		private int _height;
	}
}
