namespace Halfling
{
	public partial struct Range<T>
	{
		/// <summary>
		/// The low end of the range.
		/// </summary>
		public T Min;

		/// <summary>
		/// The high end of the range.
		/// </summary>
		public T Max;
	}
}
