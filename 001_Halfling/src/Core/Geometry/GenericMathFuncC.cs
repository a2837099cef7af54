/*
 * A generic static class holding a table of arithmetic delegates, one group per supported element
 * type: byte through decimal, and the float and integer 2D, 3D and 4D vector types. Every closed
 * type such as GenericMath<int> gets its own copy of every static field, all set up once by the
 * field initializers. The scalar and vector groups have add, subtract, multiply, divide, modulo
 * and negate; the vector groups add component-wise min, max and abs. The Default group is typed on
 * T itself and only ever throws NotSupportedException.
 */
using System;
using Halfling.Geometry;

namespace Halfling
{
    /// <summary>
    /// A static class that supplies some useful methods where the types are re-definable.
    /// </summary>
    public static class GenericMath<T>
    {
        #region Primitive methods
        /// <summary>
        /// C# promotes byte operands to int before doing arithmetic, so the cast back to byte is
        /// needed for this to compile. In the default unchecked context the cast keeps the low 8
        /// bits, so 200 + 100 = 300 comes back as 44.
        /// </summary>
        static Func<byte, byte, byte> Add_Byte = (a, b) => (byte)(a + b);
        /// <summary>
        /// Subtraction wraps the same way: 5 - 10 = -5 as an int, which becomes 251 as a byte.
        /// </summary>
        static Func<byte, byte, byte> Sub_Byte = (a, b) => (byte)(a - b);
        static Func<byte, byte, byte> Mul_Byte = (a, b) => (byte)(a * b);
        /// <summary>
        /// Integer division truncates toward zero, and a zero divisor throws DivideByZeroException.
        /// The same holds for every integer type in this class.
        /// </summary>
        static Func<byte, byte, byte> Div_Byte = (a, b) => (byte)(a / b);
        static Func<byte, byte, byte> Mod_Byte = (a, b) => (byte)(a % b);
        /// <summary>
        /// Unsigned types throw on negation rather than wrapping. The byte, ushort, uint and ulong
        /// groups each also have a Pos delegate that returns its argument unchanged.
        /// </summary>
        static Func<byte, byte> Neg_Byte = (a) => throw new NotSupportedException("Cannot negate unsigned numbers.");
        static Func<byte, byte> Pos_Byte = (a) => (a);

        /// <summary>
        /// Same promote-then-truncate pattern as byte, but as signed 8-bit: 100 + 100 = 200 wraps
        /// to -56.
        /// </summary>
        static Func<sbyte, sbyte, sbyte> Add_SByte = (a, b) => (sbyte)(a + b);
        static Func<sbyte, sbyte, sbyte> Sub_SByte = (a, b) => (sbyte)(a - b);
        static Func<sbyte, sbyte, sbyte> Mul_SByte = (a, b) => (sbyte)(a * b);
        static Func<sbyte, sbyte, sbyte> Div_SByte = (a, b) => (sbyte)(a / b);
        static Func<sbyte, sbyte, sbyte> Mod_SByte = (a, b) => (sbyte)(a % b);
        /// <summary>
        /// Negating -128 gives 128 as an int, and the cast turns it back into -128, so negation is
        /// not symmetric at the minimum value.
        /// </summary>
        static Func<sbyte, sbyte> Neg_SByte = (a) => (sbyte)(-a);

        /// <summary>
        /// Like the byte and sbyte groups, short values are promoted to int, so each result is cast
        /// back and wraps modulo 2^16.
        /// </summary>
        static Func<short, short, short> Add_Short = (a, b) => (short)(a + b);
        static Func<short, short, short> Sub_Short = (a, b) => (short)(a - b);
        static Func<short, short, short> Mul_Short = (a, b) => (short)(a * b);
        static Func<short, short, short> Div_Short = (a, b) => (short)(a / b);
        static Func<short, short, short> Mod_Short = (a, b) => (short)(a % b);
        static Func<short, short> Neg_Short = (a) => (short)(-a);

        static Func<ushort, ushort, ushort> Add_UShort = (a, b) => (ushort)(a + b);
        /// <summary>
        /// 3 - 5 for ushort is -2 as an int, which the cast turns into 65534.
        /// </summary>
        static Func<ushort, ushort, ushort> Sub_UShort = (a, b) => (ushort)(a - b);
        static Func<ushort, ushort, ushort> Mul_UShort = (a, b) => (ushort)(a * b);
        static Func<ushort, ushort, ushort> Div_UShort = (a, b) => (ushort)(a / b);
        static Func<ushort, ushort, ushort> Mod_UShort = (a, b) => (ushort)(a % b);
        static Func<ushort, ushort> Neg_UShort = (a) => throw new NotSupportedException("Cannot negate unsigned numbers.");
        static Func<ushort, ushort> Pos_UShort = (a) => (a);

        /// <summary>
        /// From int upward no cast is needed, because the operator already returns the operand
        /// type. In an unchecked context, overflow wraps: int.MaxValue + 1 gives int.MinValue.
        /// </summary>
        static Func<int,int,int> Add_Int = (a, b) => a + b;
        static Func<int,int,int> Sub_Int = (a, b) => a - b;
        static Func<int,int,int> Mul_Int = (a, b) => a * b;
        static Func<int,int,int> Div_Int = (a, b) => a / b;
        /// <summary>
        /// The remainder takes the sign of the dividend: -7 % 3 is -1 and 7 % -3 is 1.
        /// </summary>
        static Func<int,int,int> Mod_Int = (a, b) => a % b;
        /// <summary>
        /// -int.MinValue cannot be represented, so in an unchecked context it comes back as
        /// int.MinValue.
        /// </summary>
        static Func<int,int> Neg_Int = (a) => -a;

        static Func<uint, uint, uint> Add_UInt = (a, b) => a + b;
        /// <summary>
        /// Unsigned subtraction below zero wraps: 3u - 5u gives 4294967294.
        /// </summary>
        static Func<uint, uint, uint> Sub_UInt = (a, b) => a - b;
        static Func<uint, uint, uint> Mul_UInt = (a, b) => a * b;
        static Func<uint, uint, uint> Div_UInt = (a, b) => a / b;
        static Func<uint, uint, uint> Mod_UInt = (a, b) => a % b;
        static Func<uint, uint> Neg_UInt = (a) => throw new NotSupportedException("Cannot negate unsigned numbers.");
        static Func<uint, uint> Pos_UInt = (a) => (a);

        static Func<long, long, long> Add_Long = (a, b) => a + b;
        static Func<long, long, long> Sub_Long = (a, b) => a - b;
        /// <summary>
        /// Long multiplication wraps modulo 2^64 in an unchecked context instead of widening.
        /// </summary>
        static Func<long, long, long> Mul_Long = (a, b) => a * b;
        static Func<long, long, long> Div_Long = (a, b) => a / b;
        static Func<long, long, long> Mod_Long = (a, b) => a % b;
        static Func<long, long> Neg_Long = (a) => -a;

        static Func<ulong, ulong, ulong> Add_ULong = (a, b) => a + b;
        static Func<ulong, ulong, ulong> Sub_ULong = (a, b) => a - b;
        /// <summary>
        /// Ulong multiplication also wraps modulo 2^64.
        /// </summary>
        static Func<ulong, ulong, ulong> Mul_ULong = (a, b) => a * b;
        static Func<ulong, ulong, ulong> Div_ULong = (a, b) => a / b;
        static Func<ulong, ulong, ulong> Mod_ULong = (a, b) => a % b;
        static Func<ulong, ulong> Neg_ULong = (a) => throw new NotSupportedException("Cannot negate unsigned numbers.");
        static Func<ulong, ulong> Pos_ULong = (a) => (a);

        static Func<float, float, float> Add_Float = (a, b) => a + b;
        static Func<float, float, float> Sub_Float = (a, b) => a - b;
        static Func<float, float, float> Mul_Float = (a, b) => a * b;
        /// <summary>
        /// Float division by zero does not throw: 1f / 0f is positive infinity and 0f / 0f is NaN.
        /// The double group behaves the same way.
        /// </summary>
        static Func<float, float, float> Div_Float = (a, b) => a / b;
        /// <summary>
        /// Floating remainder keeps the fractional part: 5.5f % 2f is 1.5f.
        /// </summary>
        static Func<float, float, float> Mod_Float = (a, b) => a % b;
        static Func<float, float> Neg_Float = (a) => -a;

        static Func<double, double, double> Add_Double = (a, b) => a + b;
        static Func<double, double, double> Sub_Double = (a, b) => a - b;
        static Func<double, double, double> Mul_Double = (a, b) => a * b;
        static Func<double, double, double> Div_Double = (a, b) => a / b;
        static Func<double, double, double> Mod_Double = (a, b) => a % b;
        static Func<double, double> Neg_Double = (a) => -a;

        /// <summary>
        /// Decimal arithmetic throws OverflowException when a result is out of range, even in an
        /// unchecked context.
        /// </summary>
        static Func<decimal, decimal, decimal> Add_Decimal = (a, b) => a + b;
        static Func<decimal, decimal, decimal> Sub_Decimal = (a, b) => a - b;
        static Func<decimal, decimal, decimal> Mul_Decimal = (a, b) => a * b;
        /// <summary>
        /// Unlike float and double, decimal division by zero throws DivideByZeroException.
        /// </summary>
        static Func<decimal, decimal, decimal> Div_Decimal = (a, b) => a / b;
        static Func<decimal, decimal, decimal> Mod_Decimal = (a, b) => a % b;
        static Func<decimal, decimal> Neg_Decimal = (a) => -a;
        #endregion

        #region Vector2D
        /// <summary>
        /// The vector groups forward to the vector type's own operators, so the meaning of *, / and
        /// % comes from that type.
        /// </summary>
        static Func<Vector2D, Vector2D, Vector2D> Add_Vec2f = (a, b) => a + b;
        static Func<Vector2D, Vector2D, Vector2D> Sub_Vec2f = (a, b) => a - b;
        static Func<Vector2D, Vector2D, Vector2D> Mul_Vec2f = (a, b) => a * b;
        static Func<Vector2D, Vector2D, Vector2D> Div_Vec2f = (a, b) => a / b;
        static Func<Vector2D, Vector2D, Vector2D> Mod_Vec2f = (a, b) => a % b;
        static Func<Vector2D, Vector2D> Neg_Vec2f = (a) => -a;
        /// <summary>
        /// Min works component by component, so the result need not equal either input: (1, 5) and
        /// (3, 2) give (1, 2).
        /// </summary>
        static Func<Vector2D, Vector2D, Vector2D> Min_Vec2f = (a, b) => new Vector2D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
        /// <summary>
        /// Max mirrors Min: (1, 5) and (3, 2) give (3, 5).
        /// </summary>
        static Func<Vector2D, Vector2D, Vector2D> Max_Vec2f = (a, b) => new Vector2D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        /// <summary>
        /// Abs takes each component on its own: (-2, 3) gives (2, 3).
        /// </summary>
        static Func<Vector2D, Vector2D> Abs_Vec2f = (a) => new Vector2D(Math.Abs(a.X), Math.Abs(a.Y));
        #endregion

        #region IntVector2D
        /// <summary>
        /// The integer 2D group has the same shape as the float one; its arithmetic comes from the
        /// IntVector2D operators.
        /// </summary>
        static Func<IntVector2D, IntVector2D, IntVector2D> Add_Vec2i = (a, b) => a + b;
        static Func<IntVector2D, IntVector2D, IntVector2D> Sub_Vec2i = (a, b) => a - b;
        static Func<IntVector2D, IntVector2D, IntVector2D> Mul_Vec2i = (a, b) => a * b;
        static Func<IntVector2D, IntVector2D, IntVector2D> Div_Vec2i = (a, b) => a / b;
        static Func<IntVector2D, IntVector2D, IntVector2D> Mod_Vec2i = (a, b) => a % b;
        static Func<IntVector2D, IntVector2D> Neg_Vec2i = (a) => (-a);
        /// <summary>
        /// Component-wise minimum for integer vectors: (4, -1) and (2, 7) give (2, -1).
        /// </summary>
        static Func<IntVector2D, IntVector2D, IntVector2D> Min_Vec2i = (a, b) => new IntVector2D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
        static Func<IntVector2D, IntVector2D, IntVector2D> Max_Vec2i = (a, b) => new IntVector2D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        static Func<IntVector2D, IntVector2D> Abs_Vec2i = (a) => new IntVector2D(Math.Abs(a.X), Math.Abs(a.Y));
        #endregion

        #region Vector3D
        static Func<Vector3D, Vector3D, Vector3D> Add_Vec3f = (a, b) => a + b;
        static Func<Vector3D, Vector3D, Vector3D> Sub_Vec3f = (a, b) => a - b;
        static Func<Vector3D, Vector3D, Vector3D> Mul_Vec3f = (a, b) => a * b;
        static Func<Vector3D, Vector3D, Vector3D> Div_Vec3f = (a, b) => a / b;
        static Func<Vector3D, Vector3D, Vector3D> Mod_Vec3f = (a, b) => a % b;
        static Func<Vector3D, Vector3D> Neg_Vec3f = (a) => -a;
        /// <summary>
        /// The 3D min, max and abs repeat the 2D pattern with a Z component added.
        /// </summary>
        static Func<Vector3D, Vector3D, Vector3D> Min_Vec3f = (a, b) => new Vector3D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        static Func<Vector3D, Vector3D, Vector3D> Max_Vec3f = (a, b) => new Vector3D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        static Func<Vector3D, Vector3D> Abs_Vec3f = (a) => new Vector3D(Math.Abs(a.X), Math.Abs(a.Y), Math.Abs(a.Z));
        #endregion

        #region IntVector3D
        static Func<IntVector3D, IntVector3D, IntVector3D> Add_Vec3i = (a, b) => a + b;
        static Func<IntVector3D, IntVector3D, IntVector3D> Sub_Vec3i = (a, b) => a - b;
        static Func<IntVector3D, IntVector3D, IntVector3D> Mul_Vec3i = (a, b) => a * b;
        static Func<IntVector3D, IntVector3D, IntVector3D> Div_Vec3i = (a, b) => a / b;
        static Func<IntVector3D, IntVector3D, IntVector3D> Mod_Vec3i = (a, b) => a % b;
        static Func<IntVector3D, IntVector3D> Neg_Vec3i = (a) => (-a);
        static Func<IntVector3D, IntVector3D, IntVector3D> Min_Vec3i = (a, b) => new IntVector3D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        static Func<IntVector3D, IntVector3D, IntVector3D> Max_Vec3i = (a, b) => new IntVector3D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        static Func<IntVector3D, IntVector3D> Abs_Vec3i = (a) => new IntVector3D(Math.Abs(a.X), Math.Abs(a.Y), Math.Abs(a.Z));
        #endregion

        #region Vector4D
        static Func<Vector4D, Vector4D, Vector4D> Add_Vec4f = (a, b) => a + b;
        static Func<Vector4D, Vector4D, Vector4D> Sub_Vec4f = (a, b) => a - b;
        static Func<Vector4D, Vector4D, Vector4D> Mul_Vec4f = (a, b) => a * b;
        static Func<Vector4D, Vector4D, Vector4D> Div_Vec4f = (a, b) => a / b;
        static Func<Vector4D, Vector4D, Vector4D> Mod_Vec4f = (a, b) => a % b;
        static Func<Vector4D, Vector4D> Neg_Vec4f = (a) => (-a);
        /// <summary>
        /// The 4D versions also compare W: (1, 2, 3, 4) and (4, 3, 2, 1) give (1, 2, 2, 1).
        /// </summary>
        static Func<Vector4D, Vector4D, Vector4D> Min_Vec4f = (a, b) => new Vector4D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z), Math.Min(a.W, b.W));
        static Func<Vector4D, Vector4D, Vector4D> Max_Vec4f = (a, b) => new Vector4D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z), Math.Max(a.W, b.W));
        static Func<Vector4D, Vector4D> Abs_Vec4f = (a) => new Vector4D(Math.Abs(a.X), Math.Abs(a.Y), Math.Abs(a.Z), Math.Abs(a.W));
        #endregion

        #region IntVector4D
        static Func<IntVector4D, IntVector4D, IntVector4D> Add_Vec4i = (a, b) => a + b;
        static Func<IntVector4D, IntVector4D, IntVector4D> Sub_Vec4i = (a, b) => a - b;
        static Func<IntVector4D, IntVector4D, IntVector4D> Mul_Vec4i = (a, b) => a * b;
        static Func<IntVector4D, IntVector4D, IntVector4D> Div_Vec4i = (a, b) => a / b;
        static Func<IntVector4D, IntVector4D, IntVector4D> Mod_Vec4i = (a, b) => a % b;
        static Func<IntVector4D, IntVector4D> Neg_Vec4i = (a) => (-a);
        static Func<IntVector4D, IntVector4D, IntVector4D> Min_Vec4i = (a, b) => new IntVector4D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z), Math.Min(a.W, b.W));
        static Func<IntVector4D, IntVector4D, IntVector4D> Max_Vec4i = (a, b) => new IntVector4D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z), Math.Max(a.W, b.W));
        /// <summary>
        /// Abs applies Math.Abs to each of the four components independently.
        /// </summary>
        static Func<IntVector4D, IntVector4D> Abs_Vec4i = (a) => new IntVector4D(Math.Abs(a.X), Math.Abs(a.Y), Math.Abs(a.Z), Math.Abs(a.W));
        #endregion

        #region Default methods
        /// <summary>
        /// The Default delegates are typed on T, so they fit any type argument. They throw, naming
        /// the closed type; for GenericMath&lt;string&gt; the message names System.String.
        /// </summary>
        static Func<T, T, T> Add_Default = (a, b) => { throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T))); };
        static Func<T, T, T> Sub_Default = (a, b) => { throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T))); };
        static Func<T, T, T> Mul_Default = (a, b) => { throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T))); };
        static Func<T, T, T> Div_Default = (a, b) => { throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T))); };
        static Func<T, T, T> Mod_Default = (a, b) => { throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T))); };
        /// <summary>
        /// The default negate throws the same exception as the binary defaults, so an unsupported T
        /// fails the same way for every operation.
        /// </summary>
        static Func<T, T> Neg_Default = (a) => { throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T))); };
        /// <summary>
        /// Min, Max and Abs also have defaults, even though the scalar groups define no min, max or
        /// abs of their own.
        /// </summary>
        static Func<T, T, T> Min_Default = (a, b) => { throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T))); };
        static Func<T, T, T> Max_Default = (a, b) => { throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T))); };
        static Func<T, T> Abs_Default = (a) => { throw new NotSupportedException(string.Format("GenericMath does not support type '{0}'.", typeof(T))); };
        #endregion
    }
}
