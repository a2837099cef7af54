namespace Halfling.Geometry
{
	public partial struct IntVector2D
	{
		/// <summary>
		/// The direction from this point to <paramref name="p"/>.
		/// </summary>
		public Direction DirectionTo(Vector2D p)
		{
			return ((Vector2D)this).DirectionTo(p);
		}
	}
}
