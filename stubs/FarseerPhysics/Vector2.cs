// Stand-in for Microsoft.Xna.Framework.Vector2 (XNA/MonoGame), as FarseerPhysics and Halfling use it.
using System;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// A two-component single-precision vector.
	/// </summary>
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public static readonly Vector2 Zero = new Vector2(0, 0);
		public static readonly Vector2 One = new Vector2(1, 1);
		public static readonly Vector2 UnitX = new Vector2(1, 0);
		public static readonly Vector2 UnitY = new Vector2(0, 1);

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public Vector2(float value)
		{
			X = value;
			Y = value;
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y);
		}

		public float LengthSquared()
		{
			return X * X + Y * Y;
		}

		/// <summary>
		/// A zero vector stays zero here. MonoGame's Normalize divides by the length without a
		/// check, so a zero vector gives NaN components.
		/// </summary>
		public void Normalize()
		{
			float len = Length();
			if (len > 0)
			{
				X /= len;
				Y /= len;
			}
		}

		public static Vector2 Normalize(Vector2 v)
		{
			v.Normalize();
			return v;
		}

		public static float Dot(Vector2 a, Vector2 b)
		{
			return a.X * b.X + a.Y * b.Y;
		}

		public static float Distance(Vector2 a, Vector2 b)
		{
			return (a - b).Length();
		}

		public static float DistanceSquared(Vector2 a, Vector2 b)
		{
			return (a - b).LengthSquared();
		}

		public static Vector2 Min(Vector2 a, Vector2 b)
		{
			return new Vector2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
		}

		public static Vector2 Max(Vector2 a, Vector2 b)
		{
			return new Vector2(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
		}

		public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			return new Vector2(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
		public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
		public static Vector2 operator *(float s, Vector2 a) { return new Vector2(a.X * s, a.Y * s); }
		public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
		public static Vector2 operator /(Vector2 a, float s) { return new Vector2(a.X / s, a.Y / s); }
		public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

		public bool Equals(Vector2 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 && this == (Vector2)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() * 397 ^ Y.GetHashCode();
		}

		public override string ToString()
		{
			return "{X:" + X + " Y:" + Y + "}";
		}
	}
}
