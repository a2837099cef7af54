/*
 * Holds a 4D vector as four public, mutable float fields. It offers the same component-wise
 * arithmetic, exact equality, length, normalization and clamped interpolation as the 3D vector,
 * but carries W through every step. Constructors widen a 2D or 3D vector by taking the missing
 * components as arguments, and XY and XYZ narrow it again by dropping them. Explicit casts convert
 * to and from integer vectors and Color, pairing X, Y, Z, W with R, G, B, A in that order. The
 * other partial declarations build serialization and point-shape behaviour on these fields and on
 * the == and - operators.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Halfling.Graphics;

namespace Halfling.Geometry
{
	/// <summary>
	/// A 4D vector using floating point math.
	/// </summary>
	public partial struct Vector4D : IEquatable<Vector4D>
	{
		#region Static Values

		public static readonly Vector4D Zero = new Vector4D(0, 0, 0, 0);
		public static readonly Vector4D One = new Vector4D(1, 1, 1, 1);

		#endregion

		#region Fields

		public float X;
		public float Y;
		public float Z;
		public float W;

		#endregion

		#region Constructors

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector4D(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public Vector4D(Vector3D xyz, float w)
		{
			X = xyz.X;
			Y = xyz.Y;
			Z = xyz.Z;
			W = w;
		}

		public Vector4D(Vector2D xy, float z, float w)
		{
			X = xy.X;
			Y = xy.Y;
			Z = z;
			W = w;
		}

		#endregion

		#region Properties

		public float Length
		{
			// W counts toward the length like any other component, so (1,1,1,1) has length 2, not
			// the 3D length √3.
			get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W); }
		}

		public float LengthSquared
		{
			get { return X * X + Y * Y + Z * Z + W * W; }
		}

		public Vector2D XY
		{
			get { return new Vector2D(X, Y); }
		}

		public Vector3D XYZ
		{
			get { return new Vector3D(X, Y, Z); }
		}

		public Vector4D Normalized
		{
			get
			{
				float len = Length;
				// A zero vector returns Zero instead of four NaN components; otherwise (0,0,3,4)
				// becomes (0,0,0.6,0.8).
				if (len == 0f)
					return Zero;
				return this / len;
			}
		}

		#endregion

		#region Methods

		public override bool Equals(object obj)
		{
			return obj is Vector4D && Equals((Vector4D)obj);
		}

		public bool Equals(Vector4D v)
		{
			// The comparison is exact and per component, so values that differ only by rounding
			// are unequal, and a vector holding NaN never equals itself.
			return X == v.X && Y == v.Y && Z == v.Z && W == v.W;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Unchecked multiplication by 397 lets overflow wrap; each step mixes in the next
				// component, so the order X, Y, Z, W matters.
				int h = X.GetHashCode();
				h = (h * 397) ^ Y.GetHashCode();
				h = (h * 397) ^ Z.GetHashCode();
				h = (h * 397) ^ W.GetHashCode();
				return h;
			}
		}

		public override string ToString()
		{
			// Invariant culture fixes '.' as the decimal separator, and the doubled braces print
			// literal braces, as in {X=1,Y=2,Z=3,W=4}.
			return String.Format(CultureInfo.InvariantCulture, "{{X={0},Y={1},Z={2},W={3}}}", X, Y, Z, W);
		}

		#endregion

		#region Static Methods

		public static Vector4D Min(Vector4D a, Vector4D b)
		{
			return new Vector4D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z), Math.Min(a.W, b.W));
		}

		public static Vector4D Max(Vector4D a, Vector4D b)
		{
			return new Vector4D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z), Math.Max(a.W, b.W));
		}

		public static float DotProduct(Vector4D a, Vector4D b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
		}

		public static Vector4D Lerp(Vector4D from, Vector4D to, float t)
		{
			// t is clamped to [0,1]: t=0.5 from (0,0,0,0) to (2,4,6,8) gives (1,2,3,4), and any t
			// below 0 gives from.
			t = t < 0f ? 0f : (t > 1f ? 1f : t);
			return new Vector4D(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t, from.Z + (to.Z - from.Z) * t, from.W + (to.W - from.W) * t);
		}

		#endregion

		#region Operators

		public static bool operator ==(Vector4D a, Vector4D b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vector4D a, Vector4D b)
		{
			return !a.Equals(b);
		}

		public static Vector4D operator +(Vector4D a, Vector4D b)
		{
			return new Vector4D(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		}

		public static Vector4D operator -(Vector4D a, Vector4D b)
		{
			return new Vector4D(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		}

		public static Vector4D operator *(Vector4D a, Vector4D b)
		{
			return new Vector4D(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
		}

		public static Vector4D operator /(Vector4D a, Vector4D b)
		{
			return new Vector4D(a.X / b.X, a.Y / b.Y, a.Z / b.Z, a.W / b.W);
		}

		public static Vector4D operator %(Vector4D a, Vector4D b)
		{
			return new Vector4D(a.X % b.X, a.Y % b.Y, a.Z % b.Z, a.W % b.W);
		}

		public static Vector4D operator -(Vector4D v)
		{
			return new Vector4D(-v.X, -v.Y, -v.Z, -v.W);
		}

		public static Vector4D operator *(Vector4D v, float f)
		{
			return new Vector4D(v.X * f, v.Y * f, v.Z * f, v.W * f);
		}

		public static Vector4D operator /(Vector4D v, float f)
		{
			// No check for zero: dividing by 0 follows IEEE and yields infinities, or NaN for zero
			// components, rather than throwing.
			return new Vector4D(v.X / f, v.Y / f, v.Z / f, v.W / f);
		}

		public static Vector4D operator *(float f, Vector4D v)
		{
			return new Vector4D(v.X * f, v.Y * f, v.Z * f, v.W * f);
		}

		public static implicit operator Vector4D(IntVector4D v)
		{
			return new Vector4D(v.X, v.Y, v.Z, v.W);
		}

		public static explicit operator IntVector4D(Vector4D v)
		{
			// Each component is truncated toward zero, so (2.7,-2.7,0,1.2) becomes (2,-2,0,1).
			return new IntVector4D((int)v.X, (int)v.Y, (int)v.Z, (int)v.W);
		}

		public static explicit operator Color(Vector4D v)
		{
			// Passes X, Y, Z, W straight to Color's R, G, B, A, with no scaling or clamping here.
			return new Color(v.X, v.Y, v.Z, v.W);
		}

		public static explicit operator Vector4D(Color c)
		{
			// The reverse cast reads R, G, B, A back into X, Y, Z, W in that order.
			return new Vector4D(c.R, c.G, c.B, c.A);
		}
		#endregion
	}
}
