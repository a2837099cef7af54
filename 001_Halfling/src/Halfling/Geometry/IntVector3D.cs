/*
 * Integer 3D vector value type with public mutable fields, exact equality and componentwise
 * arithmetic. Every operator and static method returns a new value built by the (x, y, z)
 * constructor and leaves its operands unchanged. Length takes a floating-point root of the same
 * int sum of squares that LengthSquared returns.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
	/// <summary>
	/// A 3D vector using integer math.
	/// </summary>
	public partial struct IntVector3D : IEquatable<IntVector3D>
	{
		#region Static Values

		public static readonly IntVector3D Zero = new IntVector3D(0, 0, 0);
		public static readonly IntVector3D One = new IntVector3D(1, 1, 1);

		#endregion

		#region Fields

		public int X;
		public int Y;
		public int Z;

		#endregion

		#region Constructors

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IntVector3D(int x, int y, int z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// Copies X and Y from the 2D vector, and the XY property reverses this, so new
		/// IntVector3D(v.XY, v.Z) equals v.
		/// </summary>
		public IntVector3D(IntVector2D xy, int z)
		{
			X = xy.X;
			Y = xy.Y;
			Z = z;
		}

		#endregion

		#region Properties

		public float Length
		{
			// The squares are summed in int before the root is taken, so (2, 3, 6) gives 49 and
			// then 7; that sum must fit in an int.
			get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
		}

		public int LengthSquared
		{
			get { return X * X + Y * Y + Z * Z; }
		}

		public IntVector2D XY
		{
			get { return new IntVector2D(X, Y); }
		}

		#endregion

		#region Methods

		public override bool Equals(object obj)
		{
			return obj is IntVector3D && Equals((IntVector3D)obj);
		}

		public bool Equals(IntVector3D v)
		{
			return X == v.X && Y == v.Y && Z == v.Z;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Multiply-by-397 and XOR fold the components in order; unchecked lets the
				// multiply wrap instead of throwing even in a checked build.
				int h = X.GetHashCode();
				h = (h * 397) ^ Y.GetHashCode();
				h = (h * 397) ^ Z.GetHashCode();
				return h;
			}
		}

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{{X={0},Y={1},Z={2}}}", X, Y, Z);
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Works per component, so the result can match neither input: Min((1,5,2), (3,0,4)) is
		/// (1,0,2), and Max gives (3,5,4).
		/// </summary>
		public static IntVector3D Min(IntVector3D a, IntVector3D b)
		{
			return new IntVector3D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
		}

		public static IntVector3D Max(IntVector3D a, IntVector3D b)
		{
			return new IntVector3D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
		}

		public static int DotProduct(IntVector3D a, IntVector3D b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static IntVector3D CrossProduct(IntVector3D a, IntVector3D b)
		{
			return new IntVector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		#endregion

		#region Operators

		public static bool operator ==(IntVector3D a, IntVector3D b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(IntVector3D a, IntVector3D b)
		{
			return !a.Equals(b);
		}

		public static IntVector3D operator +(IntVector3D a, IntVector3D b)
		{
			return new IntVector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static IntVector3D operator -(IntVector3D a, IntVector3D b)
		{
			return new IntVector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		/// <summary>
		/// Multiplies component by component and is not a dot product: (1,2,3) * (4,5,6) is
		/// (4,10,18), while DotProduct gives 32.
		/// </summary>
		public static IntVector3D operator *(IntVector3D a, IntVector3D b)
		{
			return new IntVector3D(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
		}

		/// <summary>
		/// Integer division truncates toward zero, so (-7,7,1) / (2,2,1) is (-3,3,1); a zero
		/// component in b throws DivideByZeroException.
		/// </summary>
		public static IntVector3D operator /(IntVector3D a, IntVector3D b)
		{
			return new IntVector3D(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
		}

		/// <summary>
		/// The remainder takes the dividend's sign, so -7 % 2 is -1; a zero component in b throws,
		/// as in division.
		/// </summary>
		public static IntVector3D operator %(IntVector3D a, IntVector3D b)
		{
			return new IntVector3D(a.X % b.X, a.Y % b.Y, a.Z % b.Z);
		}

		public static IntVector3D operator -(IntVector3D v)
		{
			return new IntVector3D(-v.X, -v.Y, -v.Z);
		}

		public static IntVector3D operator *(IntVector3D v, int f)
		{
			return new IntVector3D(v.X * f, v.Y * f, v.Z * f);
		}

		public static IntVector3D operator /(IntVector3D v, int f)
		{
			return new IntVector3D(v.X / f, v.Y / f, v.Z / f);
		}

		public static IntVector3D operator *(int f, IntVector3D v)
		{
			return new IntVector3D(v.X * f, v.Y * f, v.Z * f);
		}
		#endregion
	}
}
