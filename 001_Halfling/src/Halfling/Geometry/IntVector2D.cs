using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
	/// <summary>
	/// A 2D vector or grid cell using integer math.
	/// </summary>
	public partial struct IntVector2D : IEquatable<IntVector2D>, IComparable, IComparable<IntVector2D>
	{
		#region Static Values

		/// <summary>
		/// A zero'd vector.
		/// </summary>
		public static readonly IntVector2D Zero = new IntVector2D(0, 0);
		/// <summary>
		/// A vector with both components set to 1.
		/// </summary>
		public static readonly IntVector2D One = new IntVector2D(1, 1);
		/// <summary>
		/// The unit vector along the X axis.
		/// </summary>
		public static readonly IntVector2D UnitX = new IntVector2D(1, 0);
		/// <summary>
		/// The unit vector along the Y axis.
		/// </summary>
		public static readonly IntVector2D UnitY = new IntVector2D(0, 1);

		#endregion

		#region Fields

		/// <summary>
		/// The X component.
		/// </summary>
		public int X;
		/// <summary>
		/// The Y component.
		/// </summary>
		public int Y;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a vector from its two components.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IntVector2D(int x, int y)
		{
			X = x;
			Y = y;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the length of the vector.
		/// </summary>
		public float Length
		{
			get { return (float)Math.Sqrt(X * X + Y * Y); }
		}

		/// <summary>
		/// Gets the squared length of the vector.
		/// </summary>
		public int LengthSquared
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return X * X + Y * Y; }
		}

		/// <summary>
		/// Gets the squared magnitude of the vector.
		/// </summary>
		public int MagnitudeSquared
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return X * X + Y * Y; }
		}

		/// <summary>
		/// Gets the sum of the absolute values of the components (the Manhattan length).
		/// </summary>
		public int ManhattanLength
		{
			get { return Math.Abs(X) + Math.Abs(Y); }
		}

		/// <summary>
		/// Gets the product of the components (the area of a cell block of this size).
		/// </summary>
		public int Area
		{
			get { return X * Y; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// The distance from this cell to <paramref name="p"/>.
		/// </summary>
		public float DistanceTo(IntVector2D p)
		{
			int dx = p.X - X, dy = p.Y - Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// The squared distance from this cell to <paramref name="p"/>.
		/// </summary>
		public int DistanceSquaredTo(IntVector2D p)
		{
			int dx = p.X - X, dy = p.Y - Y;
			return dx * dx + dy * dy;
		}

		/// <summary>
		/// The Manhattan distance from this cell to <paramref name="p"/>.
		/// </summary>
		public int ManhattanDistanceTo(IntVector2D p)
		{
			return Math.Abs(p.X - X) + Math.Abs(p.Y - Y);
		}

		/// <summary>
		/// Returns this vector rotated around the origin by <paramref name="rotations"/> quarter turns, each one
		/// turning +X toward +Y (clockwise on a Y-down screen). Negative counts turn the other way.
		/// </summary>
		public IntVector2D Rotate90(int rotations)
		{
			switch (((rotations % 4) + 4) % 4)
			{
				case 1:
					return new IntVector2D(-Y, X);
				case 2:
					return new IntVector2D(-X, -Y);
				case 3:
					return new IntVector2D(Y, -X);
				default:
					return this;
			}
		}

		/// <summary>
		/// Returns this point rotated around <paramref name="point"/> by <paramref name="rotations"/> quarter turns.
		/// </summary>
		public IntVector2D Rotate90Around(IntVector2D point, int rotations)
		{
			return (this - point).Rotate90(rotations) + point;
		}

		/// <summary>
		/// Compares to see if two vectors are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is IntVector2D && Equals((IntVector2D)obj);
		}

		/// <summary>
		/// Compares to see if two vectors are equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(IntVector2D v)
		{
			return X == v.X && Y == v.Y;
		}

		/// <summary>
		/// Orders by Y, then by X.
		/// </summary>
		public int CompareTo(IntVector2D v)
		{
			int c = Y.CompareTo(v.Y);
			return c != 0 ? c : X.CompareTo(v.X);
		}

		int IComparable.CompareTo(object obj)
		{
			if (!(obj is IntVector2D))
				throw new ArgumentException("Object must be an IntVector2D.", nameof(obj));
			return CompareTo((IntVector2D)obj);
		}

		/// <summary>
		/// Gets a hash code from both components.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				return (X * 397) ^ Y;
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
		/// The component-wise minimum of two vectors.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IntVector2D Min(IntVector2D a, IntVector2D b)
		{
			return new IntVector2D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
		}

		/// <summary>
		/// The component-wise maximum of two vectors.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IntVector2D Max(IntVector2D a, IntVector2D b)
		{
			return new IntVector2D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
		}

		/// <summary>
		/// Multiplies two vectors component by component.
		/// </summary>
		public static IntVector2D ComponentMultiply(IntVector2D a, IntVector2D b)
		{
			return new IntVector2D(a.X * b.X, a.Y * b.Y);
		}

		#endregion

		#region Operators

		public static bool operator ==(IntVector2D a, IntVector2D b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(IntVector2D a, IntVector2D b)
		{
			return a.X != b.X || a.Y != b.Y;
		}

		public static IntVector2D operator +(IntVector2D a, IntVector2D b)
		{
			return new IntVector2D(a.X + b.X, a.Y + b.Y);
		}

		public static IntVector2D operator -(IntVector2D a, IntVector2D b)
		{
			return new IntVector2D(a.X - b.X, a.Y - b.Y);
		}

		public static IntVector2D operator -(IntVector2D v)
		{
			return new IntVector2D(-v.X, -v.Y);
		}

		public static IntVector2D operator *(IntVector2D v, int f)
		{
			return new IntVector2D(v.X * f, v.Y * f);
		}

		public static IntVector2D operator *(int f, IntVector2D v)
		{
			return new IntVector2D(v.X * f, v.Y * f);
		}

		public static IntVector2D operator *(IntVector2D a, IntVector2D b)
		{
			return new IntVector2D(a.X * b.X, a.Y * b.Y);
		}

		public static IntVector2D operator /(IntVector2D v, int f)
		{
			return new IntVector2D(v.X / f, v.Y / f);
		}

		public static IntVector2D operator /(IntVector2D a, IntVector2D b)
		{
			return new IntVector2D(a.X / b.X, a.Y / b.Y);
		}

		public static IntVector2D operator %(IntVector2D v, int f)
		{
			return new IntVector2D(v.X % f, v.Y % f);
		}

		public static IntVector2D operator %(IntVector2D a, IntVector2D b)
		{
			return new IntVector2D(a.X % b.X, a.Y % b.Y);
		}

		public static implicit operator System.Drawing.Point(IntVector2D v)
		{
			return new System.Drawing.Point(v.X, v.Y);
		}

		public static implicit operator IntVector2D(System.Drawing.Point p)
		{
			return new IntVector2D(p.X, p.Y);
		}

		public static implicit operator System.Drawing.Size(IntVector2D v)
		{
			return new System.Drawing.Size(v.X, v.Y);
		}

		public static implicit operator IntVector2D(System.Drawing.Size s)
		{
			return new IntVector2D(s.Width, s.Height);
		}

		#endregion
	}
}
