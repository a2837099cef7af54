/*
 * Gives generic code arithmetic over a type parameter by storing, for each closed type
 * GenericMath<T>, one delegate per operation: add, subtract, multiply, divide, modulo, negate,
 * min, max and abs. The public methods forward to those delegates. The static constructor runs
 * once for each T and fills the delegates from a fixed list of built-in numeric types and the
 * Halfling.Geometry vector types. Any other T gets delegates that throw NotSupportedException, and
 * IsSupported stays false. Setup lets callers install their own delegates for any T, replacing
 * whatever the constructor chose, while Lerp builds its own delegate by reflection and uses
 * neither the table nor IsSupported.
 */
using System;
using Halfling.Geometry;

namespace Halfling
{
	/// <summary>
	/// Because the class is generic, each closed type such as GenericMath&lt;int&gt; or
	/// GenericMath&lt;Vector2D&gt; has its own copy of every static field and its own run of the
	/// static constructor, so the delegates chosen for one T never affect another.
	/// </summary>
	public static class GenericMath<T>
	{
		/// <summary>
		/// True once the static constructor recognised T, or after Setup has run. The forwarding
		/// methods never check it, so callers that want to avoid NotSupportedException test it
		/// first.
		/// </summary>
		public static bool IsSupported { get; private set; }

		/// <summary>
		/// Binary operation slots, filled by the static constructor and replaceable through Setup;
		/// every public method except Lerp calls through one of these slots.
		/// </summary>
		private static Func<T, T, T> s_add;
		private static Func<T, T, T> s_sub;
		private static Func<T, T, T> s_mult;
		private static Func<T, T, T> s_div;
		private static Func<T, T, T> s_mod;

		/// <summary>
		/// Unary negate slot; for byte, ushort, uint and ulong it throws NotSupportedException
		/// rather than wrapping.
		/// </summary>
		private static Func<T, T> s_neg;

		private static Func<T, T, T> s_min;
		private static Func<T, T, T> s_max;

		/// <summary>
		/// Absolute value slot; for the unsigned built-in types it returns its argument unchanged,
		/// since such a value cannot be negative.
		/// </summary>
		private static Func<T, T> s_abs;

		/// <summary>
		/// Runs once per closed type, before the first access to any of its static members,
		/// including Setup, so values installed by Setup are never overwritten by this constructor
		/// afterwards. It compares typeof(T) against each supported type in turn and fills every
		/// slot in the first branch that matches.
		/// </summary>
		static GenericMath()
		{
			if (typeof(T) == typeof(byte))
			{
				IsSupported = true;

				// Inside this branch T is byte, so GenericMath<byte> is the very type being
				// initialised; naming it lets the delegates be typed as byte while writing the
				// current type's own fields. The casts are needed because byte arithmetic is done
				// in int, and in the default unchecked context the result wraps, e.g. 200 + 100 =
				// 300 becomes 44.
				GenericMath<byte>.s_add = delegate (byte a, byte b) { return (byte)(a + b); };
				GenericMath<byte>.s_sub = delegate (byte a, byte b) { return (byte)(a - b); };
				GenericMath<byte>.s_mult = delegate (byte a, byte b) { return (byte)(a * b); };
				// Integer division and modulo by zero throw DivideByZeroException; division
				// truncates toward zero, so 7 / 2 is 3 and -7 % 2 is -1.
				GenericMath<byte>.s_div = delegate (byte a, byte b) { return (byte)(a / b); };
				GenericMath<byte>.s_mod = delegate (byte a, byte b) { return (byte)(a % b); };

				// Unsigned values have no negative, so negation is refused instead of wrapping;
				// the abs delegate below is the identity for the same reason.
				GenericMath<byte>.s_neg = delegate (byte a)
				{
					throw new NotSupportedException("Cannot negate unsigned numbers.");
				};

				GenericMath<byte>.s_min = delegate (byte a, byte b) { return Mathx.Min(a, b); };
				GenericMath<byte>.s_max = delegate (byte a, byte b) { return Mathx.Max(a, b); };

				GenericMath<byte>.s_abs = delegate (byte a) { return a; };
			}
			else if (typeof(T) == typeof(sbyte))
			{
				IsSupported = true;

				GenericMath<sbyte>.s_add = delegate (sbyte a, sbyte b) { return (sbyte)(a + b); };
				GenericMath<sbyte>.s_sub = delegate (sbyte a, sbyte b) { return (sbyte)(a - b); };
				GenericMath<sbyte>.s_mult = delegate (sbyte a, sbyte b) { return (sbyte)(a * b); };
				GenericMath<sbyte>.s_div = delegate (sbyte a, sbyte b) { return (sbyte)(a / b); };
				GenericMath<sbyte>.s_mod = delegate (sbyte a, sbyte b) { return (sbyte)(a % b); };
				// In the default unchecked context, negating sbyte.MinValue gives 128 as an int,
				// which the cast turns back into -128.
				GenericMath<sbyte>.s_neg = delegate (sbyte a) { return (sbyte)(-a); };

				GenericMath<sbyte>.s_min = delegate (sbyte a, sbyte b) { return Mathx.Min(a, b); };
				GenericMath<sbyte>.s_max = delegate (sbyte a, sbyte b) { return Mathx.Max(a, b); };

				GenericMath<sbyte>.s_abs = delegate (sbyte a) { return Mathx.Abs(a); };
			}
			else if (typeof(T) == typeof(short))
			{
				IsSupported = true;

				GenericMath<short>.s_add = delegate (short a, short b) { return (short)(a + b); };
				GenericMath<short>.s_sub = delegate (short a, short b) { return (short)(a - b); };
				GenericMath<short>.s_mult = delegate (short a, short b) { return (short)(a * b); };
				GenericMath<short>.s_div = delegate (short a, short b) { return (short)(a / b); };
				GenericMath<short>.s_mod = delegate (short a, short b) { return (short)(a % b); };
				GenericMath<short>.s_neg = delegate (short a) { return (short)(-a); };

				GenericMath<short>.s_min = delegate (short a, short b) { return Mathx.Min(a, b); };
				GenericMath<short>.s_max = delegate (short a, short b) { return Mathx.Max(a, b); };

				GenericMath<short>.s_abs = delegate (short a) { return Mathx.Abs(a); };
			}
			else if (typeof(T) == typeof(ushort))
			{
				IsSupported = true;

				GenericMath<ushort>.s_add = delegate (ushort a, ushort b) { return (ushort)(a + b); };
				GenericMath<ushort>.s_sub = delegate (ushort a, ushort b) { return (ushort)(a - b); };
				GenericMath<ushort>.s_mult = delegate (ushort a, ushort b) { return (ushort)(a * b); };
				GenericMath<ushort>.s_div = delegate (ushort a, ushort b) { return (ushort)(a / b); };
				GenericMath<ushort>.s_mod = delegate (ushort a, ushort b) { return (ushort)(a % b); };

				GenericMath<ushort>.s_neg = delegate (ushort a)
				{
					throw new NotSupportedException("Cannot negate unsigned numbers.");
				};

				GenericMath<ushort>.s_min = delegate (ushort a, ushort b) { return Mathx.Min(a, b); };
				GenericMath<ushort>.s_max = delegate (ushort a, ushort b) { return Mathx.Max(a, b); };

				GenericMath<ushort>.s_abs = delegate (ushort a) { return a; };
			}
			else if (typeof(T) == typeof(int))
			{
				IsSupported = true;

				// The int casts do not change the value, because int arithmetic already yields
				// int; overflow wraps in the default unchecked context.
				GenericMath<int>.s_add = delegate (int a, int b) { return (int)(a + b); };
				GenericMath<int>.s_sub = delegate (int a, int b) { return (int)(a - b); };
				GenericMath<int>.s_mult = delegate (int a, int b) { return (int)(a * b); };
				GenericMath<int>.s_div = delegate (int a, int b) { return (int)(a / b); };
				GenericMath<int>.s_mod = delegate (int a, int b) { return (int)(a % b); };
				GenericMath<int>.s_neg = delegate (int a) { return (int)(-a); };

				GenericMath<int>.s_min = delegate (int a, int b) { return Mathx.Min(a, b); };
				GenericMath<int>.s_max = delegate (int a, int b) { return Mathx.Max(a, b); };

				GenericMath<int>.s_abs = delegate (int a) { return Mathx.Abs(a); };
			}
			else if (typeof(T) == typeof(uint))
			{
				IsSupported = true;

				GenericMath<uint>.s_add = delegate (uint a, uint b) { return (uint)(a + b); };
				// uint subtraction below zero wraps in the default unchecked context, e.g. 1 - 2
				// gives 4294967295.
				GenericMath<uint>.s_sub = delegate (uint a, uint b) { return (uint)(a - b); };
				GenericMath<uint>.s_mult = delegate (uint a, uint b) { return (uint)(a * b); };
				GenericMath<uint>.s_div = delegate (uint a, uint b) { return (uint)(a / b); };
				GenericMath<uint>.s_mod = delegate (uint a, uint b) { return (uint)(a % b); };

				GenericMath<uint>.s_neg = delegate (uint a)
				{
					throw new NotSupportedException("Cannot negate unsigned numbers.");
				};

				GenericMath<uint>.s_min = delegate (uint a, uint b) { return Mathx.Min(a, b); };
				GenericMath<uint>.s_max = delegate (uint a, uint b) { return Mathx.Max(a, b); };

				GenericMath<uint>.s_abs = delegate (uint a) { return a; };
			}
			else if (typeof(T) == typeof(long))
			{
				IsSupported = true;

				GenericMath<long>.s_add = delegate (long a, long b) { return (long)(a + b); };
				GenericMath<long>.s_sub = delegate (long a, long b) { return (long)(a - b); };
				GenericMath<long>.s_mult = delegate (long a, long b) { return (long)(a * b); };
				GenericMath<long>.s_div = delegate (long a, long b) { return (long)(a / b); };
				GenericMath<long>.s_mod = delegate (long a, long b) { return (long)(a % b); };
				GenericMath<long>.s_neg = delegate (long a) { return (long)(-a); };

				GenericMath<long>.s_min = delegate (long a, long b) { return Mathx.Min(a, b); };
				GenericMath<long>.s_max = delegate (long a, long b) { return Mathx.Max(a, b); };

				GenericMath<long>.s_abs = delegate (long a) { return Mathx.Abs(a); };
			}
			else if (typeof(T) == typeof(ulong))
			{
				IsSupported = true;

				GenericMath<ulong>.s_add = delegate (ulong a, ulong b) { return (ulong)(a + b); };
				GenericMath<ulong>.s_sub = delegate (ulong a, ulong b) { return (ulong)(a - b); };
				GenericMath<ulong>.s_mult = delegate (ulong a, ulong b) { return (ulong)(a * b); };
				GenericMath<ulong>.s_div = delegate (ulong a, ulong b) { return (ulong)(a / b); };
				GenericMath<ulong>.s_mod = delegate (ulong a, ulong b) { return (ulong)(a % b); };

				GenericMath<ulong>.s_neg = delegate (ulong a)
				{
					throw new NotSupportedException("Cannot negate unsigned numbers.");
				};

				GenericMath<ulong>.s_min = delegate (ulong a, ulong b) { return Mathx.Min(a, b); };
				GenericMath<ulong>.s_max = delegate (ulong a, ulong b) { return Mathx.Max(a, b); };

				GenericMath<ulong>.s_abs = delegate (ulong a) { return a; };
			}
			else if (typeof(T) == typeof(float))
			{
				IsSupported = true;

				// Floating-point operations need no cast. Division by zero yields infinity or NaN
				// instead of throwing, and % keeps the sign of the dividend, e.g. -7 % 3 is -1.
				GenericMath<float>.s_add = delegate (float a, float b) { return a + b; };
				GenericMath<float>.s_sub = delegate (float a, float b) { return a - b; };
				GenericMath<float>.s_mult = delegate (float a, float b) { return a * b; };
				GenericMath<float>.s_div = delegate (float a, float b) { return a / b; };
				GenericMath<float>.s_mod = delegate (float a, float b) { return a % b; };
				GenericMath<float>.s_neg = delegate (float a) { return -a; };

				GenericMath<float>.s_min = delegate (float a, float b) { return Mathx.Min(a, b); };
				GenericMath<float>.s_max = delegate (float a, float b) { return Mathx.Max(a, b); };

				GenericMath<float>.s_abs = delegate (float a) { return Mathx.Abs(a); };
			}
			else if (typeof(T) == typeof(double))
			{
				IsSupported = true;

				GenericMath<double>.s_add = delegate (double a, double b) { return a + b; };
				GenericMath<double>.s_sub = delegate (double a, double b) { return a - b; };
				GenericMath<double>.s_mult = delegate (double a, double b) { return a * b; };
				GenericMath<double>.s_div = delegate (double a, double b) { return a / b; };
				GenericMath<double>.s_mod = delegate (double a, double b) { return a % b; };
				GenericMath<double>.s_neg = delegate (double a) { return -a; };

				GenericMath<double>.s_min = delegate (double a, double b) { return Mathx.Min(a, b); };
				GenericMath<double>.s_max = delegate (double a, double b) { return Mathx.Max(a, b); };

				GenericMath<double>.s_abs = delegate (double a) { return Mathx.Abs(a); };
			}
			else if (typeof(T) == typeof(decimal))
			{
				IsSupported = true;

				// decimal arithmetic throws OverflowException when a result is out of range and
				// DivideByZeroException on a zero divisor. Min, max and abs here go through
				// System.Math rather than Mathx.
				GenericMath<decimal>.s_add = delegate (decimal a, decimal b) { return a + b; };
				GenericMath<decimal>.s_sub = delegate (decimal a, decimal b) { return a - b; };
				GenericMath<decimal>.s_mult = delegate (decimal a, decimal b) { return a * b; };
				GenericMath<decimal>.s_div = delegate (decimal a, decimal b) { return a / b; };
				GenericMath<decimal>.s_mod = delegate (decimal a, decimal b) { return a % b; };
				GenericMath<decimal>.s_neg = delegate (decimal a) { return -a; };

				GenericMath<decimal>.s_min = delegate (decimal a, decimal b) { return Math.Min(a, b); };
				GenericMath<decimal>.s_max = delegate (decimal a, decimal b) { return Math.Max(a, b); };

				GenericMath<decimal>.s_abs = delegate (decimal a) { return Math.Abs(a); };
			}
			else if (typeof(T) == typeof(Halfling.Geometry.Vector2D))
			{
				IsSupported = true;

				// The vector branches pass +, -, *, /, % and unary minus straight to the operators
				// declared on each vector type, so what those operators mean for vectors is
				// decided there, not here.
				GenericMath<Vector2D>.s_add = delegate (Vector2D a, Vector2D b) { return a + b; };
				GenericMath<Vector2D>.s_sub = delegate (Vector2D a, Vector2D b) { return a - b; };
				GenericMath<Vector2D>.s_mult = delegate (Vector2D a, Vector2D b) { return a * b; };
				GenericMath<Vector2D>.s_div = delegate (Vector2D a, Vector2D b) { return a / b; };
				GenericMath<Vector2D>.s_mod = delegate (Vector2D a, Vector2D b) { return a % b; };
				GenericMath<Vector2D>.s_neg = delegate (Vector2D a) { return -a; };

				// Min, max and abs are built here one component at a time, e.g. Min((1, 5), (3,
				// 2)) gives (1, 2), which need not equal either input.
				GenericMath<Vector2D>.s_min = delegate (Vector2D a, Vector2D b) { return new Vector2D(Mathx.Min(a.X, b.X), Mathx.Min(a.Y, b.Y)); };
				GenericMath<Vector2D>.s_max = delegate (Vector2D a, Vector2D b) { return new Vector2D(Mathx.Max(a.X, b.X), Mathx.Max(a.Y, b.Y)); };

				GenericMath<Vector2D>.s_abs = delegate (Vector2D a) { return new Vector2D(Mathx.Abs(a.X), Mathx.Abs(a.Y)); };
			}
			else if (typeof(T) == typeof(Halfling.Geometry.IntVector2D))
			{
				IsSupported = true;

				GenericMath<IntVector2D>.s_add = delegate (IntVector2D a, IntVector2D b) { return a + b; };
				GenericMath<IntVector2D>.s_sub = delegate (IntVector2D a, IntVector2D b) { return a - b; };
				GenericMath<IntVector2D>.s_mult = delegate (IntVector2D a, IntVector2D b) { return a * b; };
				GenericMath<IntVector2D>.s_div = delegate (IntVector2D a, IntVector2D b) { return a / b; };
				GenericMath<IntVector2D>.s_mod = delegate (IntVector2D a, IntVector2D b) { return a % b; };
				GenericMath<IntVector2D>.s_neg = delegate (IntVector2D a) { return -a; };

				GenericMath<IntVector2D>.s_min = delegate (IntVector2D a, IntVector2D b) { return new IntVector2D(Mathx.Min(a.X, b.X), Mathx.Min(a.Y, b.Y)); };
				GenericMath<IntVector2D>.s_max = delegate (IntVector2D a, IntVector2D b) { return new IntVector2D(Mathx.Max(a.X, b.X), Mathx.Max(a.Y, b.Y)); };

				GenericMath<IntVector2D>.s_abs = delegate (IntVector2D a) { return new IntVector2D(Mathx.Abs(a.X), Mathx.Abs(a.Y)); };
			}
			else if (typeof(T) == typeof(Halfling.Geometry.Vector3D))
			{
				IsSupported = true;

				GenericMath<Vector3D>.s_add = delegate (Vector3D a, Vector3D b) { return a + b; };
				GenericMath<Vector3D>.s_sub = delegate (Vector3D a, Vector3D b) { return a - b; };
				GenericMath<Vector3D>.s_mult = delegate (Vector3D a, Vector3D b) { return a * b; };
				GenericMath<Vector3D>.s_div = delegate (Vector3D a, Vector3D b) { return a / b; };
				GenericMath<Vector3D>.s_mod = delegate (Vector3D a, Vector3D b) { return a % b; };
				GenericMath<Vector3D>.s_neg = delegate (Vector3D a) { return -a; };

				GenericMath<Vector3D>.s_min = delegate (Vector3D a, Vector3D b) { return new Vector3D(Mathx.Min(a.X, b.X), Mathx.Min(a.Y, b.Y), Mathx.Min(a.Z, b.Z)); };
				GenericMath<Vector3D>.s_max = delegate (Vector3D a, Vector3D b) { return new Vector3D(Mathx.Max(a.X, b.X), Mathx.Max(a.Y, b.Y), Mathx.Max(a.Z, b.Z)); };

				GenericMath<Vector3D>.s_abs = delegate (Vector3D a) { return new Vector3D(Mathx.Abs(a.X), Mathx.Abs(a.Y), Mathx.Abs(a.Z)); };
			}
			else if (typeof(T) == typeof(Halfling.Geometry.IntVector3D))
			{
				IsSupported = true;

				GenericMath<IntVector3D>.s_add = delegate (IntVector3D a, IntVector3D b) { return a + b; };
				GenericMath<IntVector3D>.s_sub = delegate (IntVector3D a, IntVector3D b) { return a - b; };
				GenericMath<IntVector3D>.s_mult = delegate (IntVector3D a, IntVector3D b) { return a * b; };
				GenericMath<IntVector3D>.s_div = delegate (IntVector3D a, IntVector3D b) { return a / b; };
				GenericMath<IntVector3D>.s_mod = delegate (IntVector3D a, IntVector3D b) { return a % b; };
				GenericMath<IntVector3D>.s_neg = delegate (IntVector3D a) { return -a; };

				GenericMath<IntVector3D>.s_min = delegate (IntVector3D a, IntVector3D b) { return new IntVector3D(Mathx.Min(a.X, b.X), Mathx.Min(a.Y, b.Y), Mathx.Min(a.Z, b.Z)); };
				GenericMath<IntVector3D>.s_max = delegate (IntVector3D a, IntVector3D b) { return new IntVector3D(Mathx.Max(a.X, b.X), Mathx.Max(a.Y, b.Y), Mathx.Max(a.Z, b.Z)); };

				GenericMath<IntVector3D>.s_abs = delegate (IntVector3D a) { return new IntVector3D(Mathx.Abs(a.X), Mathx.Abs(a.Y), Mathx.Abs(a.Z)); };
			}
			else if (typeof(T) == typeof(Halfling.Geometry.Vector4D))
			{
				IsSupported = true;

				GenericMath<Vector4D>.s_add = delegate (Vector4D a, Vector4D b) { return a + b; };
				GenericMath<Vector4D>.s_sub = delegate (Vector4D a, Vector4D b) { return a - b; };
				GenericMath<Vector4D>.s_mult = delegate (Vector4D a, Vector4D b) { return a * b; };
				GenericMath<Vector4D>.s_div = delegate (Vector4D a, Vector4D b) { return a / b; };
				GenericMath<Vector4D>.s_mod = delegate (Vector4D a, Vector4D b) { return a % b; };
				GenericMath<Vector4D>.s_neg = delegate (Vector4D a) { return -a; };

				GenericMath<Vector4D>.s_min = delegate (Vector4D a, Vector4D b) { return new Vector4D(Mathx.Min(a.X, b.X), Mathx.Min(a.Y, b.Y), Mathx.Min(a.Z, b.Z), Mathx.Min(a.W, b.W)); };
				GenericMath<Vector4D>.s_max = delegate (Vector4D a, Vector4D b) { return new Vector4D(Mathx.Max(a.X, b.X), Mathx.Max(a.Y, b.Y), Mathx.Max(a.Z, b.Z), Mathx.Max(a.W, b.W)); };

				GenericMath<Vector4D>.s_abs = delegate (Vector4D a) { return new Vector4D(Mathx.Abs(a.X), Mathx.Abs(a.Y), Mathx.Abs(a.Z), Mathx.Abs(a.W)); };
			}
			else if (typeof(T) == typeof(Halfling.Geometry.IntVector4D))
			{
				IsSupported = true;

				GenericMath<IntVector4D>.s_add = delegate (IntVector4D a, IntVector4D b) { return a + b; };
				GenericMath<IntVector4D>.s_sub = delegate (IntVector4D a, IntVector4D b) { return a - b; };
				GenericMath<IntVector4D>.s_mult = delegate (IntVector4D a, IntVector4D b) { return a * b; };
				GenericMath<IntVector4D>.s_div = delegate (IntVector4D a, IntVector4D b) { return a / b; };
				GenericMath<IntVector4D>.s_mod = delegate (IntVector4D a, IntVector4D b) { return a % b; };
				GenericMath<IntVector4D>.s_neg = delegate (IntVector4D a) { return -a; };

				GenericMath<IntVector4D>.s_min = delegate (IntVector4D a, IntVector4D b) { return new IntVector4D(Mathx.Min(a.X, b.X), Mathx.Min(a.Y, b.Y), Mathx.Min(a.Z, b.Z), Mathx.Min(a.W, b.W)); };
				GenericMath<IntVector4D>.s_max = delegate (IntVector4D a, IntVector4D b) { return new IntVector4D(Mathx.Max(a.X, b.X), Mathx.Max(a.Y, b.Y), Mathx.Max(a.Z, b.Z), Mathx.Max(a.W, b.W)); };

				GenericMath<IntVector4D>.s_abs = delegate (IntVector4D a) { return new IntVector4D(Mathx.Abs(a.X), Mathx.Abs(a.Y), Mathx.Abs(a.Z), Mathx.Abs(a.W)); };
			}
			else
			{
				// Any other T falls through here, including reference types and nullable numerics
				// such as int?, which do not equal typeof(int). The slots are still filled, so
				// calling a forwarding method throws a NotSupportedException naming T instead of a
				// NullReferenceException.
				IsSupported = false;

				GenericMath<T>.s_add = delegate (T a, T b)
				{
					// The message is formatted when the delegate is called, so each failing call
					// reports T in its text.
					throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T)));
				};

				GenericMath<T>.s_sub = delegate (T a, T b)
				{
					throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T)));
				};

				GenericMath<T>.s_mult = delegate (T a, T b)
				{
					throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T)));
				};

				GenericMath<T>.s_div = delegate (T a, T b)
				{
					throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T)));
				};

				GenericMath<T>.s_mod = delegate (T a, T b)
				{
					throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T)));
				};

				GenericMath<T>.s_neg = delegate (T a)
				{
					throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T)));
				};

				GenericMath<T>.s_min = delegate (T a, T b)
				{
					throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T)));
				};

				GenericMath<T>.s_max = delegate (T a, T b)
				{
					throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T)));
				};

				GenericMath<T>.s_abs = delegate (T a)
				{
					throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T)));
				};
			}
		}

		/// <summary>
		/// Installs caller-supplied delegates for T. It can add a type the constructor does not
		/// know or replace a built-in one, and the change applies to every later call for that
		/// closed type anywhere in the program. Lerp does not use these delegates.
		/// </summary>
		public static void Setup(
			Func<T, T, T> add, Func<T, T, T> sub, Func<T, T, T> mult, Func<T, T, T> div, Func<T, T, T> mod, Func<T, T> neg, Func<T, T, T> min, Func<T, T, T> max, Func<T, T> abs)
		{
			// IsSupported and the slots are set in parameter order. When an argument is null, the
			// ArgumentNullException is thrown after IsSupported and the slots before that argument
			// have already been changed.
			IsSupported = true;
			GenericMath<T>.s_add = add ?? throw new ArgumentNullException("add");
			GenericMath<T>.s_sub = sub ?? throw new ArgumentNullException("sub");
			GenericMath<T>.s_mult = mult ?? throw new ArgumentNullException("mult");
			GenericMath<T>.s_div = div ?? throw new ArgumentNullException("div");
			GenericMath<T>.s_mod = mod ?? throw new ArgumentNullException("mod");
			GenericMath<T>.s_neg = neg ?? throw new ArgumentNullException("neg");
			GenericMath<T>.s_min = min ?? throw new ArgumentNullException("min");
			GenericMath<T>.s_max = max ?? throw new ArgumentNullException("max");
			GenericMath<T>.s_abs = abs ?? throw new ArgumentNullException("abs");
		}

		/// <summary>
		/// Add and the other forwarding methods add no checks of their own: overflow, division by
		/// zero and unsupported types behave exactly as the stored delegate does.
		/// </summary>
		public static T Add(T a, T b)
		{
			return s_add(a, b);
		}

		public static T Sub(T a, T b)
		{
			return s_sub(a, b);
		}

		public static T Mult(T a, T b)
		{
			return s_mult(a, b);
		}

		public static T Div(T a, T b)
		{
			return s_div(a, b);
		}

		public static T Mod(T a, T b)
		{
			return s_mod(a, b);
		}

		/// <summary>
		/// For byte, ushort, uint and ulong this throws NotSupportedException unless Setup has
		/// replaced the delegate.
		/// </summary>
		public static T Neg(T a)
		{
			return s_neg(a);
		}

		public static T Min(T a, T b)
		{
			return s_min(a, b);
		}

		public static T Max(T a, T b)
		{
			return s_max(a, b);
		}

		public static T Abs(T a)
		{
			return s_abs(a);
		}

		/// <summary>
		/// Cached interpolation delegate for T, built on the first Lerp call and kept apart from
		/// the table above, so Setup does not change it.
		/// </summary>
		private static Func<T, T, float, T> s_lerp;

		/// <summary>
		/// Interpolates from <paramref name="a"/> to <paramref name="b"/> by <paramref name="t"/>: with T's own static
		/// Lerp(T, T, float) (vectors, colors, angles, rects), else a + (b - a) * t worked out in double (numbers).
		/// </summary>
		public static T Lerp(T a, T b, float t)
		{
			// The null check takes no lock, so concurrent first calls may each build a delegate;
			// each builds the same one, and the last assignment stays.
			if (s_lerp == null)
			{
				// GetMethod with an argument-type list returns a public method with exactly that
				// signature, static or instance. The check that follows accepts only a static one
				// returning T, so Delegate.CreateDelegate can bind it as a Func taking the three
				// arguments directly.
				var method = typeof(T).GetMethod("Lerp", new[] { typeof(T), typeof(T), typeof(float) });
				s_lerp = method != null && method.IsStatic && method.ReturnType == typeof(T)
					? (Func<T, T, float, T>)Delegate.CreateDelegate(typeof(Func<T, T, float, T>), method)
					: (x, y, f) => (T)Convert.ChangeType(Convert.ToDouble(x) + (Convert.ToDouble(y) - Convert.ToDouble(x)) * f, typeof(T));
			}
			return s_lerp(a, b, t);
		}
	}
}
