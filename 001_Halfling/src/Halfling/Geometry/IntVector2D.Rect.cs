namespace Halfling.Geometry
{
	public partial struct IntVector2D
	{
		/// <summary>
		/// The rectangle of the given size whose top-left cell is this one.
		/// </summary>
		public IntRect ToRect(IntVector2D size)
		{
			return new IntRect(this, size);
		}
	}
}
