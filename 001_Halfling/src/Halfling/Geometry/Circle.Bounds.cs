using System;
using System.Collections.Generic;
using System.Diagnostics;
using Halfling.Pooling;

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
				return deter.Equals(0.0f) && a > 0.0f;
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

		#region Bounding Points

		/// <summary>
		/// Forms the most compact circle that can contain all the specified points.
		/// </summary>
		public static Circle? BoundPoints(IEnumerable<Vector2D> points, float epsilon = 0.0001f)
		{
			if (points == null)
				throw new ArgumentNullException(nameof(points));

			using (var shuffledList = TempList<Vector2D>.Alloc()) {
				shuffledList.AddRange(points);
				using (var random = TempFastRand.Alloc(ulong.MinValue)) {
					random.RandomizeOrder(shuffledList);
				}
				// Determine scope of calculation
				Circle? circle = null;
				for (int i = 0; i < shuffledList.Count; i++) {
					Vector2D p = shuffledList[i];

					if (!circle.HasValue || !IsInCircle(circle.Value, p))
						circle = MECp(shuffledList.GetRange(0, i + 1), p);
					Debug.Assert(IsInCircle(circle.Value, p));
				}
				return circle;
			}

			Circle MECp(List<Vector2D> curPoints, Vector2D temp)
			{
				Circle circle = new Circle(temp, 0f);
				for (int i = 0; i < curPoints.Count; i++) {
					Vector2D qq = curPoints[i];
					if (!IsInCircle(circle, qq)) {
						circle = circle.Radius == 0
							? MECq(temp, qq) // Both points are not on R, so circle is MES to p and q
							: MECc(curPoints.GetRange(0, i + 1), temp, qq);
						Debug.Assert(IsInCircle(circle, qq));
					}
				}
				Debug.Assert(IsInCircle(circle, temp));
				return circle;
			}

			Circle MECc(List<Vector2D> curPoints, Vector2D p, Vector2D q)
			{
				Circle temp = MECq(p, q);
				if (curPoints.TrueForAll(point => IsInCircle(temp, point)))
					return temp;

				// Resultant circle must have p and q on the border
				Circle? candL = null, candR = null;
				foreach (Vector2D i in curPoints) {
					Vector2D vq = q - p;
					double cross = vq.Cross(i - p);
					Circle? circ = CircleFromPoints(p, q, i);
					if (circ != null) {
						if (cross > 0.0
							&& (candL == null || vq.Cross(circ.Value.Center - p) > vq.Cross(candL.Value.Center - p)))
							candL = circ;
						else if (cross < 0.0
							&& (candR == null || vq.Cross(circ.Value.Center - p) < vq.Cross(candR.Value.Center - p)))
							candR = circ;
					}
				}

				// Select which circle to return
				if (candL == null && candR == null)
					return temp;
				if (candL == null)
					return candR.Value;
				return candR == null || candL.Value.Radius <= candR.Value.Radius
					? candL.Value
					: candR.Value;
			}

			Circle MECq(Vector2D a, Vector2D b)
			{
				// Create circle with points on its circumference
				Circle result = new Circle(new Vector2D((a.X + b.X) / 2, (a.Y + b.Y) / 2), a.DistanceTo(b) / 2);
				Debug.Assert(IsInCircle(result, a));
				Debug.Assert(IsInCircle(result, b));
				return result;
			}

			/// <summary>Tests whether the specified circle contains the specified point, with some small epsilon margin of error.</summary>
			bool IsInCircle(Circle circle, Vector2D point) => circle.Center.DistanceSquaredTo(point) <= ((circle.Radius + epsilon).Squared());
		}

		internal static Circle? CircleFromPoints(Vector2D a, Vector2D b, Vector2D c)
		{
			float d = (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y)) * 2;
			if (d.Equals(0))
				return null;
			else {
				float x = (a.MagnitudeSquared * (b.Y - c.Y) + b.MagnitudeSquared * (c.Y - a.Y) + c.MagnitudeSquared * (a.Y - b.Y)) / d;
				float y = (a.MagnitudeSquared * (c.X - b.X) + b.MagnitudeSquared * (a.X - c.X) + c.MagnitudeSquared * (b.X - a.X)) / d;
				Vector2D center = new Vector2D(x, y);
				return new Circle(center, center.DistanceTo(a));
			}
		}

		#endregion
	}
}
