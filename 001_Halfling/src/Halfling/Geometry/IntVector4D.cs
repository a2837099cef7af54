/*
 * Integer 4D vector value type, the four-component counterpart of IntVector3D, with exact
 * componentwise equality and arithmetic. Each operator and static method returns a new value built
 * by the (x, y, z, w) constructor. The constructors and the XY and XYZ properties convert to and
 * from the smaller integer vectors by copying leading components or dropping trailing ones.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
	/// <summary>
	/// A 4D vector using integer math.
	/// </summary>
	public partial struct IntVector4D : IEquatable<IntVector4D>
	{
		#region Static Values

		public static readonly IntVector4D Zero = new IntVector4D(0, 0, 0, 0);
		public static readonly IntVector4D One = new IntVector4D(1, 1, 1, 1);

		#endregion

		#region Fields

		public int X;
		public int Y;
		public int Z;
		public int W;

		#endregion

		#region Constructors

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IntVector4D(int x, int y, int z, int w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// Copies X, Y and Z from xyz, and XYZ reverses this, so new IntVector4D(v.XYZ, v.W) equals
		/// v.
		/// </summary>
		public IntVector4D(IntVector3D xyz, int w)
		{
			X = xyz.X;
			Y = xyz.Y;
			Z = xyz.Z;
			W = w;
		}

		public IntVector4D(IntVector2D xy, int z, int w)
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
			// (1, 2, 2, 4) sums to 25 in int and has length 5; the int sum of squares must stay
			// within int range.
			get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W); }
		}

		public int LengthSquared
		{
			get { return X * X + Y * Y + Z * Z + W * W; }
		}

		public IntVector2D XY
		{
			get { return new IntVector2D(X, Y); }
		}

		public IntVector3D XYZ
		{
			get { return new IntVector3D(X, Y, Z); }
		}

		#endregion

		#region Methods

		public override bool Equals(object obj)
		{
			return obj is IntVector4D && Equals((IntVector4D)obj);
		}

		public bool Equals(IntVector4D v)
		{
			return X == v.X && Y == v.Y && Z == v.Z && W == v.W;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// This is the same 397 multiply-and-XOR fold as IntVector3D, with W folded last;
				// unchecked lets the multiply wrap around.
				int h = X.GetHashCode();
				h = (h * 397) ^ Y.GetHashCode();
				h = (h * 397) ^ Z.GetHashCode();
				h = (h * 397) ^ W.GetHashCode();
				return h;
			}
		}

		public override string ToString()
		{
			// Doubled braces are literal, giving {X=1,Y=2,Z=3,W=4}, and the invariant culture
			// keeps the format fixed.
			return String.Format(CultureInfo.InvariantCulture, "{{X={0},Y={1},Z={2},W={3}}}", X, Y, Z, W);
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Works per component: Min((1,5,2,8), (3,0,4,6)) is (1,0,2,6).
		/// </summary>
		public static IntVector4D Min(IntVector4D a, IntVector4D b)
		{
			return new IntVector4D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z), Math.Min(a.W, b.W));
		}

		public static IntVector4D Max(IntVector4D a, IntVector4D b)
		{
			return new IntVector4D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z), Math.Max(a.W, b.W));
		}

		/// <summary>
		/// (1,2,3,4) with (4,3,2,1) gives 4 + 6 + 6 + 4 = 20.
		/// </summary>
		public static int DotProduct(IntVector4D a, IntVector4D b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
		}

		#endregion

		#region Operators

		public static bool operator ==(IntVector4D a, IntVector4D b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(IntVector4D a, IntVector4D b)
		{
			return !a.Equals(b);
		}

		public static IntVector4D operator +(IntVector4D a, IntVector4D b)
		{
			return new IntVector4D(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		}

		public static IntVector4D operator -(IntVector4D a, IntVector4D b)
		{
			return new IntVector4D(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		}

		public static IntVector4D operator *(IntVector4D a, IntVector4D b)
		{
			return new IntVector4D(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
		}

		/// <summary>
		/// Truncates toward zero per component, so -7 / 2 is -3; a zero component in b throws
		/// DivideByZeroException.
		/// </summary>
		public static IntVector4D operator /(IntVector4D a, IntVector4D b)
		{
			return new IntVector4D(a.X / b.X, a.Y / b.Y, a.Z / b.Z, a.W / b.W);
		}

		/// <summary>
		/// The remainder keeps the dividend's sign, so -7 % 2 is -1.
		/// </summary>
		public static IntVector4D operator %(IntVector4D a, IntVector4D b)
		{
			return new IntVector4D(a.X % b.X, a.Y % b.Y, a.Z % b.Z, a.W % b.W);
		}

		public static IntVector4D operator -(IntVector4D v)
		{
			return new IntVector4D(-v.X, -v.Y, -v.Z, -v.W);
		}

		public static IntVector4D operator *(IntVector4D v, int f)
		{
			return new IntVector4D(v.X * f, v.Y * f, v.Z * f, v.W * f);
		}

		/// <summary>
		/// A scalar f of zero throws DivideByZeroException, just as a zero component does in the
		/// vector form.
		/// </summary>
		public static IntVector4D operator /(IntVector4D v, int f)
		{
			return new IntVector4D(v.X / f, v.Y / f, v.Z / f, v.W / f);
		}

		public static IntVector4D operator *(int f, IntVector4D v)
		{
			return new IntVector4D(v.X * f, v.Y * f, v.Z * f, v.W * f);
		}
		#endregion
	}
}
