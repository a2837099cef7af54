namespace Halfling.Pooling
{
	public partial class TempArray<T>
	{
		/// <summary>The pooled array.</summary>
		public T[] Array { get; private set; }
	}
}
