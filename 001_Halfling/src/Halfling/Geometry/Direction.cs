/*
 * Represents a heading as a single float of radians kept between LowerBound and UpperBound, and
 * provides the arithmetic, comparison, interpolation and serialization that heading needs. Every
 * path that builds a value from an arbitrary float goes through the wrapping constructor, so
 * AngleTo, Lerp and the easing methods can assume both operands already share that range when they
 * pick the shorter way around the circle. Negative radians count as the top half, so Up is
 * negative half-pi. Serialization writes the raw float in binary form and degrees with a "d"
 * suffix in object text.
 */
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Developer.Editing;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Halfling.PortableHashing;

namespace Halfling.Geometry
{
    [ReflectivePortableHashable]
    public partial struct Direction : IGenericSerializable, IObjectTextSerializable, IEquatable<Direction>, IComparable, IComparable<Direction>
    {
        /// <summary>
        /// Static initializers run in textual order, and the Direction instances below call the
        /// wrapping constructor, so these bounds must stay declared above them.
        /// </summary>
        public static readonly float LowerBound = -MathHelper.Pi;
        public static readonly float UpperBound = MathHelper.Pi;
        public static readonly Direction Zero = new Direction(0f);
        public static readonly Direction Left = new Direction(-MathHelper.Pi);
        public static readonly Direction Up = new Direction(-MathHelper.HalfPi);
        /// <summary>
        /// Right and Zero hold the same value, 0 radians, and compare equal.
        /// </summary>
        public static readonly Direction Right = new Direction(0f);
        public static readonly Direction Down = new Direction(MathHelper.HalfPi);
        /// <summary>
        /// Only field and the only input to equality, ordering, hashing and the portable hash; the
        /// constructors and the float conversions wrap it into the bounds before storing it.
        /// </summary>
        [PortableHash] private float _radians;
        
        /// <summary>
        /// Splits the circle at 0 and at plus or minus half-pi; for example -2.0 is below -half-pi
        /// and gives TopLeft, while exactly 0 and exactly half-pi both fall into BottomRight and
        /// exactly -half-pi falls into TopRight.
        /// </summary>
        public Quadrant Quadrant
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                if (this._radians < 0f)
                {
                    //Top
                    if (this._radians < -MathHelper.HalfPi)
                    {
                        return Quadrant.TopLeft;
                    }
                    else
                    {
                        return Quadrant.TopRight;
                    }
                }
                else
                {
                    //Bottom
                    if (this._radians > MathHelper.HalfPi)
                    {
                        return Quadrant.BottomLeft;
                    }
                    else
                    {
                        return Quadrant.BottomRight;
                    }
                }
            }

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Direction(float radians)
        {
            // Wrapping here keeps the field in range for every value built from an arbitrary
            // float, including the results of the operators and implicit conversions below.
            this._radians = Mathx.Wrap(radians, LowerBound, UpperBound); ;
        }
        /// <summary>
        /// Accepts a "d" suffix for degrees, an "r" suffix for radians, or no suffix for radians,
        /// always parsed with the invariant culture; for example "90d" goes through FromDegrees to
        /// half-pi, the same value as Down.
        /// </summary>
        [ObjectTextConstructor]
        public Direction(ObjectTextSerializer s, IOTNode node)
        {
            string text = (string)s.Read(node, typeof(string));
            if (text.EndsWith("d"))
            {
                var f = float.Parse(text.Substring(0, text.Length - 1), CultureInfo.InvariantCulture);
                this = FromDegrees(f);
            }
            else if(text.EndsWith("r"))
            {
                var f = float.Parse(text.Substring(0, text.Length - 1), CultureInfo.InvariantCulture);
                this = (Direction)f;
            }
            else
            {
                var f = float.Parse(text, CultureInfo.InvariantCulture);
                this = (Direction)f;
            }            
        }
        /// <summary>
        /// Pairs with the binary WriteTo below, which writes the single stored float; the value
        /// read is stored as it is, without wrapping.
        /// </summary>
        public Direction(GenericSerialReader reader)
        {
            this._radians = reader.Read<float>();
        }        

        public override bool Equals(object obj)
        {
            return obj is Direction && Equals((Direction)obj);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(Direction d)
        {
            // Exact float comparison, so two headings that differ only by rounding are not equal;
            // GetHashCode uses the same field so it agrees with this.
            return _radians == d._radians;
        }
        int IComparable.CompareTo(object obj)
        {
            // The unboxing cast throws for an argument that is not a boxed Direction, including
            // null.
            return CompareTo((Direction)obj);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CompareTo(Direction d)
        {
            return _radians.CompareTo(d._radians);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            return _radians.GetHashCode();
        }

        /// <summary>
        /// Returns the signed shortest rotation from this to d, negative when decreasing radians is
        /// shorter. For this=3.0 and d=-3.0 the direct gap is 6.0, the other way is about 0.283, so
        /// the result is +0.283, which crosses the seam at pi. For this=1, d=0 the result is -1.
        /// Equal values give 0, and a gap of exactly pi gives +pi because the tie goes to diff2.
        /// </summary>
        public Angle AngleTo(Direction d)
        {
            float diff1, diff2;

            if (this._radians > d._radians)
            {
                var diff = this._radians - d._radians;
                diff1 = diff;
                diff2 = MathHelper.TwoPi - diff;
            }
            else
            {
                var diff = d._radians - this._radians;
                diff1 = MathHelper.TwoPi - diff;
                diff2 = diff;
            }
            return diff1 < diff2 ? -diff1 : diff2;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Angle AngularDistanceTo(Direction d)
        {
            return Math.Abs(this.AngleTo(d));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Angle AngularSignTo(Direction d)
        {
            return Math.Sign(this.AngleTo(d));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Direction RotateToward(Direction d, float radians)
        {
            // Capping the step at the remaining distance keeps the result from overshooting d;
            // when the headings are equal the sign is 0 and the heading does not move.
            radians = Math.Min(radians, this.AngularDistanceTo(d));
            return this + this.AngularSignTo(d) * radians;
        }
        /// <summary>
        /// Moves toward d only when the sign of radians matches the side d lies on, capping the
        /// step at the remaining distance; otherwise returns this unchanged. For this=0 and d=1,
        /// radians=0.5 gives 0.5, while radians=-0.5 leaves the heading at 0.
        /// </summary>
        public Direction ReconcileToward(Direction d, float radians)
        {
            Angle sign = this.AngularSignTo(d);
            float signF = Math.Sign(radians);
            if (sign == signF)
            {
                radians = Math.Min(Math.Abs(radians), this.AngularDistanceTo(d));
                return this + sign * radians;
            }
            else
            {
                return this;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Direction Opposite()
        {
            // Adding pi and wrapping through the constructor gives the heading half a turn away,
            // for example 0 becomes the wrapped value of pi.
            return new Direction(_radians + MathHelper.Pi);
        }

        /// <summary>
        /// Returns this unchanged when the arc contains it, otherwise whichever arc edge is
        /// angularly closer, with a tie going to NearEdge.
        /// </summary>
        public Direction Clamp(Arc arc)
        {
            if (arc.Contains(this))
            {
                return this;
            }
            else
            {
                var dir1 = arc.NearEdge;
                var dir2 = arc.FarEdge;
                if (dir1.AngularDistanceTo(this) <= dir2.AngularDistanceTo(this))
                {
                    return dir1;
                }
                else
                {
                    return dir2;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float ToDegrees()
        {
            // Scales by 360 over two pi, so half-pi gives 90 and -pi gives -180.
            return this._radians * 360f / MathHelper.TwoPi;
        }
        public override string ToString()
        {
            // Formats the raw radians with the current culture, unlike the object-text WriteTo,
            // which writes invariant-culture degrees.
            return _radians.ToString(CultureInfo.CurrentCulture);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort ToUInt16()
        {
            // Maps the stored value between LowerBound and UpperBound to a fraction and scales it
            // to the ushort range; the cast truncates, so a round trip through FromUInt16 can come
            // back slightly lower.
            float f = Mathx.InverseLerp(Direction.LowerBound, Direction.UpperBound, this._radians);
            return (ushort)(f * ushort.MaxValue);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ToByte()
        {
            float f = Mathx.InverseLerp(Direction.LowerBound, Direction.UpperBound, this._radians);
            // Same mapping as ToUInt16 but onto 0 to 255, so each step covers about 2.5 degrees of
            // heading.
            return (byte)(f * byte.MaxValue);
        }

        public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            writer.Write(_radians);
        }
        public void WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker pt)
        {
            // The degrees text written here with a "d" suffix is the form the object-text
            // constructor reads back through FromDegrees.
            if (s == null) { throw new ArgumentNullException("s"); }

            float am = this.ToDegrees();
            s.Write(
                node,
                am.ToString(CultureInfo.InvariantCulture) + "d");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction FromDegrees(float f)
        {
            // A full turn is returned directly as Zero instead of converting 2 pi and relying on
            // the wrap to land back on 0.
            if (f == 360f)
            {
                return Direction.Zero;
            }
            else
            {
                return (Direction)(f * MathHelper.Pi / 180f);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction FromUInt16(ushort val)
        {
            // Inverse of ToUInt16: 0 maps to LowerBound and 65535 to UpperBound before the
            // constructor wraps the result.
            float f = val / (float)ushort.MaxValue;
            return new Direction(Mathx.Lerp(Direction.LowerBound, Direction.UpperBound, f));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction FromByte(byte val)
        {
            float f = val / (float)byte.MaxValue;
            return new Direction(Mathx.Lerp(Direction.LowerBound, Direction.UpperBound, f));
        }
        /// <summary>
        /// Interpolates along the shorter way round. When the gap exceeds pi, the target is moved 2
        /// pi minus the gap past a on the other side, so the path crosses the seam and the cast
        /// wraps the result. For a=3.0 and b=-3.0 the gap is 6.0, the target becomes about 3.283,
        /// and t=0.5 gives about 3.14. EaseIn, EaseOut and EaseInOut below use the same branches
        /// with a different curve.
        /// </summary>
        public static Direction Lerp(Direction from, Direction to, float t)
        {
            float a = from._radians;
            float b = to._radians;
            if (b > a)
            {
                var diff1 = b - a;
                if (diff1 <= Math.PI)
                {
                    return (Direction)Mathx.Lerp(a, b, t);
                }
                else
                {
                    var diff2 = MathHelper.TwoPi - diff1;
                    return (Direction)Mathx.Lerp(a, a - diff2, t);
                }
            }
            else
            {
                var diff1 = a - b;
                if (diff1 <= Math.PI)
                {
                    return (Direction)Mathx.Lerp(a, b, t);
                }
                else
                {
                    var diff2 = MathHelper.TwoPi - diff1;
                    return (Direction)Mathx.Lerp(a, a + diff2, t);
                }
            }
        }
        public static Direction EaseIn(Direction from, Direction to, float t)
        {
            float a = from._radians;
            float b = to._radians;
            if (b > a)
            {
                var diff1 = b - a;
                if (diff1 <= Math.PI)
                {
                    return (Direction)Mathx.EaseIn(a, b, t);
                }
                else
                {
                    var diff2 = MathHelper.TwoPi - diff1;
                    return (Direction)Mathx.EaseIn(a, a - diff2, t);
                }
            }
            else
            {
                var diff1 = a - b;
                if (diff1 <= Math.PI)
                {
                    return (Direction)Mathx.EaseIn(a, b, t);
                }
                else
                {
                    var diff2 = MathHelper.TwoPi - diff1;
                    return (Direction)Mathx.EaseIn(a, a + diff2, t);
                }
            }
        }
        public static Direction EaseOut(Direction from, Direction to, float t)
        {
            float a = from._radians;
            float b = to._radians;
            if (b > a)
            {
                var diff1 = b - a;
                if (diff1 <= Math.PI)
                {
                    return (Direction)Mathx.EaseOut(a, b, t);
                }
                else
                {
                    var diff2 = MathHelper.TwoPi - diff1;
                    return (Direction)Mathx.EaseOut(a, a - diff2, t);
                }
            }
            else
            {
                var diff1 = a - b;
                if (diff1 <= Math.PI)
                {
                    return (Direction)Mathx.EaseOut(a, b, t);
                }
                else
                {
                    var diff2 = MathHelper.TwoPi - diff1;
                    return (Direction)Mathx.EaseOut(a, a + diff2, t);
                }
            }
        }
        public static Direction EaseInOut(Direction from, Direction to, float t)
        {
            float a = from._radians;
            float b = to._radians;
            if (b > a)
            {
                var diff1 = b - a;
                if (diff1 <= Math.PI)
                {
                    return (Direction)Mathx.EaseInOut(a, b, t);
                }
                else
                {
                    var diff2 = MathHelper.TwoPi - diff1;
                    return (Direction)Mathx.EaseInOut(a, (a - diff2), t);
                }
            }
            else
            {
                var diff1 = a - b;
                if (diff1 <= Math.PI)
                {
                    return (Direction)Mathx.EaseInOut(a, b, t);
                }
                else
                {
                    var diff2 = MathHelper.TwoPi - diff1;
                    return (Direction)Mathx.EaseInOut(a, (a + diff2), t);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator==(Direction d1, Direction d2)
        {
            return d1.Equals(d2);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator!=(Direction d1, Direction d2)
        {
            return !d1.Equals(d2);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction operator+(Direction d, float radians)
        {
            return new Direction(d._radians + radians);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction operator+(float radians, Direction d)
        {
            return new Direction(radians + d._radians);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float operator +(Direction d1, Direction d2)
        {
            // Returns the raw sum as a float without wrapping, so the result can lie outside the
            // heading bounds.
            return d1._radians + d2._radians;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction operator -(Direction d, float radians)
        {
            return new Direction(d._radians - radians);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float operator -(Direction d1, Direction d2)
        {
            // Raw difference between the stored values, which can range from -2 pi to 2 pi;
            // AngleTo gives the shortest signed rotation instead.
            return d1._radians - d2._radians;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator float(Direction a)
        {
            return a._radians;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator Direction(float f)
        {
            return new Direction(f);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator Angle(Direction d)
        {
            return new Angle(d._radians);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator Direction(Angle a)
        {
            return new Direction((float)a);
        }

    }
}
