using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;

namespace Halfling.Geometry {
	/// <summary>
	/// An axis-parallel rectangle.
	/// </summary>
	[SerializeContent(Explicit=true)]
	public partial struct Rect : IBounded2DShape, ICugRect, IComparable, IEditable, IBinarySerializable, IBinaryContentDeserializable, IObjectTextSerializable, IObjectTextContentDeserializable, IObjectBitsSerializable, IObjectBitsContentDeserializable {
		/// <summary>
		/// The minimum X value. If you are changing this property to shrink the <c>Rect</c>, consider using <see cref="Inflate(float,float)"/>
		/// instead, which will shrink the <c>Rect</c> without changing its <see cref="Location"/>. Changing this property so that 
		/// <c>Rect.Left &gt; Rect.Right</c> is not supported.
		/// </summary>
		public float Left {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return X; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Width = Right-value; X = value; }
		}
		
		/// <summary>
		/// The maximum X value. If you are changing this property to shrink the <c>Rect</c>, consider using <see cref="Inflate(float,float)"/>
		/// instead, which will shrink the <c>Rect</c> without changing its <see cref="Location"/>. Changing this property so that 
		/// <c>Rect.Left &gt; Rect.Right</c> is not supported.
		/// </summary>
		public float Right {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return X+Width; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Width = value-X; }
		}
		
		/// <summary>
		/// The minimum Y value. If you are changing this property to shrink the <c>Rect</c>, consider using <see cref="Inflate(float,float)"/>
		/// instead, which will shrink the <c>Rect</c> without changing its <see cref="Location"/>. Changing this property so that 
		/// <c>Rect.Top &gt; Rect.Bottom</c> is not supported.
		/// </summary>
		public float Top {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Y; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Height = Bottom-value; Y = value; }
		}
		
		/// <summary>
		/// The maximum Y value. If you are changing this property to shrink the <c>Rect</c>, consider using <see cref="Inflate(float,float)"/>
		/// instead, which will shrink the <c>Rect</c> without changing its <see cref="Location"/>. Changing this property so that 
		/// <c>Rect.Top &gt; Rect.Bottom</c> is not supported.
		/// </summary>
		public float Bottom {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Y + Height; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Height = value-Y; }
		}
		
		/// <summary>
		/// The point at the top-left of the <c>Rect</c>.
		/// </summary>
		/// <value> 
		///		A <see cref="Vector2D"/> containing <c>Rect.X</c> at [0] and
		///		<c>Rect.Y</c> at [1].
		/// </value>
		public Vector2D Location {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Vector2D(X, Y); }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { X = value.X; Y = value.Y; }
		}
		
		/// <summary>
		/// The size of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A <see cref="Vector2D"/> containing <c>Rect.Width</c> at [0] and
		///		<c>Rect.Height</c> at [1].
		/// </value>
		public Vector2D Size {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Vector2D(Width, Height); }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Width = value.X; Height = value.Y; }
		}
		
		/// <summary>
		/// The center of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A <see cref="Vector2D"/> containing <c>Rect.X+Rect.Width/2</c> at [0] and
		///		<c>Rect.Y+Rect.Height/2</c> at [1].
		/// </value>
		public Vector2D Center {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get {
				return new Vector2D(X+Width/2, Y+Height/2);
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set {
				X = value.X-Width/2;
				Y = value.Y-Height/2;
			}
		}
		
		/// <summary>
		/// The area of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A <c>float</c> containing the value of
		///		<c>Rect.Width*Rect.Height</c>.
		/// </value>
		public float Area {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Width*Height; }
		}
		
		/// <summary>
		/// The perimeter of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A <c>float</c> containing the value of
		///		<c>(Rect.Width*2)+(Rect.Height*2)</c>.
		/// </value>
		public float Perimeter {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return (Width*2)+(Height*2); }
		}
		
		/// <summary>
		/// <c>true</c> if the <c>Rect</c>'s <see cref="Size">Size</see> components are both nonnegative, otherwise
		/// <c>false</c>.
		/// </summary>
		public bool IsPositive {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Width >= 0 && Height >= 0; }
		}
		
		/// <summary>
		/// The location of the top-left corner of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A <see cref="Vector2D"/> set to <c>(Left, Top)</c>.
		/// </value>
		public Vector2D TopLeftCorner {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Vector2D(Left, Top); }
		}
		
		/// <summary>
		/// The location of the top-right corner of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A <see cref="Vector2D"/> set to <c>(Right, Top)</c>.
		/// </value>
		public Vector2D TopRightCorner {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Vector2D(Right, Top); }
		}
		
		/// <summary>
		/// The location of the bottom-left corner of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A <see cref="Vector2D"/> set to <c>(Left, Bottom)</c>.
		/// </value>
		public Vector2D BottomLeftCorner {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Vector2D(Left, Bottom); }
		}
		
		/// <summary>
		/// The location of the bottom-right corner of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A <see cref="Vector2D"/> set to <c>(Right, Bottom)</c>.
		/// </value>
		public Vector2D BottomRightCorner {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Vector2D(Right, Bottom); }
		}
		
		/// <summary>
		/// A <see cref="Segment"/> representing the top edge of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A segment between <see cref="TopLeftCorner"/> and
		///		<see cref="TopRightCorner"/>.
		/// </value>
		public Segment TopEdge {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Segment(TopLeftCorner, TopRightCorner); }
		}
		
		/// <summary>
		/// A <see cref="Segment"/> representing the left edge of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A segment between <see cref="BottomLeftCorner"/> and
		///		<see cref="TopLeftCorner"/>.
		/// </value>
		public Segment LeftEdge {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Segment(BottomLeftCorner, TopLeftCorner); }
		}
		
		/// <summary>
		/// A <see cref="Segment"/> representing the right edge of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A segment between <see cref="TopRightCorner"/> and
		///		<see cref="BottomRightCorner"/>.
		/// </value>
		public Segment RightEdge {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Segment(TopRightCorner, BottomRightCorner); }
		}
		
		/// <summary>
		/// A <see cref="Segment"/> representing the bottom edge of the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A segment between <see cref="BottomRightCorner"/> and
		///		<see cref="BottomLeftCorner"/>.
		/// </value>
		public Segment BottomEdge {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Segment(BottomRightCorner, BottomLeftCorner); }
		}
		
		/// <summary>
		/// Calculates a bounding circle containing the <c>Rect</c>.
		/// </summary>
		/// <value>
		///		A <see cref="Circle"/> centered at <see cref="Center"/> which just barely fits the <c>Rect</c>.
		/// </value>
		public Circle BoundingCircle {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return new Circle(Center, Center.DistanceTo(TopLeftCorner)); }
		}
		
		Rect IBounded2DShape.BoundingRect {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this; }
		}
		
		/// <summary>
		/// Constructs a new <c>Rect</c> with the specified <c>Location</c> (top-left corner) and <c>Size</c>.
		/// </summary>
		/// <param name="x"> The X location of the top-left corner of the <c>Rect</c>. </param>
		/// <param name="y"> The Y location of the top-left corner of the <c>Rect</c>. </param>
		/// <param name="width"> The horizontal size of the <c>Rect</c>. </param>
		/// <param name="height"> The vertical size of the <c>Rect</c>. </param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect(float x, float y, float width, float height) {
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
		
		/// <summary>
		/// Constructs a new <c>Rect</c> with the specified <c>Location</c> (top-left corner) and <c>Size</c>.
		/// </summary>
		/// <param name="loc"> The top-left corner of the <c>Rect</c>. </param>
		/// <param name="size"> The size of the <c>Rect</c>. </param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect(Vector2D loc, Vector2D size) {
			X = loc.X;
			Y = loc.Y;
			Width = size.X;
			Height = size.Y;
		}
		
		///<inheritdoc/>
		public override bool Equals(Object obj) {
			if(obj is Rect) return Equals((Rect)obj);
			if(obj is RotRect) return Equals((RotRect)obj);
			return false;
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(Rect r) {
			return X.Equals(r.X) && Y.Equals(r.Y) && Width.Equals(r.Width) && Height.Equals(r.Height);
		}

		/// <summary>
		/// Tests for equality with a RotRect.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(RotRect rr) {
			return rr.Rotation.Equals(Direction.Zero) && X.Equals(rr.X) && Y.Equals(rr.Y) && Width.Equals(rr.Width) && Height.Equals(rr.Height);
		}
		
		int IComparable.CompareTo(object obj) {
			return CompareTo((Rect) obj);
		}
		
		///<inheritdoc/>
		public int CompareTo(Rect r) {
			int t = X.CompareTo(r.X);
			if(t != 0) return t;
			t = Y.CompareTo(r.Y);
			if(t != 0) return t;
			t = Width.CompareTo(r.Width);
			if(t != 0) return t;
			return Height.CompareTo(r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode() {
			int hash = 17;
			hash = hash*23 + X.GetHashCode();
			hash = hash*23 + Y.GetHashCode();
			hash = hash*23 + Width.GetHashCode();
			hash = hash*23 + Height.GetHashCode();
			return hash;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RotRect RotateAround(Vector2D point, float radians) {
			return new RotRect(Location.RotateAround(point, radians), Size, radians);
		}
		
		IShape I2DShape.RotateAround(Vector2D point, float radians) {
			return RotateAround(point, radians);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RotRect RotateAroundOrigin(float radians) {
			return new RotRect(Location.RotateAroundOrigin(radians), Size, radians);
		}
		
		IShape I2DShape.RotateAroundOrigin(float radians) {
			return RotateAroundOrigin(radians);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RotRect RotateAroundCenter(float radians) {
			return RotateAround(Center, radians);
		}
		
		public bool Contains(IShape s) {
			return GeometryHelpers.Contains(this, s);
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Vector2D p) {
			return p.X >= Left && p.X < Right && p.Y >= Top && p.Y < Bottom;
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Rect r) {
			return r.Left >= Left && r.Right <= Right && r.Top >= Top && r.Bottom <= Bottom;
		}
		
		///<inheritdoc/>
		public bool Contains(RotRect rr) {
			if(rr.Rotation == 0F) return Contains(rr.Rect);
			Vector2D tl, tr, bl, br;
			rr.GetCorners(out tl, out tr, out bl, out br);
			return Contains(tl) && Contains(tr) && Contains(bl) && Contains(br);
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Segment segment) {
			return Contains(segment.Point1) && Contains(segment.Point2);
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Circle circle) {
			return circle.Center.X-circle.Radius >= this.Left && circle.Center.X+circle.Radius < this.Right &&
				circle.Center.Y-circle.Radius >= this.Top && circle.Center.Y+circle.Radius < this.Bottom;
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Sector sector) {
			return Contains(sector.BoundingRect);
		}

		///<inheritdoc/>
		bool IShapeMethods<Line>.Contains(Line line) {
			return false; // lines are infinitely long
		}

		///<inheritdoc/>
		bool IShapeMethods<Ray>.Contains(Ray ray) {
			return false; // rays are infinitely long
		}

		///<inheritdoc/>
		bool IShapeMethods<IShape>.ContainedBy(IShape s) {
			return GeometryHelpers.ContainedBy(this, s);
		}
		
		///<inheritdoc/>
		bool IShapeMethods<Circle>.ContainedBy(Circle circle) {
			return circle.Contains(this);
		}

		///<inheritdoc/>
		bool IShapeMethods<Line>.ContainedBy(Line line) {
			return line.Contains(this);
		}
		
		///<inheritdoc/>
		bool IShapeMethods<Ray>.ContainedBy(Ray ray) {
			return ray.Contains(this);
		}
		
		///<inheritdoc/>
		bool IShapeMethods<Rect>.ContainedBy(Rect rect) {
			return rect.Contains(this);
		}
		
		///<inheritdoc/>
		bool IShapeMethods<RotRect>.ContainedBy(RotRect rr) {
			return rr.Contains(this);
		}
		
		///<inheritdoc/>
		bool IShapeMethods<Sector>.ContainedBy(Sector sector) {
			return sector.Contains(this);
		}
		
		///<inheritdoc/>
		bool IShapeMethods<Segment>.ContainedBy(Segment segment) {
			return segment.Contains(this);
		}
		
		///<inheritdoc/>
		bool IShapeMethods<Vector2D>.ContainedBy(Vector2D point) {
			return Width == 0 && Height == 0 && point == this.Location;
		}
		
		public bool IntersectsWith(IShape s) {
			return GeometryHelpers.IntersectsWith(this, s);
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Rect rect) {
			return !(Right <= rect.Left || Left >= rect.Right || Bottom <= rect.Top || Top >= rect.Bottom);
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(RotRect rr) {
			return rr.IntersectsWith(this);
		}

		///<inheritdoc/>
		public bool IntersectsWith(Segment segment) {
			return Contains(segment.Point1) || Contains(segment.Point2) || segment.IntersectsWith(TopEdge, false, false, false, false) || segment.IntersectsWith(LeftEdge, false, false, false, false) || segment.IntersectsWith(RightEdge, false, false, false, false) || segment.IntersectsWith(BottomEdge, false, false, false, false);
		}
		
		///<inheritdoc/>
		public bool IntersectsWith(Ray ray) {
			return Contains(ray.Point1) || Contains(ray.Point2) || ray.IntersectsWith(TopEdge, false, false, false) || ray.IntersectsWith(LeftEdge, false, false, false) || ray.IntersectsWith(RightEdge, false, false, false) || ray.IntersectsWith(BottomEdge, false, false, false);
		}
		
		///<inheritdoc/>
		public bool IntersectsWith(Line line) {
			return Contains(line.Point1) || Contains(line.Point2) || line.IntersectsWith(TopEdge, false, false) || line.IntersectsWith(LeftEdge, false, false) || line.IntersectsWith(RightEdge, false, false) || line.IntersectsWith(BottomEdge, false, false);
		}
		
		///<inheritdoc/>
		public bool IntersectsWith(Circle circle) {
			return Contains(circle) || circle.Contains(this) || circle.IntersectsWith(TopEdge) || circle.IntersectsWith(LeftEdge) || circle.IntersectsWith(RightEdge) || circle.IntersectsWith(BottomEdge);
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Sector sector) {
			return sector.IntersectsWith(this);
		}

		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		bool IShapeMethods<Vector2D>.IntersectsWith(Vector2D point) {
			return Contains(point);
		}

		public IShape FindIntersection(IShape s) {
			return GeometryHelpers.FindIntersection(this, s);
		}
		
		///<inheritdoc/>
		public Rect? FindIntersection(Rect rect) {
			Rect res = new Rect{
				Left = Left >= rect.Left ? Left : rect.Left,
				Right = Right <= rect.Right ? Right : rect.Right,
				Top = Top >= rect.Top ? Top : rect.Top,
				Bottom = Bottom <= rect.Bottom ? Bottom : rect.Bottom
			};
			return res.Left >= res.Right || res.Top >= res.Bottom ? (Rect?) null : res;
		}
		
		///<inheritdoc/>
		IShape IShapeMethods<Rect>.FindIntersection(Rect s) {
			return FindIntersection(s);
		}
		
		///<inheritdoc/>
		public Segment? FindIntersection(Segment segment) {
			if(Contains(segment.Point1)) {
				if(Contains(segment.Point2)) {
					return segment;
				}
				Vector2D? intersection = segment.FindIntersection(TopEdge, true, false, false, false);
				if(intersection != null) return new Segment(segment.Point1, (Vector2D) intersection);
				intersection = segment.FindIntersection(LeftEdge, true, false, false, false);
				if(intersection != null) return new Segment(segment.Point1, (Vector2D) intersection);
				intersection = segment.FindIntersection(RightEdge, true, false, false, false);
				if(intersection != null) return new Segment(segment.Point1, (Vector2D) intersection);
				intersection = segment.FindIntersection(BottomEdge, true, false, false, false);
				if(intersection != null) return new Segment(segment.Point1, (Vector2D) intersection);
				return new Segment(segment.Point1, segment.Point1);
			}
			if(Contains(segment.Point2)) {
				Vector2D? intersection = segment.FindIntersection(TopEdge, false, true, false, false);
				if(intersection != null) return new Segment(segment.Point2, (Vector2D) intersection);
				intersection = segment.FindIntersection(LeftEdge, false, true, false, false);
				if(intersection != null) return new Segment(segment.Point2, (Vector2D) intersection);
				intersection = segment.FindIntersection(RightEdge, false, true, false, false);
				if(intersection != null) return new Segment(segment.Point2, (Vector2D) intersection);
				intersection = segment.FindIntersection(BottomEdge, false, true, false, false);
				if(intersection != null) return new Segment(segment.Point2, (Vector2D) intersection);
				return new Segment(segment.Point2, segment.Point2);
			}
			
			Vector2D? p1 = segment.FindIntersection(TopEdge, false, false, false, true);
			if(p1 != null) {
				Vector2D? p2 = segment.FindIntersection(LeftEdge, false, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				p2 = segment.FindIntersection(RightEdge, false, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				p2 = segment.FindIntersection(BottomEdge, false, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			p1 = segment.FindIntersection(LeftEdge, false, false, false, true);
			if(p1 != null) {
				Vector2D? p2 = segment.FindIntersection(RightEdge, false, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				p2 = segment.FindIntersection(BottomEdge, false, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			p1 = segment.FindIntersection(RightEdge, false, false, false, true);
			if(p1 != null) {
				Vector2D? p2 = segment.FindIntersection(BottomEdge, false, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			p1 = segment.FindIntersection(BottomEdge, false, false, false, true);
			if(p1 != null) {
			    return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			return null;
		}
		
		///<inheritdoc/>
		IShape IShapeMethods<Segment>.FindIntersection(Segment s) {
			return FindIntersection(s);
		}
		
		///<inheritdoc/>
		public Segment? FindIntersection(Ray ray) {
			if(Contains(ray.Point1)) {
				Vector2D? intersection = ray.FindIntersection(TopEdge, true, false, false);
				if(intersection != null) return new Segment(ray.Point1, (Vector2D) intersection);
				intersection = ray.FindIntersection(LeftEdge, true, false, false);
				if(intersection != null) return new Segment(ray.Point1, (Vector2D) intersection);
				intersection = ray.FindIntersection(RightEdge, true, false, false);
				if(intersection != null) return new Segment(ray.Point1, (Vector2D) intersection);
				intersection = ray.FindIntersection(BottomEdge, true, false, false);
				if(intersection != null) return new Segment(ray.Point1, (Vector2D) intersection);
				return new Segment(ray.Point1, ray.Point1);
			}
			Vector2D? p1 = ray.FindIntersection(TopEdge, false, false, true);
			if(p1 != null) {
				Vector2D? p2 = ray.FindIntersection(LeftEdge, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				p2 = ray.FindIntersection(RightEdge, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				p2 = ray.FindIntersection(BottomEdge, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			p1 = ray.FindIntersection(LeftEdge, false, false, true);
			if(p1 != null) {
				Vector2D? p2 = ray.FindIntersection(RightEdge, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				p2 = ray.FindIntersection(BottomEdge, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			p1 = ray.FindIntersection(RightEdge, false, false, true);
			if(p1 != null) {
				Vector2D? p2 = ray.FindIntersection(BottomEdge, false, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			p1 = ray.FindIntersection(BottomEdge, false, false, true);
			if(p1 != null) {
				return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			return null;
		}
		
		///<inheritdoc/>
		IShape IShapeMethods<Ray>.FindIntersection(Ray s) {
			return FindIntersection(s);
		}
		
		///<inheritdoc/>
		public Segment? FindIntersection(Line line) {
			Vector2D? p1 = line.FindIntersection(TopEdge, false, true);
			if(p1 != null) {
				Vector2D? p2 = line.FindIntersection(LeftEdge, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				p2 = line.FindIntersection(RightEdge, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				p2 = line.FindIntersection(BottomEdge, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			p1 = line.FindIntersection(LeftEdge, false, true);
			if(p1 != null) {
				Vector2D? p2 = line.FindIntersection(RightEdge, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				p2 = line.FindIntersection(BottomEdge, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			p1 = line.FindIntersection(RightEdge, false, true);
			if(p1 != null) {
				Vector2D? p2 = line.FindIntersection(BottomEdge, false, true);
				if(p2 != null) return new Segment((Vector2D) p1, (Vector2D) p2);
				return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			p1 = line.FindIntersection(BottomEdge, false, true);
			if(p1 != null) {
				return new Segment((Vector2D) p1, (Vector2D) p1);
			}
			return null;
		}
		
		///<inheritdoc/>
		IShape IShapeMethods<Line>.FindIntersection(Line s) {
			return FindIntersection(s);
		}
		
		///<inheritdoc/>
		IShape IShapeMethods<Circle>.FindIntersection(Circle s) {
			throw new NotSupportedException();
		}
		
		///<inheritdoc/>
		IShape IShapeMethods<RotRect>.FindIntersection(RotRect s) {
			throw new NotSupportedException();
		}
		
		///<inheritdoc/>
		IShape IShapeMethods<Sector>.FindIntersection(Sector s) {
			throw new NotSupportedException();
		}
		
		///<inheritdoc/>
		IShape IShapeMethods<Vector2D>.FindIntersection(Vector2D point) {
			if(!Contains(point)) return null;
			return (IShape) point;
		}

		public float DistanceTo(IShape s) {
			return GeometryHelpers.DistanceTo(this, s);
		}

		public float DistanceSquaredTo(IShape s) {
			return GeometryHelpers.DistanceSquaredTo(this, s);
		}

		///<inheritdoc/>
		public float DistanceTo(Vector2D point) {
			if(point.X < Left) {
				if(point.Y < Top) return point.DistanceTo(TopLeftCorner);
				if(point.Y < Bottom) return Left - point.X;
				return point.DistanceTo(BottomLeftCorner);
			}
			if(point.X < Right) {
				if(point.Y < Top) return Top - point.Y;
				if(point.Y < Bottom) return 0;
				return point.Y - Bottom;
			}
			if(point.Y < Top) return point.DistanceTo(TopRightCorner);
			if(point.Y < Bottom) return point.X - Right;
			return point.DistanceTo(BottomRightCorner);
		}
		///<inheritdoc/>
		public float DistanceSquaredTo(Vector2D point) {
			if(point.X < Left) {
				if(point.Y < Top) return point.DistanceSquaredTo(TopLeftCorner);
				if(point.Y < Bottom) return (Left - point.X)*(Left - point.X);
				return point.DistanceSquaredTo(BottomLeftCorner);
			}
			if(point.X < Right) {
				if(point.Y < Top) return (Top - point.Y)*(Top - point.Y);
				if(point.Y < Bottom) return 0;
				return (point.Y - Bottom)*(point.Y - Bottom);
			}
			if(point.Y < Top) return point.DistanceSquaredTo(TopRightCorner);
			if(point.Y < Bottom) return (point.X - Right)*(point.X - Right);
			return point.DistanceSquaredTo(BottomRightCorner);
		}
		
		///<inheritdoc/>
		public float DistanceTo(Segment seg) {
			if(Contains(seg.Point1) || Contains(seg.Point2)) return 0;
			return Mathx.Min(Mathx.Min(seg.DistanceTo(TopEdge), seg.DistanceTo(LeftEdge)), Mathx.Min(seg.DistanceTo(RightEdge), seg.DistanceTo(BottomEdge)));
		}
		
		///<inheritdoc/>
		public float DistanceSquaredTo(Segment seg) {
			if(Contains(seg.Point1) || Contains(seg.Point2)) return 0;
			return Mathx.Min(Mathx.Min(seg.DistanceSquaredTo(TopEdge), seg.DistanceSquaredTo(LeftEdge)), Mathx.Min(seg.DistanceSquaredTo(RightEdge), seg.DistanceSquaredTo(BottomEdge)));
		}

		///<inheritdoc/>
		public float DistanceTo(Ray ray) {
			if(Contains(ray.Point1) || Contains(ray.Point2)) return 0;
			return Mathx.Min(Mathx.Min(ray.DistanceTo(TopEdge), ray.DistanceTo(LeftEdge)), Mathx.Min(ray.DistanceTo(RightEdge), ray.DistanceTo(BottomEdge)));
		}

		///<inheritdoc/>
		public float DistanceSquaredTo(Ray ray) {
			if(Contains(ray.Point1) || Contains(ray.Point2)) return 0;
			return Mathx.Min(Mathx.Min(ray.DistanceSquaredTo(TopEdge), ray.DistanceSquaredTo(LeftEdge)), Mathx.Min(ray.DistanceSquaredTo(RightEdge), ray.DistanceSquaredTo(BottomEdge)));
		}

		///<inheritdoc/>
		public float DistanceTo(Line line) {
			if(IntersectsWith(line)) return 0;
			return Mathx.Min(Mathx.Min(line.DistanceTo(TopLeftCorner), line.DistanceTo(TopRightCorner)), Mathx.Min(line.DistanceTo(BottomLeftCorner), line.DistanceTo(BottomRightCorner)));
		}

		///<inheritdoc/>
		public float DistanceSquaredTo(Line line) {
			if(IntersectsWith(line)) return 0;
			return Mathx.Min(Mathx.Min(line.DistanceSquaredTo(TopLeftCorner), line.DistanceSquaredTo(TopRightCorner)), Mathx.Min(line.DistanceSquaredTo(BottomLeftCorner), line.DistanceSquaredTo(BottomRightCorner)));
		}

		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Circle circle) {
			return Mathx.Max(DistanceTo(circle.Center)-circle.Radius, 0);
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Circle circle) {
			float f = DistanceTo(circle);
			return f * f;
		}

		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Sector sector) {
			return sector.DistanceTo(this);
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Sector sector) {
			return sector.DistanceSquaredTo(this);
		}

		///<inheritdoc/>
		public float DistanceTo(Rect rect) {
			if(rect.Right < Left) {
				if(rect.Bottom < Top) return rect.BottomRightCorner.DistanceTo(TopLeftCorner);
				if(rect.Top < Bottom || rect.Bottom < Bottom) return Left - rect.Right;
				return rect.TopRightCorner.DistanceTo(BottomLeftCorner);
			}
			if(rect.Left < Right || rect.Right < Right) {
				if(rect.Bottom < Top) return Top - rect.Bottom;
				if(rect.Top < Bottom || rect.Bottom < Bottom) return 0;
				return rect.Top - Bottom;
			}
			if(rect.Bottom < Top) return rect.BottomLeftCorner.DistanceTo(TopRightCorner);
			if(rect.Top < Bottom || rect.Bottom < Bottom) return rect.Left - Right;
			return rect.TopLeftCorner.DistanceTo(BottomRightCorner);
		}
		
		///<inheritdoc/>
		public float DistanceSquaredTo(Rect rect) {
			if(rect.Right < Left) {
				if(rect.Bottom < Top) return rect.BottomRightCorner.DistanceSquaredTo(TopLeftCorner);
				if(rect.Top < Bottom || rect.Bottom < Bottom) return (Left - rect.Right)*(Left - rect.Right);
				return rect.TopRightCorner.DistanceSquaredTo(BottomLeftCorner);
			}
			if(rect.Left < Right || rect.Right < Right) {
				if(rect.Bottom < Top) return (Top - rect.Bottom)*(Top - rect.Bottom);
				if(rect.Top < Bottom || rect.Bottom < Bottom) return 0;
				return (rect.Top - Bottom)*(rect.Top - Bottom);
			}
			if(rect.Bottom < Top) return rect.BottomLeftCorner.DistanceSquaredTo(TopRightCorner);
			if(rect.Top < Bottom || rect.Bottom < Bottom) return (rect.Left - Right)*(rect.Left - Right);
			return rect.TopLeftCorner.DistanceSquaredTo(BottomRightCorner);
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(RotRect rr) {
			return rr.DistanceTo(this);
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(RotRect rr) {
			return rr.DistanceSquaredTo(this);
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsLeftOf(float x) {
			return Right < x;
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsRightOf(float x) {
			return Left > x;
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsAbove(float y) {
			return Bottom < y;
		}
		
		///<inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsBelow(float y) {
			return Top > y;
		}
		
		/// <summary>
		/// Inflates the <c>Rect</c> by the given amount on each side (e.g. subtracting <paramref name="x"/> from the left
		/// side and adding <c>x*2</c> to the width).
		/// 
		/// Note that inflation can "outdeflate" (i.e. result in a decrease in size) if the amounts are negative.
		/// </summary>
		/// <param name="x"> The amount by which to inflate horizontally on each side. </param>
		/// <param name="y"> The amount by which to inflate vertically on each side. </param>
		/// <returns>
		/// The inflated result.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect Inflate(float x, float y) {
			return new Rect(X-x, Y-y, Width+(x*2), Height+(y*2));
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect Inflate(Vector2D s) {
			return Inflate(s.X, s.Y);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect Inflate(float amount) {
			return Inflate(amount, amount);
		}
		
		/// <summary>
		/// Performs a regularization on the <c>Rect</c>: if the width of the <c>Rect</c> is negative, then the <c>Rect</c> is mirrored horizontally so that its width is positive; if the height of the <c>Rect</c> is negative, then the <c>Rect</c> is mirrored vertically so that its height is positive. Mirroring both horizontally and vertically is equivalent to rotation by 180 degrees.
		/// </summary>
		/// <returns>
		/// The regularized version of the <c>Rect</c>.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect Regularize() {
			Rect res = this;
			if(res.Width < 0) {
				res.X = res.Right;
				res.Width = -res.Width;
			}
			if(res.Height < 0) {
				res.Y = res.Bottom;
				res.Height = -res.Height;
			}
			return res;
		}
		
		/// <summary>
		/// Clamps <paramref name="point"/> inside this <c>Rect</c>, i.e. obtains a point which <see cref="Contains"/> 
		/// <paramref name="point"/> and is as close as such a point can be to <paramref name="point"/>. If 
		/// <paramref name="point"/> is not already contained by this <c>Rect</c>, this function returns the point on 
		/// the boundary of this <c>Rect</c> which is closest to <paramref name="point"/>.
		/// </summary>
		/// <param name="point"> The point to clamp. </param>
		/// <returns>
		/// The clamped versino of <paramref name="point"/>.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D ClampPoint(Vector2D point) {
			if(point.X < Left) point.X = Left; else if(point.X > Right) point.X = Right;
			if(point.Y < Top) point.Y = Top; else if(point.Y > Bottom) point.Y = Bottom;
			return point;
		}
		
		public override string ToString() {
			return string.Format("{{X={0},Y={1},Width={2},Height={3}}}", X, Y, Width, Height);
		}
		
		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker) {
			if(node is OTListNode) {
				s.WriteToPath(node, "0", X, WriteFlags.None, null);
				s.WriteToPath(node, "1", Y, WriteFlags.None, null);
				s.WriteToPath(node, "2", Width, WriteFlags.None, null);
				s.WriteToPath(node, "3", Height, WriteFlags.None, null);
				return;
			}
			OTGroupNode group = node as OTGroupNode;
			if(group != null) {
				if(group.Contains("X") && group.Contains("Y") && group.Contains("Width") && group.Contains("Height")) {
					s.Write(group["X"], X, WriteFlags.None, null);
					s.Write(group["Y"], Y, WriteFlags.None, null);
					s.Write(group["Width"], Width, WriteFlags.None, null);
					s.Write(group["Height"], Height, WriteFlags.None, null);
					return;
				}
				if(group.Contains("Left") && group.Contains("Right") && group.Contains("Top") && group.Contains("Bottom")) {
					s.Write(group["Left"], Left, WriteFlags.None, null);
					s.Write(group["Right"], Right, WriteFlags.None, null);
					s.Write(group["Top"], Top, WriteFlags.None, null);
					s.Write(group["Bottom"], Bottom, WriteFlags.None, null);
					return;
				}
				if(group.Contains("Location") && group.Contains("Size")) {
					s.Write(group["Location"], Location, WriteFlags.None, null);
					s.Write(group["Size"], Size, WriteFlags.None, null);
					return;
				}
				s.Write(group, this, WriteFlags.SkipSelfSerializer, null);
				return;
			}
			s.Write(node, this, WriteFlags.SkipSelfSerializer, null);
		}
		
		void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker) {
			writer.Write(X);
			writer.Write(Y);
			writer.Write(Width);
			writer.Write(Height);
		}
		
		void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker) {
			using(BinaryWriter writer = node.GetDataWriter()) {
				writer.Write(X);
				writer.Write(Y);
				writer.Write(Width);
				writer.Write(Height);
			}
		}
		
		void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker) {
			OTGroupNode group = source as OTGroupNode;
			if(group != null) {
				if(group.Contains("X") && group.Contains("Y") && group.Contains("Width") && group.Contains("Height")) {
					X = s.Read<float>(group["X"], ReadFlags.None, null);
					Y = s.Read<float>(group["Y"], ReadFlags.None, null);
					Width = s.Read<float>(group["Width"], ReadFlags.None, null);
					Height = s.Read<float>(group["Height"], ReadFlags.None, null);
					return;
				}
				if(group.Contains("Left") && group.Contains("Right") && group.Contains("Top") && group.Contains("Bottom")) {
					X = 0;
					Y = 0;
					Width = 0;
					Height = 0;
					Left = s.Read<float>(group["Left"], ReadFlags.None, null);
					Right = s.Read<float>(group["Right"], ReadFlags.None, null);
					Top = s.Read<float>(group["Top"], ReadFlags.None, null);
					Bottom = s.Read<float>(group["Bottom"], ReadFlags.None, null);
					return;
				}
				if(group.Contains("Location") && group.Contains("Size")) {
					X = 0;
					Y = 0;
					Width = 0;
					Height = 0;
					Location = s.Read<Vector2D>(group["Location"], ReadFlags.None, null);
					Size = s.Read<Vector2D>(group["Size"], ReadFlags.None, null);
					return;
				}
				throw new DeserializeException(string.Format("Unable to deserialize Rect from node at path \"{0}\".", source.PathWithFile));
			}
			OTListNode list = source as OTListNode;
			if(list != null) {
				X = s.Read<float>(list[0], ReadFlags.None, null);
				Y = s.Read<float>(list[1], ReadFlags.None, null);
				Width = s.Read<float>(list[2], ReadFlags.None, null);
				Height = s.Read<float>(list[3], ReadFlags.None, null);
				return;
			}
			throw new DeserializeException(string.Format("Unable to read a Rect from node at path \"{0}\".", source.PathWithFile));
		}
		
		void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker progressTracker) {
			X = source.ReadSingle();
			Y = source.ReadSingle();
			Width = source.ReadSingle();
			Height = source.ReadSingle();
		}
		
		void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker) {
			using(BinaryReader reader = source.GetDataReader()) {
				X = reader.ReadSingle();
				Y = reader.ReadSingle();
				Width = reader.ReadSingle();
				Height = reader.ReadSingle();
			}
		}
		
		/// <summary>
		/// Creates a <c>Rect</c> with the specified size, which is centered on the specified location.
		/// </summary>
		/// <param name="point"> The location to center on. </param>
		/// <param name="size"> The size of the <c>Rect</c>. </param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect CenteredOn(Vector2D point, Vector2D size) {
			return new Rect(point.X - size.X/2, point.Y - size.Y/2, size.X, size.Y);
		}
		
		/// <summary>
		/// Creates a <c>Rect</c> with the specified bounding edges.
		/// </summary>
		/// <param name="left"> The least X value contained by the <c>Rect</c>. </param>
		/// <param name="top"> The least Y value contained by the <c>Rect</c>. </param>
		/// <param name="right"> The greatest X value contained by the <c>Rect</c>. </param>
		/// <param name="bottom"> The greatest Y value contained by the <c>Rect</c>. </param>
		/// <returns>
		/// A <c>Rect</c> such that its <see cref="Left"/> is <paramref name="left"/>, its <see cref="Right"/> is 
		/// <paramref name="right"/>, its <see cref="Top"/> is <paramref name="top"/> and its <see cref="Bottom"/> is
		/// <paramref name="bottom"/>.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect FromEdges(float left, float top, float right, float bottom) {
			return new Rect(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// Creates a Rect bounding the two given points.
		/// </summary>
		/// <param name="p1"> One point to be contained in the Rect. </param>
		/// <param name="p2"> Another point to be contained in the Rect. </param>
		public static Rect BoundPoints(Vector2D p1, Vector2D p2) {
			float l = Mathx.Min(p1.X, p2.X);
			float r = Mathx.Max(p1.X, p2.X);
			float t = Mathx.Min(p1.Y, p2.Y);
			float b = Mathx.Max(p1.Y, p2.Y);
			return FromEdges(l, t, r, b);
		}
		
		/// <summary>
		/// Creates a Rect bounding the three given points.
		/// </summary>
		public static Rect BoundPoints(Vector2D p1, Vector2D p2, Vector2D p3) {
			float l = Mathx.Min(Mathx.Min(p1.X, p2.X), p3.X);
			float r = Mathx.Max(Mathx.Max(p1.X, p2.X), p3.X);
			float t = Mathx.Min(Mathx.Min(p1.Y, p2.Y), p3.Y);
			float b = Mathx.Max(Mathx.Max(p1.Y, p2.Y), p3.Y);
			return FromEdges(l, t, r, b);
		}
		
		/// <summary>
		/// Creates a Rect bounding the four given points.
		/// </summary>
		public static Rect BoundPoints(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4) {
			float l = Mathx.Min(Mathx.Min(p1.X, p2.X), Mathx.Min(p3.X, p4.X));
			float r = Mathx.Max(Mathx.Max(p1.X, p2.X), Mathx.Max(p3.X, p4.X));
			float t = Mathx.Min(Mathx.Min(p1.Y, p2.Y), Mathx.Min(p3.Y, p4.Y));
			float b = Mathx.Max(Mathx.Max(p1.Y, p2.Y), Mathx.Max(p3.Y, p4.Y));
			return FromEdges(l, t, r, b);
		}
		
		/// <summary>
		/// Creates a Rect bounding the given points.
		/// </summary>
		/// <exception cref="ArgumentNullException"> If <paramref name="points"/> is <c>null</c>. </exception>
		/// <returns>
		/// <c>null</c> if no points were provided, otherwise the smallest Rect which contains all of the points.
		/// </returns>
		public static Rect? BoundPoints(params Vector2D[] points) {
			if(points == null) throw new ArgumentNullException("points");
			return BoundPoints((IEnumerable<Vector2D>) points);
		}
		
		/// <summary>
		/// Creates a Rect bounding the given points.
		/// </summary>
		/// <exception cref="ArgumentNullException"> If <paramref name="points"/> is <c>null</c>. </exception>
		/// <returns>
		/// <c>null</c> if no points were provided, otherwise the smallest Rect which contains all of the points.
		/// </returns>
		public static Rect? BoundPoints(IEnumerable<Vector2D> points) {
			if(points == null) throw new ArgumentNullException("points");
			float left = float.MaxValue, right = float.MinValue;
			float top = float.MaxValue, bottom = float.MinValue;
			bool any = false;
			foreach(Vector2D p in points) {
				left = Mathx.Min(p.X, left);
				right = Mathx.Max(p.X, right);
				top = Mathx.Min(p.Y, top);
				bottom = Mathx.Max(p.Y, bottom);
				any = true;
			}
			return !any ? (Rect?) null : FromEdges(left, top, right, bottom);
		}

		/// <summary>
		/// Creates a Rect bounding the two given rects.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect BoundRects(Rect r1, Rect r2) {
			return FromEdges(Mathx.Min(r1.Left, r2.Left), Mathx.Min(r1.Top, r2.Top), Mathx.Max(r1.Right, r2.Right), Mathx.Max(r1.Bottom, r2.Bottom));
		}
		
		/// <summary>
		/// Creates a Rect bounding the given rects.
		/// </summary>
		/// <returns>
		/// <c>null</c> if <paramref name="rects"/> is empty, otherwise the smallest Rect containing all of the
		/// Rects in <paramref name="rects"/>.
		/// </returns>
		public static Rect? BoundRects(params Rect[] rects) {
			return BoundRects((IEnumerable<Rect>) rects);
		}
		
		/// <summary>
		/// Creates a Rect bounding the given rects.
		/// </summary>
		/// <returns>
		/// <c>null</c> if <paramref name="rects"/> is empty, otherwise the smallest Rect containing all of the
		/// Rects in <paramref name="rects"/>.
		/// </returns>
		public static Rect? BoundRects(IEnumerable<Rect> rects) {
			if(rects == null) throw new ArgumentNullException("rects");
			Rect? res = null;
			foreach(Rect r in rects) {
				if(res == null) res = r;
				else res = BoundRects((Rect) res, r);
			}
			return res;
		}
		
		/// <summary>
		/// Interpolates between <paramref name="from"/> and <paramref name="to"/> to compute the <c>Rect</c>
		/// which is <paramref name="t"/> of the way between the two rects. When <c>parameter</c>=0, 
		/// <c>from</c> is returned. When <c>parameter</c>=1, <c>to</c> is returned. For any other
		/// value, a component-wise interpolation between the <c>Rect</c>s is computed.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect Lerp(Rect from, Rect to, float t) {
			t = Mathx.Min(Mathx.Max(t, 0), 1);
			return new Rect(from.X + (to.X-from.X)*t, from.Y + (to.Y-from.Y)*t, from.Width + (to.Width-from.Width)*t, from.Height + (to.Height-from.Height)*t);
		}
		
		public static Rect EaseIn(Rect from, Rect to, float t) {
			return new Rect(
				Mathx.EaseIn(from.X, to.X, t),
				Mathx.EaseIn(from.Y, to.Y, t),
				Mathx.EaseIn(from.Width, to.Width, t),
				Mathx.EaseIn(from.Height, to.Height, t)
			);
		}
		
		public static Rect EaseOut(Rect from, Rect to, float t) {
			return new Rect(
				Mathx.EaseOut(from.X, to.X, t),
				Mathx.EaseOut(from.Y, to.Y, t),
				Mathx.EaseOut(from.Width, to.Width, t),
				Mathx.EaseOut(from.Height, to.Height, t)
			);
		}
		
		public static Rect EaseInOut(Rect from, Rect to, float t) {
			return new Rect(
				Mathx.EaseInOut(from.X, to.X, t),
				Mathx.EaseInOut(from.Y, to.Y, t),
				Mathx.EaseInOut(from.Width, to.Width, t),
				Mathx.EaseInOut(from.Height, to.Height, t)
			);
		}
		
		/// <summary>
		/// Compares two <c>Rect</c>s for equality.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the two <c>Rect</c>s have the same floats at the same indices, otherwise <c>false</c>.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator == (Rect a, Rect b) {
			return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		}
		
		/// <summary>
		/// Compares two <c>Rect</c>s for inequality.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the two <c>Rect</c>s have different floats at some index, otherwise <c>false</c>.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator != (Rect a, Rect b) {
			return a.X != b.X || a.Y != b.Y || a.Width != b.Width || a.Height != b.Height;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator System.Drawing.Rectangle(Rect r) {
			return new System.Drawing.Rectangle((int) r.X, (int) r.Y, (int) r.Width, (int) r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator System.Drawing.RectangleF(Rect r) {
			return new System.Drawing.RectangleF(r.X, r.Y, r.Width, r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(System.Drawing.Rectangle r) {
			return new Rect((float) r.X, (float) r.Y, (float) r.Width, (float) r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(System.Drawing.RectangleF r) {
			return new Rect(r.X, r.Y, r.Width, r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(IntRect r) {
			return new Rect((float) r.X, (float) r.Y, (float) r.Width, (float) r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator IntRect(Rect r) {
			return new IntRect((int) r.X, (int) r.Y, (int) r.Width, (int) r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator AABB(Rect r) {
			return new AABB((Microsoft.Xna.Framework.Vector2) r.Center, r.Width, r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(AABB aabb) {
			return new Rect((Vector2D) aabb.LowerBound, (Vector2D) (aabb.UpperBound - aabb.LowerBound));
		}
		
		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags) {
			return EditorFormFactor.Inline;
		}
		
		object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags) {
			var ltrbVar = gui.GetVariable<bool>(curPath + ".useLtrb");

			ContextMenuRef ctxMenu;
			using(gui.ContextMenu(out ctxMenu)) {
				bool ltrbChecked = ltrbVar;
				if(gui.MenuToggleItem(ToggleButton.Style.Radio, "XYWH", !ltrbChecked) && ltrbChecked) {
					ltrbVar.Value = false;
				}
				if(gui.MenuToggleItem(ToggleButton.Style.Radio, "LTRB", ltrbChecked) && !ltrbChecked) {
					ltrbVar.Value = true;
				}
			}
			
			using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, EditorHelpers.ReadOnly(flags), ctxMenu, EditorHelpers.ContextMenuTooltip)) {
				if(ltrbVar) {
					using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0))) {
						using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0))) {
							gui.Label("L:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							Left = gui.SingleEditField(Left);
						}
						using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0))) {
							gui.Label("T:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							Top = gui.SingleEditField(Top);
						}
					}
					using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0))) {
						using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0))) {
							gui.Label("R:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							Right = gui.SingleEditField(Right);
						}
						using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0))) {
							gui.Label("B:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							Bottom = gui.SingleEditField(Bottom);
						}
					}
				}
				else {
					using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0))) {
						using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0))) {
							gui.Label("X:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							gui.SingleEditField(ref X);
						}
						using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0))) {
							gui.Label("Y:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							gui.SingleEditField(ref Y);
						}
					}
					using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0))) {
						using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0))) {
							gui.Label("W:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							gui.SingleEditField(ref Width);
						}
						using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0))) {
							gui.Label("H:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							gui.SingleEditField(ref Height);
						}
					}
				}
			}
			
			return this;
		}
	}
}
