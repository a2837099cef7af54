using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
	/// <summary>
	/// A 2D vector or point using floating point math.
	/// </summary>
	public partial struct Vector2D : IEquatable<Vector2D>, IComparable, IComparable<Vector2D>
	{
		#region Static Values

		/// <summary>
		/// A zero'd vector.
		/// </summary>
		public static readonly Vector2D Zero = new Vector2D(0f, 0f);
		/// <summary>
		/// A vector with both components set to 1.
		/// </summary>
		public static readonly Vector2D One = new Vector2D(1f, 1f);
		/// <summary>
		/// A vector with both components set to 0.5.
		/// </summary>
		public static readonly Vector2D Half = new Vector2D(0.5f, 0.5f);
		/// <summary>
		/// The unit vector along the X axis.
		/// </summary>
		public static readonly Vector2D UnitX = new Vector2D(1f, 0f);
		/// <summary>
		/// The unit vector along the Y axis.
		/// </summary>
		public static readonly Vector2D UnitY = new Vector2D(0f, 1f);

		#endregion

		#region Fields

		/// <summary>
		/// The X component.
		/// </summary>
		public float X;
		/// <summary>
		/// The Y component.
		/// </summary>
		public float Y;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a vector from its two components.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Creates a vector with both components set to <paramref name="value"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D(float value)
		{
			X = value;
			Y = value;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the length of the vector.
		/// </summary>
		public float Length
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return (float)Math.Sqrt(X * X + Y * Y); }
		}

		/// <summary>
		/// Gets the squared length of the vector.
		/// </summary>
		public float LengthSquared
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return X * X + Y * Y; }
		}

		/// <summary>
		/// Gets the magnitude (length) of the vector.
		/// </summary>
		public float Magnitude
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return (float)Math.Sqrt(X * X + Y * Y); }
		}

		/// <summary>
		/// Gets the squared magnitude of the vector.
		/// </summary>
		public float MagnitudeSquared
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return X * X + Y * Y; }
		}

		/// <summary>
		/// Gets the angle of the vector in radians, measured from the positive X axis.
		/// </summary>
		public float Angle
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return (float)Math.Atan2(Y, X); }
		}

		/// <summary>
		/// Gets a vector of length 1 pointing the same way, or <see cref="Zero"/> for a zero vector.
		/// </summary>
		public Vector2D Normalized
		{
			get
			{
				float len = Length;
				if (len == 0f)
					return Zero;
				return new Vector2D(X / len, Y / len);
			}
		}

		/// <summary>
		/// Gets the vector rotated 90 degrees (clockwise on a Y-down screen).
		/// </summary>
		public Vector2D Perpendicular
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Vector2D(-Y, X); }
		}

		/// <summary>
		/// Gets whether both components are zero.
		/// </summary>
		public bool IsZero
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return X == 0f && Y == 0f; }
		}

		/// <summary>
		/// Gets whether either component is NaN.
		/// </summary>
		public bool IsNaN
		{
			get { return float.IsNaN(X) || float.IsNaN(Y); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns this vector scaled to length 1 (or zero for a zero vector).
		/// </summary>
		public Vector2D Normalize()
		{
			return Normalized;
		}

		/// <summary>
		/// Returns the dot product with <paramref name="v"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float Dot(Vector2D v)
		{
			return X * v.X + Y * v.Y;
		}

		/// <summary>
		/// Returns the 2D cross product (the Z of the 3D cross product) with <paramref name="v"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float Cross(Vector2D v)
		{
			return X * v.Y - Y * v.X;
		}

		/// <summary>
		/// The distance from this point to <paramref name="p"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Vector2D p)
		{
			float dx = p.X - X, dy = p.Y - Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// The squared distance from this point to <paramref name="p"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Vector2D p)
		{
			float dx = p.X - X, dy = p.Y - Y;
			return dx * dx + dy * dy;
		}

		/// <summary>
		/// Returns this vector rotated by <paramref name="radians"/> around the origin.
		/// </summary>
		public Vector2D Rotate(float radians)
		{
			float cos = (float)Math.Cos(radians);
			float sin = (float)Math.Sin(radians);
			return new Vector2D(X * cos - Y * sin, X * sin + Y * cos);
		}

		/// <summary>
		/// Returns this vector rotated by <paramref name="radians"/> around the origin.
		/// </summary>
		public Vector2D RotateAroundOrigin(float radians)
		{
			return Rotate(radians);
		}

		/// <summary>
		/// Returns this point rotated by <paramref name="radians"/> around <paramref name="center"/>.
		/// </summary>
		public Vector2D RotateAround(Vector2D center, float radians)
		{
			return (this - center).Rotate(radians) + center;
		}

		/// <summary>
		/// Returns this point rotated around <paramref name="center"/> by the angle whose cosine and sine are given.
		/// </summary>
		public Vector2D RotateAround(Vector2D center, float cos, float sin)
		{
			float x = X - center.X, y = Y - center.Y;
			return new Vector2D(x * cos - y * sin + center.X, x * sin + y * cos + center.Y);
		}

		/// <summary>
		/// Returns this vector rotated around the origin by the angle whose cosine and sine are given.
		/// </summary>
		public Vector2D Rotate(float cos, float sin)
		{
			return new Vector2D(X * cos - Y * sin, X * sin + Y * cos);
		}

		/// <summary>
		/// Returns the vector rotated 90 degrees (the same as <see cref="Perpendicular"/>).
		/// </summary>
		public Vector2D Perp()
		{
			return new Vector2D(-Y, X);
		}

		/// <summary>
		/// Returns the projection of this vector onto the direction of <paramref name="onto"/> (zero if that is zero).
		/// </summary>
		public Vector2D VectorProjectOnto(Vector2D onto)
		{
			float lenSq = onto.LengthSquared;
			if (lenSq == 0f)
				return Zero;
			return onto * ((X * onto.X + Y * onto.Y) / lenSq);
		}

		/// <summary>
		/// Returns this point moved toward <paramref name="target"/> by <paramref name="distance"/>, stopping at the target.
		/// </summary>
		public Vector2D TranslateToward(Vector2D target, float distance)
		{
			Vector2D delta = target - this;
			float len = delta.Length;
			if (len <= distance || len == 0f)
				return target;
			return this + delta * (distance / len);
		}

		/// <summary>
		/// Returns whichever of the given points is nearest this one (the first on a tie).
		/// </summary>
		public Vector2D FindClosest(Vector2D p1, Vector2D p2)
		{
			return DistanceSquaredTo(p2) < DistanceSquaredTo(p1) ? p2 : p1;
		}

		/// <summary>
		/// Returns whichever of the given points is nearest this one (the first on a tie).
		/// </summary>
		public Vector2D FindClosest(params Vector2D[] points)
		{
			if (points == null)
				throw new ArgumentNullException(nameof(points));
			if (points.Length == 0)
				throw new ArgumentException("At least one point is needed.", nameof(points));
			Vector2D best = points[0];
			float bestDist = DistanceSquaredTo(best);
			for (int i = 1; i < points.Length; i++)
			{
				float d = DistanceSquaredTo(points[i]);
				if (d < bestDist)
				{
					best = points[i];
					bestDist = d;
				}
			}
			return best;
		}

		/// <summary>
		/// Returns a vector pointing the same way with the given length.
		/// </summary>
		public Vector2D WithLength(float length)
		{
			return Normalized * length;
		}

		/// <summary>
		/// Returns the vector shortened to at most <paramref name="maxLength"/>.
		/// </summary>
		public Vector2D Truncate(float maxLength)
		{
			float lenSq = LengthSquared;
			if (lenSq <= maxLength * maxLength)
				return this;
			return this * (maxLength / (float)Math.Sqrt(lenSq));
		}

		/// <summary>
		/// Returns the vector with both components rounded down.
		/// </summary>
		public Vector2D Floor()
		{
			return new Vector2D((float)Math.Floor(X), (float)Math.Floor(Y));
		}

		/// <summary>
		/// Returns the vector with both components rounded up.
		/// </summary>
		public Vector2D Ceiling()
		{
			return new Vector2D((float)Math.Ceiling(X), (float)Math.Ceiling(Y));
		}

		/// <summary>
		/// Returns the vector with both components rounded to the nearest integer.
		/// </summary>
		public Vector2D Round()
		{
			return new Vector2D((float)Math.Round(X), (float)Math.Round(Y));
		}

		/// <summary>
		/// Returns the vector with the absolute value of both components.
		/// </summary>
		public Vector2D Abs()
		{
			return new Vector2D(Math.Abs(X), Math.Abs(Y));
		}

		/// <summary>
		/// Compares to see if two vectors are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is Vector2D && Equals((Vector2D)obj);
		}

		/// <summary>
		/// Compares to see if two vectors are equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(Vector2D v)
		{
			return X == v.X && Y == v.Y;
		}

		/// <summary>
		/// Orders by Y, then by X.
		/// </summary>
		public int CompareTo(Vector2D v)
		{
			int c = Y.CompareTo(v.Y);
			return c != 0 ? c : X.CompareTo(v.X);
		}

		int IComparable.CompareTo(object obj)
		{
			if (!(obj is Vector2D))
				throw new ArgumentException("Object must be a Vector2D.", nameof(obj));
			return CompareTo((Vector2D)obj);
		}

		/// <summary>
		/// Gets a hash code from both components.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				return (X.GetHashCode() * 397) ^ Y.GetHashCode();
			}
		}

		/// <summary>
		/// Returns the vector as text.
		/// </summary>
		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{{X={0},Y={1}}}", X, Y);
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Creates a unit vector pointing at <paramref name="radians"/> from the positive X axis.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector2D FromAngle(float radians)
		{
			return new Vector2D((float)Math.Cos(radians), (float)Math.Sin(radians));
		}

		/// <summary>
		/// Creates a vector of the given length pointing at <paramref name="radians"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector2D FromAngle(float radians, float length)
		{
			return new Vector2D((float)Math.Cos(radians) * length, (float)Math.Sin(radians) * length);
		}

		/// <summary>
		/// The dot product of two vectors.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float DotProduct(Vector2D a, Vector2D b)
		{
			return a.X * b.X + a.Y * b.Y;
		}

		/// <summary>
		/// The 2D cross product (Z of the 3D cross product) of two vectors.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float CrossProduct(Vector2D a, Vector2D b)
		{
			return a.X * b.Y - a.Y * b.X;
		}

		/// <summary>
		/// Multiplies two vectors component by component.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector2D ComponentMultiply(Vector2D a, Vector2D b)
		{
			return new Vector2D(a.X * b.X, a.Y * b.Y);
		}

		/// <summary>
		/// Divides two vectors component by component.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector2D ComponentDivide(Vector2D a, Vector2D b)
		{
			return new Vector2D(a.X / b.X, a.Y / b.Y);
		}

		/// <summary>
		/// The component-wise minimum of two vectors.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector2D Min(Vector2D a, Vector2D b)
		{
			return new Vector2D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
		}

		/// <summary>
		/// The component-wise maximum of two vectors.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector2D Max(Vector2D a, Vector2D b)
		{
			return new Vector2D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
		}

		/// <summary>
		/// The average of a set of points.
		/// </summary>
		public static Vector2D CenterOf(IEnumerable<Vector2D> points)
		{
			if (points == null)
				throw new ArgumentNullException(nameof(points));
			float x = 0f, y = 0f;
			int count = 0;
			foreach (Vector2D p in points)
			{
				x += p.X;
				y += p.Y;
				count++;
			}
			if (count == 0)
				throw new ArgumentException("Cannot find the center of zero points.", nameof(points));
			return new Vector2D(x / count, y / count);
		}

		/// <summary>
		/// Interpolates linearly between two vectors; <paramref name="t"/> is clamped to [0, 1].
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector2D Lerp(Vector2D from, Vector2D to, float t)
		{
			t = Math.Min(Math.Max(t, 0f), 1f);
			return new Vector2D(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t);
		}

		/// <summary>
		/// Interpolates between two vectors with an ease-in curve.
		/// </summary>
		public static Vector2D EaseIn(Vector2D from, Vector2D to, float t)
		{
			return new Vector2D(Mathx.EaseIn(from.X, to.X, t), Mathx.EaseIn(from.Y, to.Y, t));
		}

		/// <summary>
		/// Interpolates between two vectors with an ease-out curve.
		/// </summary>
		public static Vector2D EaseOut(Vector2D from, Vector2D to, float t)
		{
			return new Vector2D(Mathx.EaseOut(from.X, to.X, t), Mathx.EaseOut(from.Y, to.Y, t));
		}

		/// <summary>
		/// Interpolates between two vectors with an ease-in-out curve.
		/// </summary>
		public static Vector2D EaseInOut(Vector2D from, Vector2D to, float t)
		{
			return new Vector2D(Mathx.EaseInOut(from.X, to.X, t), Mathx.EaseInOut(from.Y, to.Y, t));
		}

		#endregion

		#region Operators

		public static bool operator ==(Vector2D a, Vector2D b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Vector2D a, Vector2D b)
		{
			return a.X != b.X || a.Y != b.Y;
		}

		public static Vector2D operator +(Vector2D a, Vector2D b)
		{
			return new Vector2D(a.X + b.X, a.Y + b.Y);
		}

		public static Vector2D operator -(Vector2D a, Vector2D b)
		{
			return new Vector2D(a.X - b.X, a.Y - b.Y);
		}

		public static Vector2D operator -(Vector2D v)
		{
			return new Vector2D(-v.X, -v.Y);
		}

		public static Vector2D operator *(Vector2D v, float f)
		{
			return new Vector2D(v.X * f, v.Y * f);
		}

		public static Vector2D operator *(float f, Vector2D v)
		{
			return new Vector2D(v.X * f, v.Y * f);
		}

		public static Vector2D operator *(Vector2D a, Vector2D b)
		{
			return new Vector2D(a.X * b.X, a.Y * b.Y);
		}

		public static Vector2D operator /(Vector2D v, float f)
		{
			return new Vector2D(v.X / f, v.Y / f);
		}

		public static Vector2D operator /(float f, Vector2D v)
		{
			return new Vector2D(f / v.X, f / v.Y);
		}

		public static Vector2D operator /(Vector2D a, Vector2D b)
		{
			return new Vector2D(a.X / b.X, a.Y / b.Y);
		}

		public static Vector2D operator %(Vector2D a, Vector2D b)
		{
			return new Vector2D(a.X % b.X, a.Y % b.Y);
		}

		public static implicit operator Vector2D(IntVector2D v)
		{
			return new Vector2D(v.X, v.Y);
		}

		public static explicit operator IntVector2D(Vector2D v)
		{
			return new IntVector2D((int)v.X, (int)v.Y);
		}

		public static implicit operator System.Drawing.PointF(Vector2D v)
		{
			return new System.Drawing.PointF(v.X, v.Y);
		}

		public static implicit operator Vector2D(System.Drawing.PointF p)
		{
			return new Vector2D(p.X, p.Y);
		}

		public static explicit operator System.Drawing.SizeF(Vector2D v)
		{
			return new System.Drawing.SizeF(v.X, v.Y);
		}

		public static implicit operator Vector2D(System.Drawing.SizeF s)
		{
			return new Vector2D(s.Width, s.Height);
		}

		#endregion
	}
}
