using System;

namespace Halfling.Geometry
{
	public partial struct Arc
	{
		#region Construction

		/// <summary>
		/// The arc of <paramref name="width"/> whose middle is <paramref name="center"/>.
		/// </summary>
		public static Arc CenteredOn(Direction center, Angle width)
		{
			return new Arc((float)center - (float)width / 2f, width);
		}

		/// <summary>
		/// The arc of directions from <paramref name="point"/> that hit <paramref name="circle"/> (bounded by the two
		/// tangents through the point); null if the point lies inside the circle.
		/// </summary>
		public static Arc? FromCircleTangents(Vector2D point, Circle circle)
		{
			float dist = point.DistanceTo(circle.Center);
			if (dist <= circle.Radius)
				return null;
			float halfWidth = (float)Math.Asin(circle.Radius / dist);
			return CenteredOn(point.DirectionTo(circle.Center), halfWidth * 2f);
		}

		/// <summary>
		/// The smallest arc that holds both arcs.
		/// </summary>
		public static Arc BoundArcs(Arc a, Arc b)
		{
			float fromA = Math.Max(a.Width, Offset(a.NearEdge, b.NearEdge) + b.Width);
			float fromB = Math.Max(b.Width, Offset(b.NearEdge, a.NearEdge) + a.Width);
			if (Math.Min(fromA, fromB) >= Angle.TwoPi)
				return new Arc(a.NearEdge, Angle.TwoPi);
			return fromA <= fromB ? new Arc(a.NearEdge, fromA) : new Arc(b.NearEdge, fromB);
		}

		#endregion

		#region Intersection

		/// <summary>
		/// The directions that both arcs hold; null if they don't overlap. Where two arcs overlap at both ends, the
		/// wider of the two overlaps is returned.
		/// </summary>
		public Arc? FindIntersection(Arc other)
		{
			// In this arc's frame: this = [0, Width]; other = [o, o + other.Width], also seen one turn back.
			float width = this.Width;
			float o = Offset(this.NearEdge, other.NearEdge);
			float start1 = Math.Max(0f, o);
			float end1 = Math.Min(width, o + other.Width);
			float start2 = Math.Max(0f, o - Angle.TwoPi);
			float end2 = Math.Min(width, o + other.Width - Angle.TwoPi);
			bool has1 = start1 <= end1;
			bool has2 = start2 <= end2;
			if (!has1 && !has2)
				return null;
			if (has1 && (!has2 || end1 - start1 >= end2 - start2))
				return new Arc((float)this.NearEdge + start1, end1 - start1);
			return new Arc((float)this.NearEdge + start2, end2 - start2);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// How far <paramref name="to"/> lies past <paramref name="from"/>, going the positive way round: [0, 2pi).
		/// </summary>
		private static float Offset(Direction from, Direction to)
		{
			return Mathx.Wrap((float)to - (float)from, 0f, Angle.TwoPi);
		}

		#endregion
	}
}
