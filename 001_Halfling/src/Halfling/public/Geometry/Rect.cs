/*
 * Models an axis-aligned rectangle as a value type holding X, Y, Width and Height, with Top at Y
 * and Bottom at Y + Height. Every edge, corner, range and center property is computed from those
 * four values on each access. The edge setters keep the opposite edge where it is, so the order in
 * which edges are assigned affects the result. Containment, intersection and distance queries have
 * one overload per shape type, and the IShape overloads route through GeometryHelpers. Several of
 * these overloads hand the work to the other shape's own method. The struct also reads and writes
 * itself in text, binary and ObjectBits form, converts to and from drawing and physics rectangle
 * types, and draws its own editor fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using FarseerPhysics.Collision;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Math;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using SC = System.Drawing;

namespace Halfling.Geometry {
	/// <summary>
	/// A rectangle defined by a top left corner location, width, and height.
	/// </summary>
	[ReflectiveSerialization(Explicit=true)]
	public partial struct Rect : IShape, IBounded2DShape, IComparable, IFormattable, IEditable, IBinarySerializable {
		/// <summary>
		/// Moves the left edge while the right edge stays put. Width is worked out from the old
		/// Right before X changes, so the two assignments must stay in this order. Example: X=2,
		/// Width=6 (Right=8); setting Left=5 gives Width=3 and X=5.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float Left { get { return X; } set { Width = Right - value; X = value; } }
		/// <summary>
		/// Changes only Width, so the left edge stays fixed. A value smaller than X gives a
		/// negative Width.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float Right { get { return X + Width; } set { Width = value - X; } }
		/// <summary>
		/// Same pattern as Left but on the vertical axis: Height is taken from the old Bottom
		/// before Y moves, so the bottom edge stays fixed.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float Top { get { return Y; } set { Height = Bottom - value; Y = value; } }
		/// <summary>
		/// Changes only Height, so the top edge stays fixed. A value above Y gives a negative
		/// Height.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float Bottom { get { return Y + Height; } set { Height = value - Y; } }
		/// <summary>
		/// Moves the rectangle without resizing it.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D Location { get { return new Vector2D(X, Y); } set { X = value.X; Y = value.Y; } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D Size { get { return new Vector2D(Width, Height); } set { Width = value.X; Height = value.Y; } }
		/// <summary>
		/// The setter assigns X first, and the Right setter then computes Width from that new X, so
		/// the result is Width = Max - Min. Example: a range of 1..4 gives X=1 and Width=3.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Range<float> XRange { get { return new Range<float>(Left, Right); } set { X = value.Min; Right = value.Max; } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Range<float> YRange { get { return new Range<float>(Top, Bottom); } set { Y = value.Min; Bottom = value.Max; } }
		/// <summary>
		/// The setter keeps the size and shifts the location so the midpoint lands on the given
		/// value. Example: Width=4, Height=2 and Center=(10,10) give X=8, Y=9.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D Center { get { return new Vector2D(X + Width / 2, Y + Height / 2); } set { X = value.X - Width / 2; Y = value.Y - Height / 2; } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float Area { get { return Width * Height; } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float Perimeter { get { return (Width * 2) + (Height * 2); } }
		/// <summary>
		/// Zero-sized rectangles count as positive. Regularize turns a negative-size rectangle into
		/// one that passes this test.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsPositive { get { return Width >= 0 && Height >= 0; } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D TopLeftCorner { get { return new Vector2D(Left, Top); } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D TopRightCorner { get { return new Vector2D(Right, Top); } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D BottomLeftCorner { get { return new Vector2D(Left, Bottom); } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D BottomRightCorner { get { return new Vector2D(Right, Bottom); } }
		/// <summary>
		/// The four edge segments run top-left to top-right, top-right to bottom-right,
		/// bottom-right to bottom-left, then bottom-left to top-left. Taken in that order they
		/// trace the outline as one closed loop.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment TopEdge { get { return new Segment(TopLeftCorner, TopRightCorner); } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment LeftEdge { get { return new Segment(BottomLeftCorner, TopLeftCorner); } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment RightEdge { get { return new Segment(TopRightCorner, BottomRightCorner); } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Segment BottomEdge { get { return new Segment(BottomRightCorner, BottomLeftCorner); } }
		/// <summary>
		/// The radius is half the diagonal, because it is the distance from the center to a corner.
		/// Example: a 6 by 8 rectangle at the origin has center (3,4) and radius 5.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Circle BoundingCircle { get { return new Circle(Center, Center.DistanceTo(TopLeftCorner)); } }
		Rect IBounded2DShape.BoundingRect { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return this; } }
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect(float x, float y, float width, float height) {
			X = x; Y = y; Width = width; Height = height;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect(Vector2D loc, Vector2D size) {
			X = loc.X; Y = loc.Y; Width = size.X; Height = size.Y;
		}
		
		/// <summary>
		/// Accepts either a boxed Rect or a boxed RotRect. Any other type, and null, makes both
		/// `as` conversions yield null, so the method returns false.
		/// </summary>
		public override bool Equals(object obj) {
			Rect? r = obj as Rect?;
			if (r != null) return r.Value.Equals(this);
			
			RotRect? rr = obj as RotRect?;
			if (rr != null) return Equals(rr.Value);
			
			return false;
		}
		
		/// <summary>
		/// Uses float.Equals for each field, which treats two NaN values as equal; the == operator
		/// does not.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(Rect r) {
			return X.Equals(r.X) && Y.Equals(r.Y) &&
				Width.Equals(r.Width) && Height.Equals(r.Height);
		}
		
		/// <summary>
		/// A RotRect matches only when its rotation equals Direction.Zero and its four size and
		/// position values match exactly.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(RotRect rr) {
			return rr.Rotation.Equals(Direction.Zero) &&
				X.Equals(rr.X) && Y.Equals(rr.Y) &&
				Width.Equals(rr.Width) && Height.Equals(rr.Height);
		}
		
		/// <summary>
		/// The unboxing cast throws InvalidCastException when obj is not a Rect, and
		/// NullReferenceException when obj is null.
		/// </summary>
		int IComparable.CompareTo(Object obj) {
			return CompareTo((Rect)obj);
		}
		
		/// <summary>
		/// Orders lexicographically: by X, then Y, then Width, then Height. Example: (1,5,0,0)
		/// sorts before (2,0,0,0) because X decides first.
		/// </summary>
		public int CompareTo(Rect r) {
			int cmp = X.CompareTo(r.X);
			if (cmp != 0) return cmp;
			else {
				cmp = Y.CompareTo(r.Y);
				if (cmp != 0) return cmp;
				else {
					cmp = Width.CompareTo(r.Width);
					if (cmp != 0) return cmp;
					else return Height.CompareTo(r.Height);
				}
			}
		}
		
		/// <summary>
		/// Mixes the same four fields that Equals(Rect) compares, using the seed 17 and multiplier
		/// 23. Rects that are equal under Equals(Rect) therefore hash alike.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode() {
			int hash = 17;
			hash = hash * 23 + X.GetHashCode();
			hash = hash * 23 + Y.GetHashCode();
			hash = hash * 23 + Width.GetHashCode();
			hash = hash * 23 + Height.GetHashCode();
			return hash;
		}
		
		/// <summary>
		/// Only the top-left corner is rotated about the given point. The size is carried over
		/// unchanged, and the angle becomes the RotRect's rotation.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RotRect RotateAround(Vector2D point, float radians) {
			return new RotRect(Location.RotateAround(point, radians), Size, (Direction)radians);
		}
		/// <summary>
		/// The interface version forwards to the typed method and returns the RotRect as an IShape.
		/// </summary>
		IShape I2DShape.RotateAround(Vector2D point, float radians) { return RotateAround(point, radians); }
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RotRect RotateAroundOrigin(float radians) {
			return new RotRect(Location.RotateAroundOrigin(radians), Size, (Direction)radians);
		}
		IShape I2DShape.RotateAroundOrigin(float radians) { return RotateAroundOrigin(radians); }
		
		/// <summary>
		/// Uses the current Center as the pivot for rotating the top-left corner.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RotRect RotateAroundCenter(float radians) {
			return RotateAround(Center, radians);
		}
		
		// Contains
		
		public bool Contains(IShape s) { return GeometryHelpers.Contains(this, s); }
		
		/// <summary>
		/// The test is half-open: the left and top edges are inside, while the right and bottom
		/// edges are outside. Example: for (0,0,10,10), point (0,0) is inside but (10,5) is not. A
		/// rectangle with zero width or height contains no point.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Vector2D p) {
			return p.X >= Left && p.X < Right && p.Y >= Top && p.Y < Bottom;
		}
		
		/// <summary>
		/// Unlike the point test, every edge comparison here is inclusive, so a rectangle contains
		/// itself.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Rect r) {
			return r.Left >= Left && r.Right <= Right && r.Top >= Top && r.Bottom <= Bottom;
		}
		
		/// <summary>
		/// An unrotated RotRect falls back to the Rect test. Otherwise all four corners must pass
		/// the half-open point test; because a rectangle is convex, the shape between those corners
		/// is then inside as well.
		/// </summary>
		public bool Contains(RotRect rr) {
			if ((float)rr.Rotation == 0) return Contains(rr.Rect);
			
			Vector2D tlc, trc, blc, brc;
			rr.GetCorners(out tlc, out trc, out blc, out brc);
			return Contains(tlc) && Contains(trc) && Contains(blc) && Contains(brc);
		}
		
		/// <summary>
		/// Both endpoints must be inside. Convexity then puts the whole segment inside.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Segment segment) {
			return Contains(segment.Point1) && Contains(segment.Point2);
		}
		
		/// <summary>
		/// The right and bottom comparisons are strict, which matches the half-open point test.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Circle circle) {
			return circle.Center.X - circle.Radius >= Left
				&& circle.Center.X + circle.Radius < Right
				&& circle.Center.Y - circle.Radius >= Top
				&& circle.Center.Y + circle.Radius < Bottom;
		}
		
		/// <summary>
		/// Tests the sector's bounding rectangle. The result is true only when that whole box fits
		/// inside.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Sector sector) {
			return Contains(sector.BoundingRect);
		}
		
		/// <summary>
		/// Lines and rays are unbounded, so this rectangle never contains one.
		/// </summary>
		bool IShapeMethods<Line>.Contains(Line line) { return false; }
		bool IShapeMethods<Ray>.Contains(Ray ray) { return false; }
		
		// ContainedBy
		
		bool IShapeMethods<IShape>.ContainedBy(IShape s) { return GeometryHelpers.ContainedBy(this, s); }
		
		/// <summary>
		/// Each ContainedBy overload asks the other shape whether it contains this rectangle.
		/// </summary>
		bool IShapeMethods<Circle>.ContainedBy(Circle circle) { return circle.Contains(this); }
		bool IShapeMethods<Line>.ContainedBy(Line line) { return line.Contains(this); }
		bool IShapeMethods<Ray>.ContainedBy(Ray ray) { return ray.Contains(this); }
		bool IShapeMethods<Rect>.ContainedBy(Rect rect) { return rect.Contains(this); }
		bool IShapeMethods<RotRect>.ContainedBy(RotRect rr) { return rr.Contains(this); }
		bool IShapeMethods<Sector>.ContainedBy(Sector sector) { return sector.Contains(this); }
		bool IShapeMethods<Segment>.ContainedBy(Segment segment) { return segment.Contains(this); }
		
		/// <summary>
		/// A single point can hold this rectangle only when the rectangle has zero size and sits
		/// exactly on that point.
		/// </summary>
		bool IShapeMethods<Vector2D>.ContainedBy(Vector2D point) {
			return Width == 0 && Height == 0 && point == Location;
		}
		
		// IntersectsWith
		
		public bool IntersectsWith(IShape s) { return GeometryHelpers.IntersectsWith(this, s); }
		
		/// <summary>
		/// Separating-axis test. Rectangles that only touch along an edge do not count as
		/// intersecting. Example: (0,0,10,10) and (10,0,5,5) give Right 10 &lt;= Left 10, so the
		/// result is false.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Rect rect) {
			return !(Right <= rect.Left || Left >= rect.Right || Bottom <= rect.Top || Top >= rect.Bottom);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(RotRect rr) { return rr.IntersectsWith(this); }
		
		/// <summary>
		/// True when either endpoint is inside, or when the segment meets any of the four edges.
		/// The boolean arguments are passed to Segment.IntersectsWith unchanged.
		/// </summary>
		public bool IntersectsWith(Segment segment) {
			return Contains(segment.Point1) || Contains(segment.Point2) ||
				segment.IntersectsWith(TopEdge, false, false, false, false) ||
				segment.IntersectsWith(LeftEdge, false, false, false, false) ||
				segment.IntersectsWith(RightEdge, false, false, false, false) ||
				segment.IntersectsWith(BottomEdge, false, false, false, false);
		}
		
		/// <summary>
		/// Uses the same scheme as the segment overload: containment of Point1 or Point2 first,
		/// then a test against each edge.
		/// </summary>
		public bool IntersectsWith(Ray ray) {
			return Contains(ray.Point1) || Contains(ray.Point2) ||
				ray.IntersectsWith(TopEdge, false, false, false) ||
				ray.IntersectsWith(LeftEdge, false, false, false) ||
				ray.IntersectsWith(RightEdge, false, false, false) ||
				ray.IntersectsWith(BottomEdge, false, false, false);
		}
		
		/// <summary>
		/// Tests containment of the line's two defining points, then tests the line against each
		/// edge.
		/// </summary>
		public bool IntersectsWith(Line line) {
			return Contains(line.Point1) || Contains(line.Point2) ||
				line.IntersectsWith(TopEdge, false, false) ||
				line.IntersectsWith(LeftEdge, false, false) ||
				line.IntersectsWith(RightEdge, false, false) ||
				line.IntersectsWith(BottomEdge, false, false);
		}
		
		/// <summary>
		/// The two containment checks cover the cases where no boundary crosses the other shape,
		/// either with the circle wholly inside or the rectangle wholly inside the circle.
		/// Otherwise the circle must meet one of the edges.
		/// </summary>
		public bool IntersectsWith(Circle circle) {
			return Contains(circle) || circle.Contains(this) ||
				circle.IntersectsWith(TopEdge) ||
				circle.IntersectsWith(LeftEdge) ||
				circle.IntersectsWith(RightEdge) ||
				circle.IntersectsWith(BottomEdge);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Sector sector) { return sector.IntersectsWith(this); }
		
		/// <summary>
		/// For a point, intersection is the same as the half-open containment test.
		/// </summary>
		bool IShapeMethods<Vector2D>.IntersectsWith(Vector2D point) {
			return Contains(point);
		}
		
		// FindIntersection
		
		public IShape FindIntersection(IShape s) { return GeometryHelpers.FindIntersection(this, s); }
		
		/// <summary>
		/// The object initializer starts from an all-zero Rect and runs the setters in written
		/// order. Left sets X, Right then sets Width from that X, and Top and Bottom do the same
		/// for Y and Height. Right and Bottom must therefore come after Left and Top. Example:
		/// (0,0,10,10) and (5,5,10,10) give (5,5,5,5).
		/// </summary>
		public Rect? FindIntersection(Rect rect) {
			Rect result = new Rect() {
				Left  = (Left  >= rect.Left  ? Left  : rect.Left),
				Right = (Right <= rect.Right ? Right : rect.Right),
				Top   = (Top   >= rect.Top   ? Top   : rect.Top),
				Bottom= (Bottom<= rect.Bottom? Bottom: rect.Bottom),
			};
			// An overlap with zero or negative width or height, which includes rectangles that
			// only touch, returns null.
			if (result.Left >= result.Right || result.Top >= result.Bottom) return null;
			return result;
		}
		IShape IShapeMethods<Rect>.FindIntersection(Rect s) { return FindIntersection(s); }
		
		/// <summary>
		/// Clips a segment to the rectangle in three cases: both endpoints inside, one endpoint
		/// inside, or neither inside.
		/// </summary>
		public Segment? FindIntersection(Segment segment) {
			// When Point1 is inside, the result runs from Point1 to the first edge crossing found,
			// checked in Top, Left, Right, Bottom order. If both endpoints are inside, the whole
			// segment is returned.
			if (Contains(segment.Point1)) {
				if (Contains(segment.Point2)) return segment;
				
				Vector2D? inter;
				if ((inter = segment.FindIntersection(TopEdge, true, false, false, false)).HasValue)
					return new Segment(segment.Point1, inter.Value);
				if ((inter = segment.FindIntersection(LeftEdge, true, false, false, false)).HasValue)
					return new Segment(segment.Point1, inter.Value);
				if ((inter = segment.FindIntersection(RightEdge, true, false, false, false)).HasValue)
					return new Segment(segment.Point1, inter.Value);
				if ((inter = segment.FindIntersection(BottomEdge, true, false, false, false)).HasValue)
					return new Segment(segment.Point1, inter.Value);
				// No edge crossing was reported, so the result is a zero-length segment at Point1.
				return new Segment(segment.Point1, segment.Point1);
			}
			else if (Contains(segment.Point2)) {
				// Mirrors the Point1 case, with Point2 as the fixed end and the boolean flags
				// moved to the second position.
				Vector2D? inter;
				if ((inter = segment.FindIntersection(TopEdge, false, true, false, false)).HasValue)
					return new Segment(segment.Point2, inter.Value);
				if ((inter = segment.FindIntersection(LeftEdge, false, true, false, false)).HasValue)
					return new Segment(segment.Point2, inter.Value);
				if ((inter = segment.FindIntersection(RightEdge, false, true, false, false)).HasValue)
					return new Segment(segment.Point2, inter.Value);
				if ((inter = segment.FindIntersection(BottomEdge, false, true, false, false)).HasValue)
					return new Segment(segment.Point2, inter.Value);
				return new Segment(segment.Point2, segment.Point2);
			}
			else {
				// With neither endpoint inside, the first edge hit in Top, Left, Right, Bottom
				// order starts the result. Only edges later in that order are searched for the
				// second hit, because an earlier edge would already have been found first.
				Vector2D? point;
				if ((point = segment.FindIntersection(TopEdge, false, false, false, true)).HasValue) {
					Vector2D? inter;
					if ((inter = segment.FindIntersection(LeftEdge, false, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					if ((inter = segment.FindIntersection(RightEdge, false, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					if ((inter = segment.FindIntersection(BottomEdge, false, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					// Only one edge reported a point, so the result is a zero-length segment
					// there.
					return new Segment(point.Value, point.Value);
				}
				else if ((point = segment.FindIntersection(LeftEdge, false, false, false, true)).HasValue) {
					Vector2D? inter;
					if ((inter = segment.FindIntersection(RightEdge, false, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					if ((inter = segment.FindIntersection(BottomEdge, false, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					return new Segment(point.Value, point.Value);
				}
				else if ((point = segment.FindIntersection(RightEdge, false, false, false, true)).HasValue) {
					Vector2D? inter;
					if ((inter = segment.FindIntersection(BottomEdge, false, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					return new Segment(point.Value, point.Value);
				}
				else if ((point = segment.FindIntersection(BottomEdge, false, false, false, true)).HasValue) {
					return new Segment(point.Value, point.Value);
				}
				
				// The segment meets no edge and has no endpoint inside, so there is no overlap.
				return null;
			}
		}
		IShape IShapeMethods<Segment>.FindIntersection(Segment s) { return FindIntersection(s); }
		
		/// <summary>
		/// A ray's origin is Point1. When the origin is inside, the result runs from Point1 to the
		/// first edge hit. Otherwise the same ordered pairwise edge search used for segments
		/// applies.
		/// </summary>
		public Segment? FindIntersection(Ray ray) {
			if (Contains(ray.Point1)) {
				Vector2D? inter;
				if ((inter = ray.FindIntersection(TopEdge, true, false, false)).HasValue)
					return new Segment(ray.Point1, inter.Value);
				if ((inter = ray.FindIntersection(LeftEdge, true, false, false)).HasValue)
					return new Segment(ray.Point1, inter.Value);
				if ((inter = ray.FindIntersection(RightEdge, true, false, false)).HasValue)
					return new Segment(ray.Point1, inter.Value);
				if ((inter = ray.FindIntersection(BottomEdge, true, false, false)).HasValue)
					return new Segment(ray.Point1, inter.Value);
				// No edge crossing was found from an inside origin, so the result is a zero-length
				// segment at Point1.
				return new Segment(ray.Point1, ray.Point1);
			}
			else {
				Vector2D? point;
				if ((point = ray.FindIntersection(TopEdge, false, false, true)).HasValue) {
					Vector2D? inter;
					if ((inter = ray.FindIntersection(LeftEdge, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					if ((inter = ray.FindIntersection(RightEdge, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					if ((inter = ray.FindIntersection(BottomEdge, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					return new Segment(point.Value, point.Value);
				}
				else if ((point = ray.FindIntersection(LeftEdge, false, false, true)).HasValue) {
					Vector2D? inter;
					if ((inter = ray.FindIntersection(RightEdge, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					if ((inter = ray.FindIntersection(BottomEdge, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					return new Segment(point.Value, point.Value);
				}
				else if ((point = ray.FindIntersection(RightEdge, false, false, true)).HasValue) {
					Vector2D? inter;
					if ((inter = ray.FindIntersection(BottomEdge, false, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					return new Segment(point.Value, point.Value);
				}
				else if ((point = ray.FindIntersection(BottomEdge, false, false, true)).HasValue) {
					return new Segment(point.Value, point.Value);
				}
				// The ray meets no edge and its origin is outside, so the result is null.
				return null;
			}
		}
		IShape IShapeMethods<Ray>.FindIntersection(Ray s) { return FindIntersection(s); }
		
		/// <summary>
		/// A line has no interior endpoints, so only the ordered pairwise edge search is used: the
		/// first edge hit, then a later edge, or a zero-length segment when only one hit is found.
		/// </summary>
		public Segment? FindIntersection(Line line) {
			Vector2D? point;
			if ((point = line.FindIntersection(TopEdge, false, true)).HasValue) {
					Vector2D? inter;
					if ((inter = line.FindIntersection(LeftEdge, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					if ((inter = line.FindIntersection(RightEdge, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					if ((inter = line.FindIntersection(BottomEdge, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					return new Segment(point.Value, point.Value);
			}
			else if ((point = line.FindIntersection(LeftEdge, false, true)).HasValue) {
					Vector2D? inter;
					if ((inter = line.FindIntersection(RightEdge, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					if ((inter = line.FindIntersection(BottomEdge, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					return new Segment(point.Value, point.Value);
			}
			else if ((point = line.FindIntersection(RightEdge, false, true)).HasValue) {
					Vector2D? inter;
					if ((inter = line.FindIntersection(BottomEdge, false, true)).HasValue)
						return new Segment(point.Value, inter.Value);
					return new Segment(point.Value, point.Value);
			}
			else if ((point = line.FindIntersection(BottomEdge, false, true)).HasValue) {
					return new Segment(point.Value, point.Value);
			}
			return null;
		}
		IShape IShapeMethods<Line>.FindIntersection(Line s) { return FindIntersection(s); }
		
		/// <summary>
		/// Intersections with circles, rotated rectangles and sectors are not computed here. Calls
		/// for them throw NotSupportedException, including calls that arrive through the IShape
		/// overload.
		/// </summary>
		IShape IShapeMethods<Circle>.FindIntersection(Circle s) {
			throw new NotSupportedException();
		}
		
		IShape IShapeMethods<RotRect>.FindIntersection(RotRect s) {
			throw new NotSupportedException();
		}
		
		IShape IShapeMethods<Sector>.FindIntersection(Sector s) {
			throw new NotSupportedException();
		}
		
		/// <summary>
		/// Returns the point itself, boxed as an IShape, when it passes the half-open containment
		/// test; otherwise returns null.
		/// </summary>
		IShape IShapeMethods<Vector2D>.FindIntersection(Vector2D point) {
			return !Contains(point) ? (IShape)null : (IShape)point;
		}
		
		// DistanceTo
		
		public float DistanceTo(IShape s) { return GeometryHelpers.DistanceTo(this, s); }
		public float DistanceSquaredTo(IShape s) { return GeometryHelpers.DistanceSquaredTo(this, s); }
		
		/// <summary>
		/// Sorts the point into one of nine regions, three columns by three rows around the
		/// rectangle. Diagonal regions measure to the nearest corner, side regions to the nearest
		/// edge, and the middle region gives 0. Example with (0,0,10,10): (-3,-4) gives 5, (-3,5)
		/// gives 3, and (5,5) gives 0.
		/// </summary>
		public float DistanceTo(Vector2D point) {
			if (point.X < Left) {
				if (point.Y < Top) return point.DistanceTo(TopLeftCorner);
				else if (point.Y < Bottom) return Left - point.X;
				else return point.DistanceTo(BottomLeftCorner);
			}
			else if (point.X < Right) { // && point.X >= left
				if (point.Y < Top) return Top - point.Y;
				else if (point.Y < Bottom) return 0;
				else return point.Y - Bottom;
			}
			else {
				if (point.Y < Top) return point.DistanceTo(TopRightCorner);
				else if (point.Y < Bottom) return point.X - Right;
				else return point.DistanceTo(BottomRightCorner);
			}
		}
		
		/// <summary>
		/// Uses the same nine regions but skips the square root. Example with (0,0,10,10): (-3,-4)
		/// gives 25 and (-3,5) gives 9.
		/// </summary>
		public float DistanceSquaredTo(Vector2D point) {
			if (point.X < Left) {
				if (point.Y < Top) return point.DistanceSquaredTo(TopLeftCorner);
				else if (point.Y < Bottom) return (Left - point.X) * (Left - point.X);
				else return point.DistanceSquaredTo(BottomLeftCorner);
			}
			else if (point.X < Right) { // && point.X >= left
				if (point.Y < Top) return (Top - point.Y) * (Top - point.Y);
				else if (point.Y < Bottom) return 0;
				else return (point.Y - Bottom) * (point.Y - Bottom);
			}
			else {
				if (point.Y < Top) return point.DistanceSquaredTo(TopRightCorner);
				else if (point.Y < Bottom) return (point.X - Right) * (point.X - Right);
				else return point.DistanceSquaredTo(BottomRightCorner);
			}
		}
		
		/// <summary>
		/// Returns 0 when either endpoint is inside. Otherwise the result is the smallest of the
		/// segment's distances to the four edges.
		/// </summary>
		public float DistanceTo(Segment seg) {
			if (Contains(seg.Point1) || Contains(seg.Point2)) return 0;
			else {
				return Mathx.Min(
					Mathx.Min(seg.DistanceTo(TopEdge), seg.DistanceTo(LeftEdge)),
					Mathx.Min(seg.DistanceTo(RightEdge), seg.DistanceTo(BottomEdge))
				);
			}
		}
		
		public float DistanceSquaredTo(Segment seg) {
			if (Contains(seg.Point1) || Contains(seg.Point2)) return 0;
			else {
				return Mathx.Min(
					Mathx.Min(seg.DistanceSquaredTo(TopEdge), seg.DistanceSquaredTo(LeftEdge)),
					Mathx.Min(seg.DistanceSquaredTo(RightEdge), seg.DistanceSquaredTo(BottomEdge))
				);
			}
		}
		
		/// <summary>
		/// Uses the same scheme as the segment version, applied to the ray's Point1 and Point2 and
		/// then the ray's distance to each edge.
		/// </summary>
		public float DistanceTo(Ray ray) {
			if (Contains(ray.Point1) || Contains(ray.Point2)) return 0;
			else {
				return Mathx.Min(
					Mathx.Min(ray.DistanceTo(TopEdge), ray.DistanceTo(LeftEdge)),
					Mathx.Min(ray.DistanceTo(RightEdge), ray.DistanceTo(BottomEdge))
				);
			}
		}
		
		public float DistanceSquaredTo(Ray ray) {
			if (Contains(ray.Point1) || Contains(ray.Point2)) return 0;
			else {
				return Mathx.Min(
					Mathx.Min(ray.DistanceSquaredTo(TopEdge), ray.DistanceSquaredTo(LeftEdge)),
					Mathx.Min(ray.DistanceSquaredTo(RightEdge), ray.DistanceSquaredTo(BottomEdge))
				);
			}
		}
		
		/// <summary>
		/// For a line that does not cross a convex shape, the nearest point on the shape is one of
		/// its corners. The result is therefore the minimum of the line's distances to the four
		/// corners.
		/// </summary>
		public float DistanceTo(Line line) {
			if (IntersectsWith(line)) return 0;
			else {
				return Mathx.Min(
					Mathx.Min(line.DistanceTo(TopLeftCorner), line.DistanceTo(TopRightCorner)),
					Mathx.Min(line.DistanceTo(BottomLeftCorner), line.DistanceTo(BottomRightCorner))
				);
			}
		}
		
		public float DistanceSquaredTo(Line line) {
			if (IntersectsWith(line)) return 0;
			else {
				return Mathx.Min(
					Mathx.Min(line.DistanceSquaredTo(TopLeftCorner), line.DistanceSquaredTo(TopRightCorner)),
					Mathx.Min(
						line.DistanceSquaredTo(BottomLeftCorner),
						line.DistanceSquaredTo(BottomRightCorner)
					)
				);
			}
		}
		
		/// <summary>
		/// Subtracts the radius from the distance to the circle's center and clamps the result at
		/// zero. Example: a center 8 away with radius 3 gives 5; a center 2 away with radius 3
		/// gives 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Circle circle) {
			return Mathx.Max(DistanceTo(circle.Center) - circle.Radius, 0);
		}
		
		/// <summary>
		/// Squares the clamped distance, so this version still includes the square root done by
		/// DistanceTo.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Circle circle) {
			float dist = DistanceTo(circle);
			return dist * dist;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Sector sector) { return sector.DistanceTo(this); }
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Sector sector) { return sector.DistanceSquaredTo(this); }
		
		/// <summary>
		/// Picks one of three columns by where the other rectangle lies horizontally, then one of
		/// three rows vertically, and measures corner-to-corner, edge-to-edge, or 0. Example with
		/// this=(0,0,10,10): (12,3,2,2) falls in the right column and middle row, giving 12-10=2;
		/// (-5,-5,2,2) measures from (-3,-3) to (0,0), about 4.24.
		/// </summary>
		public float DistanceTo(Rect rect) {
			if (rect.Right < Left) { // <---[ ]
				if (rect.Bottom < Top) return rect.BottomRightCorner.DistanceTo(TopLeftCorner);
				else if (rect.Top < Bottom || rect.Bottom < Bottom)
					return Left - rect.Right;
				else return rect.TopRightCorner.DistanceTo(BottomLeftCorner);
			}
			else if (rect.Left < Right || rect.Right < Right) {
				// Overlaps x, could be [ <--- ] or <--[ --->]
				if (rect.Bottom < Top) return Top - rect.Bottom;
				else if (rect.Top < Bottom || rect.Bottom < Bottom) return 0;
				else return rect.Top - Bottom;
			}
			else { // ]--->
				if (rect.Bottom < Top) return rect.BottomLeftCorner.DistanceTo(TopRightCorner);
				else if (rect.Top < Bottom || rect.Bottom < Bottom)
					return rect.Left - Right;
				else return rect.TopLeftCorner.DistanceTo(BottomRightCorner);
			}
		}
		
		/// <summary>
		/// Uses the same branches as DistanceTo(Rect) without the square root. The two examples
		/// there give 4 and 18.
		/// </summary>
		public float DistanceSquaredTo(Rect rect) {
			if (rect.Right < Left) { // <---[ ]
				if (rect.Bottom < Top) return rect.BottomRightCorner.DistanceSquaredTo(TopLeftCorner);
				else if (rect.Top < Bottom || rect.Bottom < Bottom)
					return (Left - rect.Right) * (Left - rect.Right);
				else return rect.TopRightCorner.DistanceSquaredTo(BottomLeftCorner);
			}
			else if (rect.Left < Right || rect.Right < Right) {
				// Overlaps x, could be [ <--- ] or <--[ --->]
				if (rect.Bottom < Top) return (Top - rect.Bottom) * (Top - rect.Bottom);
				else if (rect.Top < Bottom || rect.Bottom < Bottom) return 0;
				else return (rect.Top - Bottom) * (rect.Top - Bottom);
			}
			else { // ]--->
				if (rect.Bottom < Top) return rect.BottomLeftCorner.DistanceSquaredTo(TopRightCorner);
				else if (rect.Top < Bottom || rect.Bottom < Bottom)
					return (rect.Left - Right) * (rect.Left - Right);
				else return rect.TopLeftCorner.DistanceSquaredTo(BottomRightCorner);
			}
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(RotRect rr) { return rr.DistanceTo(this); }
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(RotRect rr) { return rr.DistanceSquaredTo(this); }
		
		/// <summary>
		/// These comparisons are strict, so a rectangle whose Right equals x is not left of x.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsLeftOf(float x) { return Right < x; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsRightOf(float x) { return Left > x; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsAbove(float y) { return Bottom < y; }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsBelow(float y) { return Top > y; }
		
		/// <summary>
		/// Pushes every side outward by x horizontally and y vertically; negative amounts shrink
		/// the rectangle. Example: (0,0,10,10).Inflate(2,1) gives (-2,-1,14,12).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect Inflate(float x, float y) {
			return new Rect(X - x, Y - y, Width + x * 2f, Height + y * 2f);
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
		/// Flips a negative Width or Height into a positive one while covering the same area. X is
		/// reset to Right before Width is negated, so Right is still computed from the old Width.
		/// Example: X=10, Width=-4 gives X=6, Width=4.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect Regularize() {
			Rect r = this;
			if (r.Width < 0) {
				r.X = r.Right;
				r.Width = -r.Width;
			}
			if (r.Height < 0) {
				r.Y = r.Bottom;
				r.Height = -r.Height;
			}
			return r;
		}
		
		/// <summary>
		/// Clamps inclusively to Right and Bottom, unlike the half-open Contains. Example: (15,-2)
		/// against (0,0,10,10) becomes (10,0), a point that Contains(Vector2D) reports as outside.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D ClampPoint(Vector2D point) {
			if (point.X < Left) point.X = Left;
			else if (point.X > Right) point.X = Right;
			if (point.Y < Top) point.Y = Top;
			else if (point.Y > Bottom) point.Y = Bottom;
			return point;
		}
		
		/// <summary>
		/// The doubled braces in the format string produce literal braces, for example "{X=1, Y=2,
		/// Width=3, Height=4}".
		/// </summary>
		public override string ToString() {
			return string.Format("{{X={0}, Y={1}, Width={2}, Height={3}}}", X, Y, Width, Height);
		}
		
		/// <summary>
		/// Produces the same layout as ToString(), with the format applied to each of the four
		/// values.
		/// </summary>
		public string ToString(string format) {
			return "{X=" + X.ToString(format) + ", Y=" + Y.ToString(format) +
				", Width=" + Width.ToString(format) + ", Height=" + Height.ToString(format) + "}";
		}
		
		public string ToString(IFormatProvider provider) {
			return "{X=" + X.ToString(provider) + ", Y=" + Y.ToString(provider) +
				", Width=" + Width.ToString(provider) + ", Height=" + Height.ToString(provider) + "}";
		}
		
		public string ToString(string format, IFormatProvider provider) {
			return "{X=" + X.ToString(format, provider) + ", Y=" + Y.ToString(format, provider) +
				", Width=" + Width.ToString(format, provider) + ", Height=" + Height.ToString(format, provider) + "}";
		}
		
		// Serialization
		
		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(
			ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker
		) {
			// A list node receives the four values at paths "0" to "3". A group node keeps
			// whichever key layout it already holds, checked in the order XYWH, then LTRB, then
			// Location and Size. Any other group or node falls back to the serializer's general
			// write with WriteFlags.SkipSelfSerializer.
			if (node is OTListNode) {
				s.WriteToPath(node, "0", X);
				s.WriteToPath(node, "1", Y);
				s.WriteToPath(node, "2", Width);
				s.WriteToPath(node, "3", Height);
			}
			else if (node is OTGroupNode ogn) {
				if (ogn.Contains("X") && ogn.Contains("Y") && ogn.Contains("Width") && ogn.Contains("Height")) {
					s.Write(ogn["X"], X);
					s.Write(ogn["Y"], Y);
					s.Write(ogn["Width"], Width);
					s.Write(ogn["Height"], Height);
				}
				else if (ogn.Contains("Left") && ogn.Contains("Right") && ogn.Contains("Top") && ogn.Contains("Bottom")) {
					// In this layout the stored Right and Bottom are derived as X + Width and Y +
					// Height.
					s.Write(ogn["Left"], Left);
					s.Write(ogn["Right"], Right);
					s.Write(ogn["Top"], Top);
					s.Write(ogn["Bottom"], Bottom);
				}
				else if (ogn.Contains("Location") && ogn.Contains("Size")) {
					s.Write(ogn["Location"], Location);
					s.Write(ogn["Size"], Size);
				}
				else {
					s.Write(ogn, this, WriteFlags.SkipSelfSerializer);
				}
			}
			else {
				s.Write(node, this, WriteFlags.SkipSelfSerializer);
			}
		}
		
		void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(
			BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker
		) {
			// Writes four 4-byte floats, 16 bytes in all, in the order X, Y, Width, Height. The
			// binary ReadContentFrom reads them back in the same order.
			writer.Write(X);
			writer.Write(Y);
			writer.Write(Width);
			writer.Write(Height);
		}
		
		void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(
			ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker
		) {
			// Writes the same 16-byte layout into the node's data stream. The writer is disposed
			// once all four values are written.
			using (BinaryWriter wr = node.GetDataWriter()) {
				wr.Write(X);
				wr.Write(Y);
				wr.Write(Width);
				wr.Write(Height);
			}
		}
		
		/// <summary>
		/// Accepts the same group layouts, in the same priority, that WriteTo produces, plus the
		/// four-element list form. A group that matches no layout throws DeserializeException, and
		/// so does any node that is neither a group nor a list.
		/// </summary>
		void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(
			ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker
		) {
			if (source is OTGroupNode) {
				var node = (OTGroupNode)source;
				if (node.Contains("X") && node.Contains("Y") && node.Contains("Width") && node.Contains("Height")) {
					X = s.Read<float>(node["X"]);
					Y = s.Read<float>(node["Y"]);
					Width = s.Read<float>(node["Width"]);
					Height = s.Read<float>(node["Height"]);
				}
				else if (node.Contains("Left") && node.Contains("Right") && node.Contains("Top") && node.Contains("Bottom")) {
					X = Y = Width = Height = 0; // Clear out values because we use LTRB instead
					// Left is read before Right, so the Right setter computes Width from the X
					// that Left just set. Example: Left=2 and Right=7 give X=2, Width=5. Top and
					// Bottom work the same way.
					Left = s.Read<float>(node["Left"]);
					Right = s.Read<float>(node["Right"]);
					Top = s.Read<float>(node["Top"]);
					Bottom = s.Read<float>(node["Bottom"]);
				}
				else if (node.Contains("Location") && node.Contains("Size")) {
					X = Y = Width = Height = 0;
					// Location and Size between them set all four fields.
					Location = s.Read<Vector2D>(node["Location"]);
					Size = s.Read<Vector2D>(node["Size"]);
				}
				else {
					throw new DeserializeException("Unable to deserialize Rect from node at path \"" + source.PathWithFile + "\".");
				}
			}
			else if (source is OTListNode) {
				var node = (OTListNode)source;
				// List elements are read by position, so the order must match what WriteTo writes.
				X = s.Read<float>(node[0]);
				Y = s.Read<float>(node[1]);
				Width = s.Read<float>(node[2]);
				Height = s.Read<float>(node[3]);
			}
			else {
				throw new DeserializeException("Unable to read a Rect from node at path \"" + source.PathWithFile + "\".");
			}
		}
		
		void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker progressTracker) {
			// Reads the four floats in the order that WriteTo writes them. BinaryReader throws
			// EndOfStreamException if fewer than 16 bytes remain.
			X = source.ReadSingle();
			Y = source.ReadSingle();
			Width = source.ReadSingle();
			Height = source.ReadSingle();
		}
		
		void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker) {
			// Reads the same 16-byte layout from the node's data stream and disposes the reader
			// afterwards.
			using (BinaryReader br = source.GetDataReader()) {
				X = br.ReadSingle();
				Y = br.ReadSingle();
				Width = br.ReadSingle();
				Height = br.ReadSingle();
			}
		}
		
		// Static
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect CenteredOn(Vector2D point, Vector2D size) {
			// Example: point (10,10) with size (4,2) gives (8,9,4,2).
			return new Rect(point.X - (size.X/2.0f), point.Y - (size.Y/2.0f), size.X, size.Y);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect FromEdges(float left, float top, float right, float bottom) {
			return new Rect(left, top, right-left, bottom-top);
		}
		
		/// <summary>
		/// The min and max choice always gives a non-negative size, whatever order the points come
		/// in.
		/// </summary>
		public static Rect BoundPoints(Vector2D p1, Vector2D p2) {
			float left = Mathx.Min(p1.X, p2.X);
			float right = Mathx.Max(p1.X, p2.X);
			float top = Mathx.Min(p1.Y, p2.Y);
			float bottom = Mathx.Max(p1.Y, p2.Y);
			return FromEdges(left, top, right, bottom);
		}
		
		public static Rect BoundPoints(Vector2D p1, Vector2D p2, Vector2D p3) {
			float left   = Mathx.Min(Mathx.Min(p1.X, p2.X), p3.X);
			float right  = Mathx.Max(Mathx.Max(p1.X, p2.X), p3.X);
			float top    = Mathx.Min(Mathx.Min(p1.Y, p2.Y), p3.Y);
			float bottom = Mathx.Max(Mathx.Max(p1.Y, p2.Y), p3.Y);
			return FromEdges(left, top, right, bottom);
		}
		
		public static Rect BoundPoints(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4) {
			float left   = Mathx.Min(Mathx.Min(p1.X, p2.X), Mathx.Min(p3.X, p4.X));
			float right  = Mathx.Max(Mathx.Max(p1.X, p2.X), Mathx.Max(p3.X, p4.X));
			float top    = Mathx.Min(Mathx.Min(p1.Y, p2.Y), Mathx.Min(p3.Y, p4.Y));
			float bottom = Mathx.Max(Mathx.Max(p1.Y, p2.Y), Mathx.Max(p3.Y, p4.Y));
			return FromEdges(left, top, right, bottom);
		}
		
		public static Rect? BoundPoints(params Vector2D[] points) {
			// A null array throws; an empty array yields null through the enumerable overload.
			if (points == null) throw new ArgumentNullException("points");
			return BoundPoints((IEnumerable<Vector2D>)points);
		}
		
		public static Rect? BoundPoints(IEnumerable<Vector2D> points) {
			if (points == null) throw new ArgumentNullException("points");
			// The starting values are the opposite float extremes, so the first point replaces
			// them. resultset records whether any point arrived, so an empty sequence returns null
			// instead of a rectangle built from those extremes. A single point gives a zero-size
			// rectangle.
			float left   = float.MaxValue;
			float right  = float.MinValue;
			float top    = float.MaxValue;
			float bottom = float.MinValue;
			bool  resultset = false;
			
			foreach (Vector2D p in points) {
				resultset = true;
				left   = Mathx.Min(p.X, left);
				right  = Mathx.Max(p.X, right);
				top    = Mathx.Min(p.Y, top);
				bottom = Mathx.Max(p.Y, bottom);
			}
			
			return resultset ? (Rect?)FromEdges(left, top, right, bottom) : null;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect BoundRects(Rect r1, Rect r2) {
			return FromEdges(Mathx.Min(r1.Left, r2.Left),
							 Mathx.Min(r1.Top, r2.Top),
							 Mathx.Max(r1.Right, r2.Right),
							 Mathx.Max(r1.Bottom, r2.Bottom));
		}
		
		/// <summary>
		/// A null array reaches the enumerable overload still null, and that overload throws
		/// ArgumentNullException.
		/// </summary>
		public static Rect? BoundRects(params Rect[] rects) { return BoundRects((IEnumerable<Rect>)rects); }
		public static Rect? BoundRects(IEnumerable<Rect> rects) {
			if (rects == null) throw new ArgumentNullException("rects");
			// The first rectangle becomes the starting value, so an empty sequence returns null
			// and a single rectangle is returned as is.
			Rect? result = null;
			
			foreach (Rect r in rects) {
				if (!result.HasValue) result = r;
				else result = BoundRects(result.Value, r);
			}
			
			return result;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect Lerp(Rect from, Rect to, float t) {
			// t is clamped to the range 0 to 1, so the result never goes past either end. Example:
			// t=0.5 from (0,0,10,10) to (10,0,20,10) gives (5,0,15,10).
			t = Mathx.Min(Mathx.Max(t, 0.0f), 1.0f);
			return new Rect(
				from.X + ((to.X - from.X) * t),
				from.Y + ((to.Y - from.Y) * t),
				from.Width + ((to.Width - from.Width) * t),
				from.Height + ((to.Height - from.Height) * t)
			);
		}
		
		public static Rect EaseIn(Rect from, Rect to, float t) {
			// Each of the four components is eased on its own by Mathx.EaseIn, using the same t.
			return new Rect(
				Mathx.EaseIn(from.X, to.X, t),
				Mathx.EaseIn(from.Y, to.Y, t),
				Mathx.EaseIn(from.Width, to.Width, t),
				Mathx.EaseIn(from.Height, to.Height, t)
			);
		}
		
		public static Rect EaseOut(Rect from, Rect to, float t) {
			// Each component is eased on its own by Mathx.EaseOut, using the same t.
			return new Rect(
				Mathx.EaseOut(from.X, to.X, t),
				Mathx.EaseOut(from.Y, to.Y, t),
				Mathx.EaseOut(from.Width, to.Width, t),
				Mathx.EaseOut(from.Height, to.Height, t)
			);
		}
		
		public static Rect EaseInOut(Rect from, Rect to, float t) {
			// Each component is eased on its own by Mathx.EaseInOut, using the same t.
			return new Rect(
				Mathx.EaseInOut(from.X, to.X, t),
				Mathx.EaseInOut(from.Y, to.Y, t),
				Mathx.EaseInOut(from.Width, to.Width, t),
				Mathx.EaseInOut(from.Height, to.Height, t)
			);
		}
		
		// Operators

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(Rect a, Rect b) {
			// Compares with float ==, so a NaN field makes two rectangles unequal here even when
			// Equals(Rect) reports them equal.
			return a.X == b.X && a.Y == b.Y && a.Width == b.Width &&
					a.Height == b.Height;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(Rect a, Rect b) {
			// This is exactly the negation of ==.
			return a.X != b.X || a.Y != b.Y || a.Width != b.Width ||
					a.Height != b.Height;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator SC.Rectangle(Rect r) {
			// Each field is truncated toward zero on its own, so edges can shift. Example: X=1.7,
			// Width=2.6 gives X=1, Width=2, a right edge at 3 instead of 4.3.
			return new SC.Rectangle((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator SC.RectangleF(Rect r) {
			// The four float fields are copied as they are.
			return new SC.RectangleF(r.X, r.Y, r.Width, r.Height);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(SC.Rectangle r) {
			return new Rect(r.X, r.Y, r.Width, r.Height);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(SC.RectangleF r) {
			return new Rect(r.X, r.Y, r.Width, r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(IntRect r) {
			return new Rect(r.X, r.Y, r.Width, r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator IntRect(Rect r) {
			// Truncates each field toward zero, like the Rectangle conversion.
			return new IntRect((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator AABB(Rect r) {
			// Builds the AABB from this rectangle's center, width and height.
			return new AABB(r.Center, r.Width, r.Height);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(AABB aabb) {
			// Uses LowerBound as the location and the difference between the bounds as the size.
			return new Rect(aabb.LowerBound, aabb.UpperBound - aabb.LowerBound);
		}

		// IEditable Implementation

		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags) {
			// The editor always lays this rectangle out inline.
			return EditorFormFactor.Inline;
		}

		Object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags) {
			// A boolean GUI variable stored under the member's path remembers whether this
			// rectangle is edited as XYWH or as LTRB.
			QuickVar<bool> useLTRB = gui.GetVariable<bool>(curPath+".useLtrb");
			
			using (gui.ContextMenu(out ContextMenuRef contextMenu)) {
				bool ltrb = (bool)useLTRB;
				// Each radio item changes the mode only when the chosen item differs from the
				// current mode.
				if (gui.MenuToggleItem(ToggleButton.Style.Radio, "XYWH", !ltrb) && ltrb) useLTRB.Value = false;
				if (gui.MenuToggleItem(ToggleButton.Style.Radio, "LTRB",  ltrb) && !ltrb) useLTRB.Value = true;
			}
			// The whole region is made read-only according to the editor flags and carries the
			// mode context menu.
			using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, EditorHelpers.ReadOnly(flags), contextMenu, EditorHelpers.ContextMenuTooltip)) {
				// LTRB mode edits through the edge setters in the order Left, Top, Right, Bottom.
				// Changing Left or Top moves that edge while the opposite edge stays put. Example:
				// with Right=10, changing Left from 0 to 2 leaves Width=8.
				if (useLTRB.Value) {
					using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0,0))) {
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
							QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding(0,0))) {
							gui.Label("L:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							Left   = gui.SingleEditField(Left);
						}
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
							QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding(0,0))) {
							gui.Label("T:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							Top    = gui.SingleEditField(Top);
						}
					}
					using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0,0))) {
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
							QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding(0,0))) {
							gui.Label("R:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							Right  = gui.SingleEditField(Right);
						}
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
							QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding(0,0))) {
							gui.Label("B:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							Bottom = gui.SingleEditField(Bottom);
						}
					}
				}
				else {
					// XYWH mode edits the four fields directly by reference.
					using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0,0))) {
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
							QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding(0,0))) {
							gui.Label("X:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							gui.SingleEditField(ref X);
						}
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
							QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding(0,0))) {
							gui.Label("Y:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							gui.SingleEditField(ref Y);
						}
					}
					using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0,0))) {
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
							QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding(0,0))) {
							gui.Label("W:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							gui.SingleEditField(ref Width);
						}
						using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
							QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth(50f), QuickWidgetModifiers.WidgetPadding(0,0))) {
							gui.Label("H:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
							gui.SingleEditField(ref Height);
						}
					}
				}
			}
			// Returning this boxes a copy of the rectangle with the edits applied, and that copy
			// is the result passed back to the editor.
			return this;
		}
	}
}
