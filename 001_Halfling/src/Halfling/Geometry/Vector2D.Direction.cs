using System;

namespace Halfling.Geometry
{
	public partial struct Vector2D
	{
		/// <summary>
		/// The direction from this point toward <paramref name="p"/>.
		/// </summary>
		public Direction DirectionTo(Vector2D p)
		{
			return (float)Math.Atan2(p.Y - Y, p.X - X);
		}

		/// <summary>
		/// The direction this vector points in.
		/// </summary>
		public Direction Direction
		{
			get { return (float)Math.Atan2(Y, X); }
		}
	}
}
