namespace Halfling.Geometry
{
	public partial struct Circle
	{
		#region Bounds and Collisions

		/// <summary>
		/// The smallest circle that holds both circles.
		/// </summary>
		public static Circle BoundCircles(Circle c1, Circle c2)
		{
			if (c1.Radius > c2.Radius) {
				Circle temp = c1;
				c1 = c2;
				c2 = temp;
			}
			if (c2.Contains(c1)) {
				return c2;
			} else {
				float d = c1.Center.DistanceTo(c2.Center);
				float r = (d + c1.Radius + c2.Radius) / 2f;
				float t = 0.5f + (c2.Radius - c1.Radius) / (2f * d);
				Vector2D c = Vector2D.Lerp(c1.Center, c2.Center, t);
				return new Circle(c, r);
			}
		}

		/// <summary>
		/// The time at which a moving point first touches a moving circle (negative if that was in the past);
		/// false if they never meet.
		/// </summary>
		public static bool FindCollisionTime(Vector2D point, Vector2D pointVel, Circle circle, Vector2D circleVel, out float t)
		{
			Vector2D dp = point - circle.Center;
			Vector2D dv = pointVel - circleVel;

			float a = dv.Dot(dv);
			float b = 2 * a;
			float c = 2 * dp.Dot(dv);
			float d = dp.Dot(dp) - circle.Radius.Squared();

			float deter = (c.Squared()) - 4 * a * d;
			if (deter <= 0.0f) {
				// Moving parallel to circle or skimming edge
				t = -c / b;
				return t.Equals(0.0f);
			} else {
				float sqRoot = Mathx.Sqrt(deter);
				float t1 = (-c - sqRoot) / b;
				float t2 = (-c + sqRoot) / b;
				t = Mathx.Min(t1, t2);
				return true;
			}
		}

		/// <summary>
		/// The time at which two moving circles first touch; false if they never meet.
		/// </summary>
		public static bool FindCollisionTime(Circle c1, Vector2D c1Vel, Circle c2, Vector2D c2Vel, out float t)
		{
			return FindCollisionTime(c1.Center, c1Vel, new Circle(c2.Center, c1.Radius + c2.Radius), c2Vel, out t);
		}

		#endregion
	}
}
