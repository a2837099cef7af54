// Stand-in for FarseerPhysics.Collision.Shapes (CircleShape, PolygonShape) and FarseerPhysics.Common.Vertices:
// the two shape kinds the game attaches (circles and rectangles), with mass and ray cast.
using System;
using System.Collections.Generic;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
	/// <summary>
	/// A list of polygon vertices, counter-clockwise.
	/// </summary>
	public class Vertices : List<Vector2>
	{
		public Vertices()
		{
		}

		public Vertices(IEnumerable<Vector2> vertices) : base(vertices)
		{
		}
	}
}

namespace FarseerPhysics.Collision.Shapes
{
	public enum ShapeType
	{
		Circle,
		Polygon,
	}

	/// <summary>
	/// Mass, centroid and rotational inertia (about the body origin) of a shape.
	/// </summary>
	public struct MassData
	{
		public float Mass;
		public Vector2 Centroid;
		public float Inertia;
	}

	public abstract class Shape
	{
		protected Shape(float density)
		{
			Density = density;
		}

		public ShapeType ShapeType { get; protected set; }

		public float Density { get; set; }

		public abstract MassData ComputeMass();

		public abstract Shape Clone();

		/// <summary>
		/// Bounding box of the shape under a body transform.
		/// </summary>
		public abstract AABB ComputeAABB(Vector2 position, float rotation);

		/// <summary>
		/// Ray cast in local shape space. Returns the fraction along p1..p2 and the local normal when hit.
		/// </summary>
		public abstract bool RayCast(Vector2 p1, Vector2 p2, float maxFraction, out float fraction, out Vector2 normal);

		public abstract bool TestPoint(Vector2 localPoint);
	}

	public class CircleShape : Shape
	{
		public CircleShape(float radius, float density) : base(density)
		{
			ShapeType = ShapeType.Circle;
			Radius = radius;
		}

		public float Radius { get; set; }

		/// <summary>Center of the circle in body space.</summary>
		public Vector2 Position { get; set; }

		public override MassData ComputeMass()
		{
			float mass = Density * MathHelper.Pi * Radius * Radius;
			return new MassData
			{
				Mass = mass,
				Centroid = Position,
				Inertia = mass * (0.5f * Radius * Radius + Position.LengthSquared()),
			};
		}

		public override Shape Clone()
		{
			return new CircleShape(Radius, Density) { Position = Position };
		}

		public override AABB ComputeAABB(Vector2 position, float rotation)
		{
			Vector2 c = Transform.Apply(position, rotation, Position);
			return new AABB(c - new Vector2(Radius), c + new Vector2(Radius));
		}

		public override bool RayCast(Vector2 p1, Vector2 p2, float maxFraction, out float fraction, out Vector2 normal)
		{
			fraction = 0;
			normal = Vector2.Zero;
			Vector2 s = p1 - Position;
			float b = Vector2.Dot(s, s) - Radius * Radius;
			Vector2 r = p2 - p1;
			float c = Vector2.Dot(s, r);
			float rr = Vector2.Dot(r, r);
			float sigma = c * c - rr * b;
			if (sigma < 0 || rr < 1e-12f) return false;
			float a = -(c + (float)Math.Sqrt(sigma));
			if (a >= 0 && a <= maxFraction * rr)
			{
				fraction = a / rr;
				normal = Vector2.Normalize(s + r * fraction);
				return true;
			}
			return false;
		}

		public override bool TestPoint(Vector2 localPoint)
		{
			return (localPoint - Position).LengthSquared() <= Radius * Radius;
		}
	}

	/// <summary>
	/// A convex polygon (the factories make rectangles).
	/// </summary>
	public class PolygonShape : Shape
	{
		public PolygonShape(Vertices vertices, float density) : base(density)
		{
			ShapeType = ShapeType.Polygon;
			Vertices = vertices;
			Normals = new Vertices();
			// Vertices are used in the order given. Farseer's PolygonShape makes them a
			// counter-clockwise convex hull under its default convex-hull setting. Here the
			// normals below point outward only for counter-clockwise input, which the factory
			// rectangles give.
			for (int i = 0; i < vertices.Count; i++)
			{
				Vector2 edge = vertices[(i + 1) % vertices.Count] - vertices[i];
				Normals.Add(Vector2.Normalize(new Vector2(edge.Y, -edge.X)));
			}
		}

		public Vertices Vertices { get; private set; }

		public Vertices Normals { get; private set; }

		public override MassData ComputeMass()
		{
			// Polygon centroid and inertia by triangle fan, as Box2D does.
			Vector2 center = Vector2.Zero;
			float area = 0, inertia = 0;
			Vector2 s = Vertices[0];
			for (int i = 0; i < Vertices.Count; i++)
			{
				Vector2 e1 = Vertices[i] - s;
				Vector2 e2 = Vertices[(i + 1) % Vertices.Count] - s;
				float d = e1.X * e2.Y - e1.Y * e2.X;
				float triArea = 0.5f * d;
				area += triArea;
				center += triArea * (1f / 3f) * (e1 + e2);
				float intx2 = e1.X * e1.X + e2.X * e1.X + e2.X * e2.X;
				float inty2 = e1.Y * e1.Y + e2.Y * e1.Y + e2.Y * e2.Y;
				inertia += (0.25f / 3f * d) * (intx2 + inty2);
			}
			var md = new MassData();
			md.Mass = Density * area;
			if (area > 1e-12f) center *= 1f / area;
			md.Centroid = center + s;
			md.Inertia = Density * inertia + md.Mass * (Vector2.Dot(md.Centroid, md.Centroid) - Vector2.Dot(center, center));
			return md;
		}

		public override Shape Clone()
		{
			return new PolygonShape(new Vertices(Vertices), Density);
		}

		public override AABB ComputeAABB(Vector2 position, float rotation)
		{
			Vector2 min = Transform.Apply(position, rotation, Vertices[0]), max = min;
			for (int i = 1; i < Vertices.Count; i++)
			{
				Vector2 v = Transform.Apply(position, rotation, Vertices[i]);
				min = Vector2.Min(min, v);
				max = Vector2.Max(max, v);
			}
			// The box is the exact vertex bounds. Farseer widens polygon boxes on each side by the
			// shape's skin radius.
			return new AABB(min, max);
		}

		public override bool RayCast(Vector2 p1, Vector2 p2, float maxFraction, out float fraction, out Vector2 normal)
		{
			fraction = 0;
			normal = Vector2.Zero;
			float lower = 0, upper = maxFraction;
			int index = -1;
			Vector2 d = p2 - p1;
			for (int i = 0; i < Vertices.Count; i++)
			{
				float numerator = Vector2.Dot(Normals[i], Vertices[i] - p1);
				float denominator = Vector2.Dot(Normals[i], d);
				if (denominator == 0)
				{
					if (numerator < 0) return false;
				}
				else if (denominator < 0 && numerator < lower * denominator)
				{
					lower = numerator / denominator;
					index = i;
				}
				else if (denominator > 0 && numerator < upper * denominator)
				{
					upper = numerator / denominator;
				}
				if (upper < lower) return false;
			}
			if (index >= 0)
			{
				fraction = lower;
				normal = Normals[index];
				return true;
			}
			return false;
		}

		public override bool TestPoint(Vector2 localPoint)
		{
			for (int i = 0; i < Vertices.Count; i++)
			{
				if (Vector2.Dot(Normals[i], localPoint - Vertices[i]) > 0) return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Rigid transform helpers (rotation about the body origin, then translation).
	/// </summary>
	internal static class Transform
	{
		public static Vector2 Rotate(float rotation, Vector2 v)
		{
			float c = (float)Math.Cos(rotation), s = (float)Math.Sin(rotation);
			return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
		}

		public static Vector2 InvRotate(float rotation, Vector2 v)
		{
			float c = (float)Math.Cos(rotation), s = (float)Math.Sin(rotation);
			return new Vector2(c * v.X + s * v.Y, -s * v.X + c * v.Y);
		}

		public static Vector2 Apply(Vector2 position, float rotation, Vector2 local)
		{
			return position + Rotate(rotation, local);
		}

		public static Vector2 Inverse(Vector2 position, float rotation, Vector2 world)
		{
			return InvRotate(rotation, world - position);
		}
	}
}
