/*
 * Describes a span of directions by its starting edge and its angular width, with the far edge
 * derived as NearEdge plus Width. Membership tests compare a direction against the arc's middle,
 * arc-in-arc containment builds on that test, and ClampDirection snaps an outside direction to the
 * nearer edge. Text serialization accepts either a named group or a two-item list and writes in
 * whichever shape the target node has. Ordering, equality and the easing functions all treat the
 * two fields separately.
 */
namespace Halfling.Geometry
{
using System;
using System.Runtime.CompilerServices;
using Halfling;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.ObjectText;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;
//******************************************************************************************
//  Arc
/// <summary>
/// A number struct for representing an angular distance between two points on a circle.
/// </summary>
//==========================================================================================
[ReflectiveSerializable(Explicit = true)]
[ReflectivePortableHashable]
[ReflectiveEditable(Explicit = true)]
public partial struct Arc: IEquatable<Arc>, IComparable, IComparable<Arc>, IObjectTextSerializable {

    //==========================================================================================
    //  Fields
    //==========================================================================================
    #region Fields

    public static readonly Arc Zero = new Arc(Direction.Zero, Angle.Zero);
    public static readonly Arc ThreeSixty = new Arc(Direction.Zero, Angle.ThreeSixty);

    /// <summary>
    /// These two fields are the whole state; FarEdge is never stored, so changing either one moves
    /// it.
    /// </summary>
    [Editable, Serial, PortableHash] public Direction NearEdge;
    [Editable, Serial, PortableHash] public Angle Width;

    #endregion

    //==========================================================================================
    //  Constructors
    //==========================================================================================
    #region -- Constructors ---

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Arc(Direction nearEdge, Angle width) {

        this.NearEdge = nearEdge;
        this.Width = width;

    }//Arc

    [ObjectTextConstructor]
    public Arc(ObjectTextSerializer s, IOTNode node) {
        // A group node is read by the keys NearEdge and Width, a list node by position with
        // NearEdge first; any other node throws DeserializeException naming the node's path.
        if(node is OTGroupNode group) {
            this.NearEdge = s.Read<Direction>(group["NearEdge"]);
            this.Width = s.Read<Angle>(group["Width"]);
        } else if(node is OTListNode list) {
            this.NearEdge = s.Read<Direction>(list[0]);
            this.Width = s.Read<Angle>(list[1]);
        } else {
            throw new DeserializeException($"Unable deserialize an Arc from the node at path \"{node.PathWithFile}\".");
        }//if
    }//Arc

    #endregion

    //==========================================================================================
    //  Properties
    //==========================================================================================
    #region -- Properties --

    public Direction FarEdge {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get { return (this.NearEdge + this.Width); }
    }//FarEdge

    #endregion

    //==========================================================================================
    //  Functions
    //==========================================================================================
    #region -- Functions ---

    #region IEquatable<Arc>

    public override bool Equals(object obj) { return (obj is Arc) && this.Equals((Arc)obj); }

    /// <summary>
    /// Field-by-field exact comparison, so arcs that cover the same directions but are described
    /// differently are unequal.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(Arc a) { return (this.NearEdge == a.NearEdge) && (this.Width == a.Width); }

    #endregion

    #region IComparable

    int IComparable.CompareTo(object obj) {
        return this.CompareTo((Arc)obj);
    }//IComparable.CompareTo

    /// <summary>
    /// Orders by NearEdge first and uses Width only to break ties.
    /// </summary>
    public int CompareTo(Arc a) {
        if(this.NearEdge > a.NearEdge) {
            return 1;
        } else if(this.NearEdge < a.NearEdge) {
            return -1;
        } else if(this.Width > a.Width) {
            return 1;
        } else if(this.Width < a.Width) {
            return -1;
        } else {
            return 0;
        }//if
    }//CompareTo

    #endregion

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode() {
        // Combines the two field hashes by multiply-and-add with 17 and 23; overflow wraps unless
        // the build enables checked arithmetic.
        int hashCode = 17;
        hashCode = (hashCode * 23) + this.NearEdge.GetHashCode();
        hashCode = (hashCode * 23) + this.Width.GetHashCode();
        return hashCode;
    }//GetHashCode

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Contains(Direction d) {
        // Shifting d back by half the width makes its distance to NearEdge stand for its distance
        // from the arc's middle. With NearEdge at 0 and Width 90 degrees, halfWidth is 45: a d of
        // 60 shifts to 15, within 45, so it is inside, while 100 shifts to 55 and is outside.
        var halfWidth = this.Width / 2.0F;
        var distance = this.NearEdge.AngularDistanceTo(d - halfWidth);
        return distance <= halfWidth;
    }//Contains

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Contains(Arc a) {
        // Both of a's edges must lie inside this arc, and neither of this arc's edges may lie
        // inside a unless the edges coincide; the last two checks reject an arc whose ends sit
        // inside this one but which runs the long way around, covering this arc's edges.
        return (this.Contains(a.NearEdge) && this.Contains(a.FarEdge)
            && ((a.NearEdge == this.NearEdge) || !a.Contains(NearEdge))
            && ((a.FarEdge == this.FarEdge) || !a.Contains(FarEdge))
        );
    }//Contains

    public Direction ClampDirection(Direction d) {
        if(this.Contains(d)) {
            return d;
        } else {
            // Reached only for directions outside the arc; the edge at the smaller angular
            // distance wins, and a tie goes to FarEdge because the test is strict.
            var nearD = this.NearEdge.AngularDistanceTo(d);
            var farD = this.FarEdge.AngularDistanceTo(d);
            return (nearD < farD) ? this.NearEdge : this.FarEdge;
        }//if
    }//ClampDirection

    /// <summary>
    /// Width is printed through Angle.ToString, so it appears in radians, not in the degree form
    /// used when writing text.
    /// </summary>
    public override string ToString() {
        return $"{{NearEdge={NearEdge},Width={Width}}}";
    }//ToString

    #region IObjectTextSerializable

    void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker) {
        // A list node gets the positional "0" and "1" entries that the constructor's list branch
        // reads. Any other node is handed back to the serializer with SkipSelfSerializer so it
        // does not call this method again, and the constructor's group branch then expects the
        // NearEdge and Width keys.
        if(node is OTListNode) {
            s.Write(node, "0", this.NearEdge);
            s.Write(node, "1", this.Width);
        } else {
            s.Write(node, this, WriteFlags.SkipSelfSerializer);
        }//if
    }//IObjectTextSerializable.WriteTo

    #endregion

    #endregion

    //==========================================================================================
    //  Static functions
    //==========================================================================================
    #region -- Static functions ---

    public static Arc Lerp(Arc from, Arc to, float t) {
        // Each easing function interpolates NearEdge with Direction's function and Width with
        // Angle's, independently, so FarEdge follows as their sum rather than being interpolated
        // itself.
        return new Arc(Direction.Lerp(from.NearEdge, to.NearEdge, t), Angle.Lerp(from.Width, to.Width, t));
    }//Lerp

    public static Arc EaseIn(Arc from, Arc to, float t) {
        return new Arc(Direction.EaseIn(from.NearEdge, to.NearEdge, t), Angle.EaseIn(from.Width, to.Width, t));
    }//EaseIn

    public static Arc EaseOut(Arc from, Arc to, float t) {
        return new Arc(Direction.EaseOut(from.NearEdge, to.NearEdge, t), Angle.EaseOut(from.Width, to.Width, t));
    }//EaseOut

    public static Arc EaseInOut(Arc from, Arc to, float t) {
        return new Arc(Direction.EaseInOut(from.NearEdge, to.NearEdge, t), Angle.EaseInOut(from.Width, to.Width, t));
    }//EaseInOut

    #endregion

    //==========================================================================================
    //  Operators
    //==========================================================================================
    #region -- Operators --

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(Arc a1, Arc a2) { return a1.Equals(a2); }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(Arc a1, Arc a2) { return !a1.Equals(a2); }

    #endregion
}//Arc
//******************************************************************************************
}//Halfling.Geometry
