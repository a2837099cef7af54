namespace Halfling.Performance
{
	public partial class Fast3DArray<T>
	{
		/// <summary>
		/// The elements, layer by layer and row by row (index = (z * height + y) * width + x).
		/// </summary>
		private T[] _array;
		private int _width;
		private int _height;
		private int _depth;
	}
}
