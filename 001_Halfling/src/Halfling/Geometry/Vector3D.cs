/*
 * Holds a 3D vector as three public, mutable float fields, and every operation here reads those
 * fields directly. The operations are component-wise arithmetic, length and normalization, dot and
 * cross products, clamped interpolation, and casts to 2D and integer vectors. Equality compares
 * each component exactly, and the hash mixes the same three components, so equal vectors hash
 * alike. The other partial declarations add serialization and point-shape behaviour on top of
 * these fields and of the == and - operators defined here.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
	/// <summary>
	/// A 3D vector using floating point math.
	/// </summary>
	public partial struct Vector3D : IEquatable<Vector3D>
	{
		#region Static Values

		public static readonly Vector3D Zero = new Vector3D(0, 0, 0);
		public static readonly Vector3D One = new Vector3D(1, 1, 1);

		#endregion

		#region Fields

		public float X;
		public float Y;
		public float Z;

		#endregion

		#region Constructors

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector3D(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3D(Vector2D xy, float z)
		{
			X = xy.X;
			Y = xy.Y;
			Z = z;
		}

		#endregion

		#region Properties

		public float Length
		{
			// Euclidean length: for (3,4,0) the squares sum to 9+16+0 = 25, and the result is 5.
			get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
		}

		public float Magnitude
		{
			get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
		}

		public float LengthSquared
		{
			get { return X * X + Y * Y + Z * Z; }
		}

		public Vector2D XY
		{
			get { return new Vector2D(X, Y); }
		}

		public Vector3D Normalized
		{
			get
			{
				float len = Length;
				// A zero vector returns Zero, because dividing by a length of 0 would make every
				// component NaN; otherwise (3,4,0) becomes (0.6,0.8,0).
				if (len == 0f)
					return Zero;
				return this / len;
			}
		}

		#endregion

		#region Methods

		public override bool Equals(object obj)
		{
			return obj is Vector3D && Equals((Vector3D)obj);
		}

		public bool Equals(Vector3D v)
		{
			// The comparison is exact, with no tolerance, and under IEEE rules a vector holding
			// NaN is never equal even to itself.
			return X == v.X && Y == v.Y && Z == v.Z;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Unchecked multiplication by 397 lets overflow wrap, and mixing in order means
				// (1,2,3) and (3,2,1) generally hash differently.
				int h = X.GetHashCode();
				h = (h * 397) ^ Y.GetHashCode();
				h = (h * 397) ^ Z.GetHashCode();
				return h;
			}
		}

		public override string ToString()
		{
			// Invariant culture keeps '.' as the decimal separator whatever the locale, and the
			// doubled braces print literal braces, as in {X=1.5,Y=2,Z=0}.
			return String.Format(CultureInfo.InvariantCulture, "{{X={0},Y={1},Z={2}}}", X, Y, Z);
		}

		#endregion

		#region Static Methods

		public static Vector3D Min(Vector3D a, Vector3D b)
		{
			return new Vector3D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
		}

		public static Vector3D Max(Vector3D a, Vector3D b)
		{
			return new Vector3D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
		}

		public static float DotProduct(Vector3D a, Vector3D b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static Vector3D CrossProduct(Vector3D a, Vector3D b)
		{
			// Right-handed: (1,0,0)×(0,1,0) gives (0,0,1), and swapping the arguments negates the
			// result.
			return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public static Vector3D Lerp(Vector3D from, Vector3D to, float t)
		{
			// t is clamped to [0,1], so the result stays on the segment: t=0.25 from (0,0,0) to
			// (4,8,0) gives (1,2,0), while t=2 gives exactly to.
			t = t < 0f ? 0f : (t > 1f ? 1f : t);
			return new Vector3D(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t, from.Z + (to.Z - from.Z) * t);
		}

		#endregion

		#region Operators

		public static bool operator ==(Vector3D a, Vector3D b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vector3D a, Vector3D b)
		{
			return !a.Equals(b);
		}

		public static Vector3D operator +(Vector3D a, Vector3D b)
		{
			return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3D operator -(Vector3D a, Vector3D b)
		{
			return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3D operator *(Vector3D a, Vector3D b)
		{
			return new Vector3D(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
		}

		public static Vector3D operator /(Vector3D a, Vector3D b)
		{
			return new Vector3D(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
		}

		public static Vector3D operator %(Vector3D a, Vector3D b)
		{
			// Float remainder takes the sign of the dividend, so (-5,5,0) % (3,3,1) gives
			// (-2,2,0).
			return new Vector3D(a.X % b.X, a.Y % b.Y, a.Z % b.Z);
		}

		public static Vector3D operator -(Vector3D v)
		{
			return new Vector3D(-v.X, -v.Y, -v.Z);
		}

		public static Vector3D operator *(Vector3D v, float f)
		{
			return new Vector3D(v.X * f, v.Y * f, v.Z * f);
		}

		public static Vector3D operator /(Vector3D v, float f)
		{
			return new Vector3D(v.X / f, v.Y / f, v.Z / f);
		}

		public static Vector3D operator *(float f, Vector3D v)
		{
			return new Vector3D(v.X * f, v.Y * f, v.Z * f);
		}

		public static explicit operator Vector2D(Vector3D v)
		{
			return new Vector2D(v.X, v.Y);
		}

		public static implicit operator Vector3D(IntVector3D v)
		{
			return new Vector3D(v.X, v.Y, v.Z);
		}

		public static explicit operator IntVector3D(Vector3D v)
		{
			// Each component is truncated toward zero, so (1.9,-1.9,0) becomes (1,-1,0).
			return new IntVector3D((int)v.X, (int)v.Y, (int)v.Z);
		}
		#endregion
	}
}
