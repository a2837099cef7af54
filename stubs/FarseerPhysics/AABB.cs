// Stand-in for FarseerPhysics.Collision.AABB: an axis-aligned bounding box.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
	public struct AABB
	{
		public Vector2 LowerBound;
		public Vector2 UpperBound;

		public AABB(Vector2 min, Vector2 max)
		{
			LowerBound = min;
			UpperBound = max;
		}

		public AABB(Vector2 center, float width, float height)
		{
			LowerBound = center - new Vector2(width / 2, height / 2);
			UpperBound = center + new Vector2(width / 2, height / 2);
		}

		public float Width { get { return UpperBound.X - LowerBound.X; } }

		public float Height { get { return UpperBound.Y - LowerBound.Y; } }

		public Vector2 Center { get { return (LowerBound + UpperBound) * 0.5f; } }

		public Vector2 Extents { get { return (UpperBound - LowerBound) * 0.5f; } }

		/// <summary>
		/// Points on the edges count as inside here, while Farseer's Contains tests strictly and
		/// keeps an epsilon inside each bound.
		/// </summary>
		public bool Contains(ref Vector2 point)
		{
			return point.X >= LowerBound.X && point.X <= UpperBound.X && point.Y >= LowerBound.Y && point.Y <= UpperBound.Y;
		}

		public void Combine(ref AABB other)
		{
			LowerBound = Vector2.Min(LowerBound, other.LowerBound);
			UpperBound = Vector2.Max(UpperBound, other.UpperBound);
		}

		public static bool TestOverlap(ref AABB a, ref AABB b)
		{
			return !(b.LowerBound.X > a.UpperBound.X || b.LowerBound.Y > a.UpperBound.Y ||
				a.LowerBound.X > b.UpperBound.X || a.LowerBound.Y > b.UpperBound.Y);
		}
	}
}
