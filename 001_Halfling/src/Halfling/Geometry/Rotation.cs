namespace Halfling.Geometry
{
	public partial struct Rect
	{
		/// <summary>
		/// This rectangle rotated by <paramref name="radians"/> around <paramref name="point"/>: a rectangle whose
		/// top-left corner has moved around the point and which is turned by the same angle.
		/// </summary>
		public RotRect RotateAround(Vector2D point, float radians)
		{
			return new RotRect(Location.RotateAround(point, radians), Size, radians);
		}
	}

	public partial struct Circle
	{
		/// <summary>
		/// This circle with its center rotated by <paramref name="radians"/> around <paramref name="point"/>.
		/// </summary>
		public Circle RotateAround(Vector2D point, float radians)
		{
			return new Circle(Center.RotateAround(point, radians), Radius);
		}
	}

	public partial struct Segment
	{
		/// <summary>
		/// This segment with both ends rotated by <paramref name="radians"/> around <paramref name="point"/>.
		/// </summary>
		public Segment RotateAround(Vector2D point, float radians)
		{
			return new Segment(Point1.RotateAround(point, radians), Point2.RotateAround(point, radians));
		}
	}
}
