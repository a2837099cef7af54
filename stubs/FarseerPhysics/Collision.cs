// Stand-in for FarseerPhysics.Collision.Collision: narrow-phase tests between circles and convex polygons in world space.
using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
	/// <summary>
	/// Works on world-space vertices with no polygon skin radius, unlike Farseer's Collision
	/// methods, which build manifolds from local points and pad polygons by Settings.PolygonRadius.
	/// </summary>
	internal static class Narrowphase
	{
		private struct WorldPolygon
		{
			public Vector2[] V;
			public Vector2[] N;
		}

		private static WorldPolygon ToWorld(PolygonShape p, Body b)
		{
			var wp = new WorldPolygon { V = new Vector2[p.Vertices.Count], N = new Vector2[p.Vertices.Count] };
			for (int i = 0; i < wp.V.Length; i++)
			{
				wp.V[i] = b.GetWorldPoint(p.Vertices[i]);
				wp.N[i] = b.GetWorldVector(p.Normals[i]);
			}
			return wp;
		}

		/// <summary>
		/// Computes the manifold of two fixtures. Returns false when they do not touch.
		/// </summary>
		public static bool Collide(Fixture a, Fixture b, out Manifold m)
		{
			m = new Manifold();
			Shape sa = a.Shape, sb = b.Shape;
			if (sa is CircleShape ca && sb is CircleShape cb)
			{
				return CircleCircle(a.Body.GetWorldPoint(ca.Position), ca.Radius, b.Body.GetWorldPoint(cb.Position), cb.Radius, out m);
			}
			if (sa is PolygonShape pa && sb is CircleShape cb2)
			{
				return PolygonCircle(ToWorld(pa, a.Body), b.Body.GetWorldPoint(cb2.Position), cb2.Radius, out m);
			}
			if (sa is CircleShape ca2 && sb is PolygonShape pb)
			{
				bool hit = PolygonCircle(ToWorld(pb, b.Body), a.Body.GetWorldPoint(ca2.Position), ca2.Radius, out m);
				m.Normal = -m.Normal;
				return hit;
			}
			if (sa is PolygonShape pa2 && sb is PolygonShape pb2)
			{
				return PolygonPolygon(ToWorld(pa2, a.Body), ToWorld(pb2, b.Body), out m);
			}
			// Other shape pairs, such as edge or chain shapes, never touch here, while Farseer
			// collides those as well.
			return false;
		}

		private static bool CircleCircle(Vector2 ca, float ra, Vector2 cb, float rb, out Manifold m)
		{
			m = new Manifold();
			Vector2 d = cb - ca;
			float distSq = d.LengthSquared();
			float r = ra + rb;
			if (distSq > r * r) return false;
			float dist = (float)Math.Sqrt(distSq);
			m.Normal = dist > 1e-6f ? d / dist : Vector2.UnitX;
			m.Penetration = r - dist;
			m.PointCount = 1;
			m.Points.Value0 = ca + m.Normal * (ra - 0.5f * m.Penetration);
			return true;
		}

		// Normal points from the polygon to the circle.
		private static bool PolygonCircle(WorldPolygon p, Vector2 c, float r, out Manifold m)
		{
			m = new Manifold();
			int normalIndex = 0;
			float separation = float.MinValue;
			for (int i = 0; i < p.V.Length; i++)
			{
				float s = Vector2.Dot(p.N[i], c - p.V[i]);
				if (s > r) return false;
				if (s > separation)
				{
					separation = s;
					normalIndex = i;
				}
			}

			Vector2 v1 = p.V[normalIndex], v2 = p.V[(normalIndex + 1) % p.V.Length];
			m.PointCount = 1;
			if (separation < 1e-6f)
			{
				// Center inside the polygon.
				m.Normal = p.N[normalIndex];
				m.Penetration = r - separation;
				m.Points.Value0 = c - m.Normal * r;
				return true;
			}

			float u1 = Vector2.Dot(c - v1, v2 - v1);
			float u2 = Vector2.Dot(c - v2, v1 - v2);
			Vector2 closest;
			if (u1 <= 0) closest = v1;
			else if (u2 <= 0) closest = v2;
			else closest = v1 + (v2 - v1) * (u1 / (v2 - v1).LengthSquared());
			Vector2 d = c - closest;
			float dist = d.Length();
			if (dist > r) return false;
			m.Normal = dist > 1e-6f ? d / dist : p.N[normalIndex];
			m.Penetration = r - dist;
			m.Points.Value0 = closest;
			return true;
		}

		private static float MaxSeparation(WorldPolygon a, WorldPolygon b, out int edge)
		{
			edge = 0;
			float max = float.MinValue;
			for (int i = 0; i < a.V.Length; i++)
			{
				float min = float.MaxValue;
				for (int j = 0; j < b.V.Length; j++)
				{
					min = Math.Min(min, Vector2.Dot(a.N[i], b.V[j] - a.V[i]));
				}
				if (min > max)
				{
					max = min;
					edge = i;
				}
			}
			return max;
		}

		// Separating axis test; the contact points are the incident vertices that lie inside the reference polygon.
		private static bool PolygonPolygon(WorldPolygon a, WorldPolygon b, out Manifold m)
		{
			m = new Manifold();
			int edgeA, edgeB;
			float sepA = MaxSeparation(a, b, out edgeA);
			if (sepA > 0) return false;
			float sepB = MaxSeparation(b, a, out edgeB);
			if (sepB > 0) return false;

			bool flip = sepB > sepA + 1e-4f;
			WorldPolygon refP = flip ? b : a, inc = flip ? a : b;
			int edge = flip ? edgeB : edgeA;
			Vector2 n = refP.N[edge];
			Vector2 refV = refP.V[edge];

			Vector2 sum = Vector2.Zero;
			int count = 0;
			float deepest = 0;
			for (int j = 0; j < inc.V.Length; j++)
			{
				float s = Vector2.Dot(n, inc.V[j] - refV);
				if (s <= 0)
				{
					if (count < 2)
					{
						m.Points[count] = inc.V[j];
					}
					sum += inc.V[j];
					count++;
					deepest = Math.Min(deepest, s);
				}
			}
			if (count == 0)
			{
				// Edge against edge without a vertex inside: use the midpoint of the reference edge.
				m.Points.Value0 = (refV + refP.V[(edge + 1) % refP.V.Length]) * 0.5f;
				count = 1;
				sum = m.Points.Value0;
			}
			m.PointCount = Math.Min(count, 2);
			// When more than two incident vertices lie behind the reference face, they collapse
			// into their average as one point, while Farseer clips the incident edge against the
			// sides of the reference edge.
			if (count > 2)
			{
				m.PointCount = 1;
				m.Points.Value0 = sum / count;
			}
			m.Penetration = -(flip ? sepB : sepA);
			m.Normal = flip ? -n : n;
			return true;
		}
	}
}
