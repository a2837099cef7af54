/*
 * Direction stores one angle as a float in radians, kept in the half-open range [LowerBound,
 * UpperBound), that is [-π, π). Every way of building a value goes through the float constructor,
 * which wraps the input into that range: the serialization constructors, the conversions, the
 * arithmetic operators and the interpolations. AngleTo finds the signed shortest turn between two
 * directions, and the distance, sign, rotation and clamping helpers are built on it. Binary and
 * ObjectBits storage hold the raw radians, while ObjectText writes degrees and reads either a
 * plain number or an expression. The editor hooks show the value as degrees or radians, in a
 * slider or a text field.
 */
using Halfling.ObjectBits.Loading;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Halfling.ObjectBits;
using Halfling.Serialization.ObjectText;
using Halfling.ObjectText;
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;
using Halfling.Gui;
using System.Globalization;

namespace Halfling.Geometry
{
    /// <summary>
    /// A 1-dimensional vector representing direction.
    /// </summary>
    public partial struct Direction : IBinarySerializable, IBaseSerializable<BinarySerializer, BinaryWriter>, IComparable, IFormattable
    {

        /// <summary>
        /// Negative radians count as the top half, matching Up at -π/2. For example, -2.0 is below
        /// -π/2 and gives TopLeft. Exactly -π/2 gives TopRight, and both 0 and π/2 give
        /// BottomRight.
        /// </summary>
        public Quadrant Quadrant
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                if (_radians < 0)
                {
                    // Top half
                    if (_radians < -(float)Math.PI / 2)
                        return Quadrant.TopLeft;
                    else
                        return Quadrant.TopRight;
                }
                else
                {
                    // Bottom half
                    if (_radians > (float)Math.PI / 2)
                        return Quadrant.BottomLeft;
                    else
                        return Quadrant.BottomRight;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Direction(float radians)
        {
            // The range is half-open, so π itself is not a stored value.
            _radians = Mathx.Wrap(radians, LowerBound, UpperBound);
            // Anything Wrap returns outside the half-open range is moved back in by one full turn.
            // For example, a result of exactly UpperBound becomes -π. This keeps the assert below
            // true.
            if (_radians < LowerBound)
                _radians += 2F * (float)Math.PI;
            else if (_radians >= UpperBound)
                _radians -= 2F * (float)Math.PI;
            Debug.Assert(_radians >= LowerBound && _radians < UpperBound);
        }

        [ObjectTextConstructor]
        Direction(ObjectTextSerializer s, IOTNode node)
        {
            // Only a field node holds a Direction; any other node kind raises DeserializeException
            // with the node's path.
            if (node is OTFieldNode field)
            {
                // A plain invariant-culture number is read as radians. Text written by the
                // ObjectText writer below ends in "d", so it fails this parse and goes to the
                // expression evaluator.
                if (float.TryParse(field.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
                    this = new Direction(result);
                else
                    this = new Direction(ExpressionEvaluator.Evaluate<float>(field));
            }
            else
            {
                throw new DeserializeException($"Cannot read {nameof(Direction)} from non-Field node at path \"{node.PathWithFile}\".");
            }
        }

        [BinaryConstructor]
        [ObjectBitsConstructor]
        Direction(BinaryReader reader)
            : this(reader.ReadSingle())
        { }

        public override bool Equals(object obj)
        {
            return obj is Direction direction && Equals(direction);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(Direction d)
        {
            // Uses float.Equals, so two NaN values count as equal here, while operator == uses
            // float == where NaN never matches. Normalization means -π and π never both occur, so
            // equal angles compare equal.
            return _radians.Equals(d._radians);
        }

        int IComparable.CompareTo(object obj)
        {
            // Unboxing throws for null or for any object that is not a Direction.
            return CompareTo((Direction)obj);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CompareTo(Direction d)
        {
            // Orders by raw radians, not around the circle, so Left at -π sorts before every other
            // direction.
            return _radians.CompareTo(d._radians);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            return _radians.GetHashCode();
        }

        /// <summary>
        /// Returns the signed shortest turn that, added to this direction, reaches d, in the range
        /// (-π, π]. Example: from 3.0 to -3.0 gives a = 6.0, c = 6.0 and cc ≈ 0.283, so the result
        /// is +0.283, and 3.0 + 0.283 wraps to -3.0.
        /// </summary>
        public Angle AngleTo(Direction d)
        {
            float c, cc;
            // c is the turn through decreasing radians and cc the turn through increasing radians.
            // Whichever is shorter wins, and a tie at π takes the positive cc.
            if (_radians > d._radians)
            {
                float a = _radians - d._radians;
                c = a;
                cc = 2 * (float)Math.PI - a;
            }
            else
            {
                float b = d._radians - _radians;
                c = 2 * (float)Math.PI - b;
                cc = b;
            }
            return c < cc ? -c : cc;
        }

        /// <summary>
        /// Gives the turn through increasing radians only, in the range [0, 2π). Example: from 2 to
        /// -2 gives -4 + 2π ≈ 2.283.
        /// </summary>
        public Angle PositiveAngleTo(Direction d)
        {
            if (_radians <= d._radians)
                return d._radians - _radians;
            else
                return d._radians - _radians + 2 * (float)Math.PI;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Angle AngularDistanceTo(Direction d)
        {
            // Always lies in [0, π], because AngleTo never exceeds π in size.
            return Mathx.Abs(AngleTo(d));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Angle AngularSignTo(Direction d)
        {
            return Mathx.Sign(AngleTo(d));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Direction RotateToward(Direction d, float radians)
        {
            // Capping the step at the remaining distance keeps the rotation from overshooting d.
            // For example, from 0 toward 1 a step of 0.3 lands at 0.3, and a step of 2 lands
            // exactly on 1.
            radians = Mathx.Min(radians, AngularDistanceTo(d));
            return this + AngularSignTo(d) * radians;
        }

        /// <summary>
        /// Moves toward d only when the sign of radians agrees with the shortest turn toward d.
        /// Otherwise the direction is returned unchanged. Example: from 0 toward 1, +0.5 moves to
        /// 0.5, but -0.5 leaves 0.
        /// </summary>
        public Direction ReconcileToward(Direction d, float radians)
        {
            Angle signTo = AngularSignTo(d);
            float signSign = Mathx.Sign(radians);

            if (signTo == signSign)
            {
                // The magnitude is capped at the remaining distance, so a matching push never
                // carries past d.
                radians = Mathx.Min(Mathx.Abs(radians), AngularDistanceTo(d));
                return this + signTo * radians;
            }
            else
            {
                return this;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Direction Opposite()
        {
            // Adds half a turn and rewraps, so Left at -π becomes 0 and 0 becomes -π.
            return new Direction(_radians + (float)Math.PI);
        }

        #region Clamping
        public Direction Clamp(Arc arc)
        {
            // Outside the arc, the closer edge by angular distance is returned, and a tie goes to
            // NearEdge.
            if (arc.Contains(this))
                return this;
            else if ((float)arc.NearEdge.AngularDistanceTo(this) <= (float)arc.FarEdge.AngularDistanceTo(this))
                return arc.NearEdge;
            else
                return arc.FarEdge;
        }
        #endregion

        #region Representation
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float ToRadians()
        {
            return _radians;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float ToDegrees()
        {
            // The result lies in [-180, 180), because _radians is in [-π, π).
            return _radians / (2F * (float)Math.PI) * 360F;
        }

        public override string ToString()
        {
            // The float is formatted with the current culture; the overloads below pass a format
            // or provider through to float.ToString.
            return ToDegrees() + "°";
        }

        public string ToString(string format)
        {
            return ToDegrees().ToString(format) + "°";
        }

        public string ToString(IFormatProvider provider)
        {
            return ToDegrees().ToString(provider) + "°";
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return ToDegrees().ToString(format, provider) + "°";
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort ToUInt16()
        {
            // The InverseLerp fraction is scaled by ushort.MaxValue and the cast truncates it, so
            // converting back with FromUInt16 need not give the exact input.
            float t = Mathx.InverseLerp(LowerBound, UpperBound, _radians);
            return (ushort)(t * ushort.MaxValue);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ToByte()
        {
            float t = Mathx.InverseLerp(LowerBound, UpperBound, _radians);
            // Same packing as ToUInt16, but into 256 levels, so the precision is coarser.
            return (byte)(t * byte.MaxValue);
        }
        #endregion

        #region Writing
        void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
        {
            // Writes the raw radians that the BinaryReader constructor reads back.
            writer.Write(_radians);
        }

        void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker)
        {
            // The data writer is disposed as soon as the float is written.
            using (BinaryWriter writer = node.GetDataWriter())
                writer.Write(_radians);
        }

        void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker pt)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            float deg = ToDegrees();
            // Written in degrees with a "d" suffix; for example, Down is written as "90d".
            s.Write(node, deg.ToString(CultureInfo.InvariantCulture) + "d", WriteFlags.None);
        }
        #endregion

        #region Conversions
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction FromDegrees(float f)
        {
            // Converts degrees to radians, then lets the constructor wrap the result. For example,
            // 270 gives 3π/2, which is brought into range.
            return new Direction(f / 360 * 2 * (float)Math.PI);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction FromUInt16(ushort val)
        {
            // t runs from 0 at a value of 0 up to 1 at ushort.MaxValue.
            float t = (float)val / ushort.MaxValue;
            return new Direction(Mathx.Lerp(LowerBound, UpperBound, t));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction FromByte(byte val)
        {
            // t runs from 0 at a value of 0 up to 1 at byte.MaxValue.
            float t = (float)val / byte.MaxValue;
            return new Direction(Mathx.Lerp(LowerBound, UpperBound, t));
        }
        #endregion

        #region Interpolations
        /// <summary>
        /// Interpolates the short way around the circle. A gap of exactly π takes the direct path.
        /// </summary>
        public static Direction Lerp(Direction from, Direction to, float t)
        {
            float d1 = from._radians;
            float d2 = to._radians;

            if (d2 > d1)
            {
                float d = d2 - d1;

                // When the direct gap is π or less, plain interpolation between the stored values
                // is already the short way.
                if (d <= Math.PI)
                    return (Direction)Mathx.Lerp(d1, d2, t);
                else
                {
                    // Otherwise it goes the other way around, by the complementary gap dd, running
                    // below -π. The cast back to Direction rewraps any point that leaves the
                    // range.
                    float dd = 2 * (float)Math.PI - d;
                    return (Direction)Mathx.Lerp(d1, d1 - dd, t);
                }
            }
            else
            {
                float d = d1 - d2;

                if (d <= Math.PI)
                    return (Direction)Mathx.Lerp(d1, d2, t);
                else
                {
                    float dd = 2 * (float)Math.PI - d;
                    // Example: from 3.0 to -3.0, d = 6.0 and dd ≈ 0.283, so the path runs from 3.0
                    // up to 3.283. At t = 0.5 it is about 3.1416, which wraps to about -3.1416.
                    return (Direction)Mathx.Lerp(d1, d1 + dd, t);
                }
            }
        }

        /// <summary>
        /// Uses the same short-way branching as Lerp, with Mathx.EaseIn applied along the chosen
        /// path.
        /// </summary>
        public static Direction EaseIn(Direction from, Direction to, float t)
        {
            float d1 = from._radians;
            float d2 = to._radians;

            if (d2 > d1)
            {
                float d = d2 - d1;

                if (d <= Math.PI)
                    return (Direction)Mathx.EaseIn(d1, d2, t);
                else
                {
                    float dd = 2 * (float)Math.PI - d;
                    return (Direction)Mathx.EaseIn(d1, d1 - dd, t);
                }
            }
            else
            {
                float d = d1 - d2;

                if (d <= Math.PI)
                    return (Direction)Mathx.EaseIn(d1, d2, t);
                else
                {
                    float dd = 2 * (float)Math.PI - d;
                    return (Direction)Mathx.EaseIn(d1, d1 + dd, t);
                }
            }
        }

        /// <summary>
        /// Uses the same short-way branching as Lerp, with Mathx.EaseOut applied along the chosen
        /// path.
        /// </summary>
        public static Direction EaseOut(Direction from, Direction to, float t)
        {
            float d1 = from._radians;
            float d2 = to._radians;

            if (d2 > d1)
            {
                float d = d2 - d1;

                if (d <= Math.PI)
                    return (Direction)Mathx.EaseOut(d1, d2, t);
                else
                {
                    float dd = 2 * (float)Math.PI - d;
                    return (Direction)Mathx.EaseOut(d1, d1 - dd, t);
                }
            }
            else
            {
                float d = d1 - d2;

                if (d <= Math.PI)
                    return (Direction)Mathx.EaseOut(d1, d2, t);
                else
                {
                    float dd = 2 * (float)Math.PI - d;
                    return (Direction)Mathx.EaseOut(d1, d1 + dd, t);
                }
            }
        }

        /// <summary>
        /// Uses the same short-way branching as Lerp, with Mathx.EaseInOut applied along the chosen
        /// path.
        /// </summary>
        public static Direction EaseInOut(Direction from, Direction to, float t)
        {
            float d1 = from._radians;
            float d2 = to._radians;

            if (d2 > d1)
            {
                float d = d2 - d1;

                if (d <= Math.PI)
                    return (Direction)Mathx.EaseInOut(d1, d2, t);
                else
                {
                    float dd = 2 * (float)Math.PI - d;
                    return (Direction)Mathx.EaseInOut(d1, d1 - dd, t);
                }
            }
            else
            {
                float d = d1 - d2;

                if (d <= Math.PI)
                    return (Direction)Mathx.EaseInOut(d1, d2, t);
                else
                {
                    float dd = 2 * (float)Math.PI - d;
                    return (Direction)Mathx.EaseInOut(d1, d1 + dd, t);
                }
            }
        }
        #endregion

        #region Operators
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(Direction d1, Direction d2)
        {
            return d1._radians == d2._radians;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(Direction d1, Direction d2)
        {
            return d1._radians != d2._radians;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction operator +(Direction d, float radians)
        {
            // The sum goes through the constructor, so it is rewrapped. For example, Down + π
            // gives Up.
            return new Direction(d._radians + radians);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction operator +(float radians, Direction d)
        {
            return new Direction(radians + d._radians);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction operator -(Direction d, float radians)
        {
            return new Direction(d._radians - radians);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Direction operator -(float radians, Direction d)
        {
            // Subtracts the direction from the number. For example, 0 - Up gives π/2, which is
            // Down.
            return new Direction(radians - d._radians);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator float(Direction a)
        {
            // The result is a plain float, so arithmetic done on it is not wrapped until it is
            // cast back to Direction.
            return a._radians;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator Direction(float f)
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
        #endregion

        #region Editing
        /// <inheritdoc/>
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            // The editor is drawn on the same line as its label.
            return EditorFormFactor.Inline;
        }

        /// <inheritdoc/>
        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            // The GUI state is kept per member path, so each edited field remembers its own unit
            // and widget choice between frames. The slider is the default widget.
            QuickVar<bool> isRadians = gui.GetVariable<bool>(curPath + ".isRadians");
            QuickVar<bool> useSlider = gui.GetVariable<bool>(curPath + ".useSlider", true);

            ContextMenuRef menu;
            using (gui.ContextMenu(out menu))
            {
                bool val1 = isRadians;
                // Each radio item changes the stored choice only when clicked while it is not
                // already the selected one.
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Degrees", !val1) && val1)
                    isRadians.Value = false;
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Radians", val1) && !val1)
                    isRadians.Value = true;

                gui.MenuSeparator();
                bool val2 = useSlider;
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Text", !val2) && val2)
                    useSlider.Value = false;
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Slider", val2) && !val2)
                    useSlider.Value = true;
            }

            if (useSlider)
            {
                if (isRadians)
                {
                    // The radian slider covers -π to π. It steps by a hundredth of a turn and
                    // pages by a tenth.
                    return (Direction)gui.HorizontalScrollBar(_radians,
                        menu,
                        QuickWidgetModifiers.MinValue(-(float)Math.PI),
                        QuickWidgetModifiers.MaxValue((float)Math.PI),
                        QuickWidgetModifiers.IncrementAmount(2F * (float)Math.PI / 100),
                        QuickWidgetModifiers.PageSize(2F * (float)Math.PI / 10),
                        QuickWidgetModifiers.ShowValueText,
                        QuickWidgetModifiers.ValueTextFormat("0.00"));
                }
                else
                {
                    // The degree slider covers -180 to 180, in steps of 1 and pages of 10. The
                    // edited value is converted back through FromDegrees.
                    return FromDegrees(gui.HorizontalScrollBar(ToDegrees(),
                        menu,
                        QuickWidgetModifiers.MinValue(-180F),
                        QuickWidgetModifiers.MaxValue(180F),
                        QuickWidgetModifiers.IncrementAmount(1F),
                        QuickWidgetModifiers.PageSize(10F),
                        QuickWidgetModifiers.ShowValueText,
                        QuickWidgetModifiers.ValueTextFormat("0.0")));
                }
            }
            else
            {
                if (isRadians)
                {
                    // The typed value is cast to Direction, so input outside [-π, π) is wrapped
                    // rather than rejected.
                    return (Direction)gui.SingleEditField(_radians,
                        menu,
                        EditorHelpers.ContextMenuTooltip,
                        EditorHelpers.ReadOnly(flags));
                }
                else
                {
                    return FromDegrees(gui.SingleEditField(ToDegrees(),
                        menu,
                        EditorHelpers.ContextMenuTooltip,
                        EditorHelpers.ReadOnly(flags)));
                }
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// Static initializers run in declaration order within this file, so both bounds must stay
        /// above the Direction constants. The constructor reads the bounds, and if they came later
        /// it would still see them as 0.
        /// </summary>
        public static readonly float LowerBound = -3.1415927f;
        public static readonly float UpperBound = 3.1415927f;
        public static readonly Direction Zero = new Direction(0);
        public static readonly Direction UpLeft = new Direction(-2.3561945f);
        /// <summary>
        /// Up is negative radians, consistent with the top-half rule in Quadrant.
        /// </summary>
        public static readonly Direction Up = new Direction(-1.5707964f);
        public static readonly Direction UpRight = new Direction(-0.7853982f);
        public static readonly Direction Right = new Direction(0);
        public static readonly Direction DownRight = new Direction(0.7853982f);
        public static readonly Direction Down = new Direction(1.5707964f);
        public static readonly Direction DownLeft = new Direction(2.3561945f);
        /// <summary>
        /// Left uses the included lower bound; π itself would wrap to this same value.
        /// </summary>
        public static readonly Direction Left = new Direction(-3.1415927f);
        #endregion
    }
}
