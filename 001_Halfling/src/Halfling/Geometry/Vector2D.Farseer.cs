using Microsoft.Xna.Framework;

namespace Halfling.Geometry
{
	public partial struct Vector2D
	{
		/// <summary>
		/// Converts a physics vector.
		/// </summary>
		public static implicit operator Vector2D(Vector2 v)
		{
			return new Vector2D(v.X, v.Y);
		}

		/// <summary>
		/// Converts to a physics vector.
		/// </summary>
		public static implicit operator Vector2(Vector2D v)
		{
			return new Vector2(v.X, v.Y);
		}

		/// <summary>
		/// A game vector minus a physics vector (both convert either way, so the mixed case is spelled out).
		/// </summary>
		public static Vector2D operator -(Vector2D a, Vector2 b)
		{
			return new Vector2D(a.X - b.X, a.Y - b.Y);
		}
	}
}
