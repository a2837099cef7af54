/*
 * Wraps a single float holding an angle in radians, with implicit conversions to and from float so
 * angles mix freely with float math. Degrees appear only at the edges: FromDegrees and ToDegrees
 * convert, and text serialization reads a value with a d or r suffix but always writes degrees
 * with a d suffix. Generic serialization instead writes and reads the raw radian float, so the
 * reader constructor and the generic WriteTo must stay in step. Equality, ordering and hashing all
 * use the stored float directly, with no wrapping into one turn.
 */
namespace Halfling.Geometry
{
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Halfling;
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.ObjectText;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Gui;
//******************************************************************************************
//  Angle
/// <summary>
/// A number struct for representing an angle in degrees or radians.
/// </summary>
//==========================================================================================
[ReflectivePortableHashable]
public partial struct Angle: IGenericSerializable, IObjectTextSerializable, IEquatable<Angle>, IComparable, IComparable<Angle> {

    //==========================================================================================
    //  Fields
    //==========================================================================================
    #region Fields

    public static readonly Angle Zero = new Angle(0.0F);
    /// <summary>
    /// Built from the TwoPI constant; FromDegrees(360) returns that same constant, so the two
    /// compare equal without depending on rounding in the degree product.
    /// </summary>
    public static readonly Angle ThreeSixty = new Angle(MathF.TwoPI);

    [PortableHash] readonly float _radians;

    #endregion

    //==========================================================================================
    //  Constructors
    //==========================================================================================
    #region -- Constructors ---

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Angle(float radians) {

        _radians = radians;

    }//Angle

    [ObjectTextConstructor]
    public Angle(ObjectTextSerializer s, IOTNode node) {

        // Text form is a number with an optional suffix: "90d" goes through FromDegrees, while
        // "1.5r" and a bare "1.5" are both taken as radians. Numbers parse with the invariant
        // culture, so a decimal point is expected whatever the current culture, and malformed text
        // makes float.Parse throw.
        var value = (string)s.Read(node, typeof(string));
        if (value.EndsWith("d")) {
            this = FromDegrees(float.Parse(value.Substring(0, value.Length-1), CultureInfo.InvariantCulture));
        } else if (value.EndsWith("r")) {
            this = (Angle)float.Parse(value.Substring(0, value.Length-1), CultureInfo.InvariantCulture);
        } else {
            this = (Angle)float.Parse(value, CultureInfo.InvariantCulture);
        }//if

    }//Angle

    public Angle(GenericSerialReader reader) {

        // Reads exactly one float, matching the generic WriteTo below, so both must keep the same
        // layout.
        _radians = (float)reader.Read<float>();

    }//Angle

    #endregion

    //==========================================================================================
    //  Properties
    //==========================================================================================
    #region -- Properties --

    public bool IsEmpty {
        // Exact comparison with zero; negative zero also counts as empty because float equality
        // treats it as zero.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get { return this == Zero; }
    }//IsEmpty

    #endregion

    //==========================================================================================
    //  Functions
    //==========================================================================================
    #region -- Functions ---

    #region IEquatable<Angle>

    public override bool Equals(object obj) { return (obj is Angle) && this.Equals((Angle)obj); }

    /// <summary>
    /// Exact float comparison with no tolerance, so angles that differ only by rounding or by a
    /// full turn are unequal, and a NaN angle is not equal even to itself.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(Angle a) { return this._radians == a._radians; }

    #endregion

    #region IComparable

    /// <summary>
    /// Unboxes obj, so passing null or a non-Angle throws instead of returning a result.
    /// </summary>
    int IComparable.CompareTo(object obj) {
        return this.CompareTo((Angle)obj);
    }//IComparable.CompareTo

    /// <summary>
    /// If either value is NaN neither test holds and the result is 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int CompareTo(Angle a) {
        if(this._radians > a._radians) {
            return 1;
        } else if (this._radians < a._radians) {
            return -1;
        } else {
            return 0;
        }//if
    }//CompareTo

    #endregion

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode() { return _radians.GetHashCode(); }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float ToDegrees() { return (this._radians * 360.0F) / MathF.TwoPI; }

    /// <summary>
    /// Writes bare radians in the current culture, so this is display text, not the degree form
    /// written by text serialization.
    /// </summary>
    public override string ToString() {
        return this._radians.ToString(CultureInfo.CurrentCulture);
    }//ToString

    #region IGenericSerializable

    public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker) {
        writer.Write(this._radians);
    }//IGenericSerializable.WriteTo

    #endregion

    #region IObjectTextSerializable

    /// <summary>
    /// Writes degrees, for example "90d", so a value read back passes through ToDegrees and then
    /// FromDegrees and can differ from the stored radians in the last bits.
    /// </summary>
    public void WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker pt) {
        if(s == null)
            throw new ArgumentNullException(nameof(s));//if
        var deg = this.ToDegrees();
        s.Write(node, $"{deg.ToString(CultureInfo.InvariantCulture)}d");
    }//IObjectTextSerializable.WriteTo

    #endregion

    //==========================================================================================
    //  Static functions
    //==========================================================================================
    #region -- Static functions ---

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Angle FromDegrees(float degrees) { return (degrees == 360.0F) ? MathF.TwoPI : (degrees*MathF.DegreesToRadiansRatio); }

    #region Interpolation

    /// <summary>
    /// Each interpolation hands both angles and t to the matching Mathx function; this struct does
    /// no wrapping to take the shorter way around.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Angle Lerp(Angle from, Angle to, float t) {
        return Mathx.Lerp(from, to, t);
    }//Lerp

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Angle EaseIn(Angle from, Angle to, float t) {
        return Mathx.EaseIn(from, to, t);
    }//EaseIn

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Angle EaseOut(Angle from, Angle to, float t) {
        return Mathx.EaseOut(from, to, t);
    }//EaseOut

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Angle EaseInOut(Angle from, Angle to, float t) {
        return Mathx.EaseInOut(from, to, t);
    }//EaseInOut

    #endregion

    #endregion

    //==========================================================================================
    //  Operators
    //==========================================================================================
    #region -- Operators --

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(Angle a1, Angle a2) { return a1.Equals(a2); }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(Angle a1, Angle a2) { return !a1.Equals(a2); }

    /// <summary>
    /// These conversions let an Angle stand wherever a float in radians is expected and back again,
    /// which is how Arc divides a width by 2.0F.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator float (Angle a) { return a._radians; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator Angle (float radians) { return new Angle(radians); }

    #endregion


    #endregion
}//Angle
//******************************************************************************************
}//Halfling.Geometry
