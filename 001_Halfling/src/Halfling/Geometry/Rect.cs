using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;
using Halfling.ObjectText;
using Halfling.PortableHashing;

namespace Halfling.Geometry
{
	/// <summary>
	/// A 2D rectangle shape using floating point math with width and height properties.
	/// </summary>
	/// <remarks>
	/// This is not a <see cref="Cell"/> and can represent rectangles that are not coordinate aligned.
	/// </remarks>
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	public partial struct Rect : IBounded2DShape, IEquatable<Rect>, IComparable, IComparable<Rect>, IObjectTextSerializable
	{
		/// <summary>
		/// A zero'd rectangle.
		/// </summary>
		public static readonly Rect Zero = default(Rect);

		/// <summary>
		/// The X position of the rectangle.
		/// </summary>
		[Serial]
		[PortableHash]
		public float X;
		/// <summary>
		/// The Y position of the rectangle.
		/// </summary>
		[Serial]
		[PortableHash]
		public float Y;
		/// <summary>
		/// The width dimension of the rectangle.
		/// </summary>
		[Serial]
		[PortableHash]
		public float Width;
		/// <summary>
		/// The height dimension of the rectangle.
		/// </summary>
		[Serial]
		[PortableHash]
		public float Height;

		/// <summary>
		/// Gets or sets the left edge of the rectangle.
		/// </summary>
		/// <value>The left edge of the rectangle.</value>
		public float Left
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return X;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				Width = Right - value;
				X = value;
			}
		}

		/// <summary>
		/// Gets or sets the right edge of the rectangle.
		/// </summary>
		/// <value>The right edge of the rectangle.</value>
		public float Right
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return X + Width;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				Width = value - X;
			}
		}

		/// <summary>
		/// Gets or sets the top edge of the rectangle.
		/// </summary>
		/// <value>The top edge of the rectangle.</value>
		public float Top
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return Y;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				Height = Bottom - value;
				Y = value;
			}
		}

		/// <summary>
		/// Gets or sets the bottom edge of the rectangle.
		/// </summary>
		/// <value>The bottom edge of the rectangle.</value>
		public float Bottom
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return Y + Height;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				Height = value - Y;
			}
		}

		/// <summary>
		/// Gets or sets the left-top edge of the rectangle.
		/// </summary>
		/// <value>The left-top edge of the rectangle.</value>
		public Vector2D Location
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Vector2D(X, Y);
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				X = value.X;
				Y = value.Y;
			}
		}

		/// <summary>
		/// Gets or sets the size of the rectangle.
		/// </summary>
		/// <value>The size.</value>
		public Vector2D Size
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Vector2D(Width, Height);
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				Width = value.X;
				Height = value.Y;
			}
		}

		/// <summary>
		/// Gets or sets the centerpoint of the rectangle.
		/// </summary>
		/// <value>The center.</value>
		public Vector2D Center
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Vector2D(X + Width / 2, Y + Height / 2);
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				X = value.X - Width / 2;
				Y = value.Y - Height / 2;
			}
		}

		/// <summary>
		/// Gets the area of the rect.
		/// </summary>
		/// <value>The area.</value>
		public float Area
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return Width * Height;
			}
		}

		/// <summary>
		/// Gets the total length of the perimeter of the rectangle.
		/// </summary>
		public float Perimeter
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return Width + Width + Height + Height;
			}
		}

		/// <summary>
		/// Whether or not the rectangle has a positive area.
		/// </summary>
		public bool IsPositive
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return Width >= 0 && Height >= 0;
			}
		}

		/// <summary>
		/// Gets the location of the rectangle's top-left corner.
		/// </summary>
		public Vector2D TopLeft
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Vector2D(Left, Top);
			}
		}

		/// <summary>
		/// Gets the location of the rectangle's top-right corner.
		/// </summary>
		public Vector2D TopRight
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Vector2D(Right, Top);
			}
		}

		/// <summary>
		/// Gets the location of the rectangle's bottom-left corner.
		/// </summary>
		public Vector2D BottomLeft
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Vector2D(Left, Bottom);
			}
		}

		/// <summary>
		/// Gets the location of the rectangle's bottom-right corner.
		/// </summary>
		public Vector2D BottomRight
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Vector2D(Right, Bottom);
			}
		}

		/// <summary>
		/// Gets the segment that lies across the rectangle's top edge.
		/// </summary>
		public Segment TopSegment
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Segment(TopLeft, TopRight);
			}
		}

		/// <summary>
		/// Gets the segment that lies across the rectangle's left edge.
		/// </summary>
		public Segment LeftSegment
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Segment(BottomLeft, TopLeft);
			}
		}

		/// <summary>
		/// Gets the segment that lies across the rectangle's right edge.
		/// </summary>
		public Segment RightSegment
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Segment(TopRight, BottomRight);
			}
		}

		/// <summary>
		/// Gets the segment that lies across the rectangle's bottom edge.
		/// </summary>
		public Segment BottomSegment
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Segment(BottomRight, BottomLeft);
			}
		}

		/// <summary>
		/// Gets the bounding circle of the rectangle.
		/// </summary>
		public Circle BoundingCircle
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return new Circle(Center, Center.DistanceTo(TopLeft));
			}
		}

		/// <summary>
		/// Gets the bounding rectangle.
		/// </summary>
		Rect IBounded2DShape.BoundingRect
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Halfling.Geometry.Rect"/> structure.
		/// </summary>
		/// <param name="x">The x position of the rectangle.</param>
		/// <param name="y">The y position of the rectangle.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Halfling.Geometry.Rect"/> structure.
		/// </summary>
		/// <param name="loc">The position of te rectangle.</param>
		/// <param name="size">The size of the rectangle.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect(Vector2D loc, Vector2D size)
		{
			X = loc.X;
			Y = loc.Y;
			Width = size.X;
			Height = size.Y;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Halfling.Geometry.Rect"/> structure.
		/// </summary>
		/// <param name="s">The serializer to read from.</param>
		/// <param name="node">The node to deserialized from.</param>
		[ObjectTextConstructor]
		public Rect(ObjectTextSerializer s, IOTNode node)
		{
			if (node is OTGroupNode single)
			{
				if (single.Contains("X") && single.Contains("Y") && single.Contains("Width") && single.Contains("Height"))
				{
					X = s.Read<float>(single["X"]);
					Y = s.Read<float>(single["Y"]);
					Width = s.Read<float>(single["Width"]);
					Height = s.Read<float>(single["Height"]);
				}
				else if (single.Contains("Left") && single.Contains("Right") && single.Contains("Top")
					&& single.Contains("Bottom"))
				{
					X = 0f;
					Y = 0f;
					Width = 0f;
					Height = 0f;

					Left = s.Read<float>(single["Left"]);
					Right = s.Read<float>(single["Right"]);
					Top = s.Read<float>(single["Top"]);
					Bottom = s.Read<float>(single["Bottom"]);
				}
				else if (single.Contains("Location") && single.Contains("Size"))
				{
					X = 0f;
					Y = 0f;
					Width = 0f;
					Height = 0f;

					Location = s.Read<Vector2D>(single["Location"]);
					Size = s.Read<Vector2D>(single["Size"]);
				}
				else
				{
					throw new DeserializeException(String.Format("Unable to deserialize Rect from node at path \"{0}\".",
						node.PathWithFile));
				}

				return;
			}

			if (node is OTListNode list)
			{
				X = s.Read<float>(list[0]);
				Y = s.Read<float>(list[1]);
				Width = s.Read<float>(list[2]);
				Height = s.Read<float>(list[3]);
				return;
			}

			throw new DeserializeException(String.Format("Unable to read a Rect from node at path \"{0}\".", node.PathWithFile));
		}

		/// <summary>
		/// Compares to see if two <see cref="Halfling.Geometry.Rect"/> instances are equal.
		/// </summary>
		/// <returns><c>true</c> if the two <see cref="Halfling.Geometry.Rect"/> instances are equal, <c>false</c> if not.</returns>
		/// <param name="obj">An object to compare with.</param>
		public override bool Equals(object obj)
		{
			return obj is Rect && Equals((Rect)obj);
		}

		/// <summary>
		/// Compares to see if this <see cref="Halfling.Geometry.Rect"/> is equal to another.
		/// </summary>
		/// <returns><c>true</c> if they are equal, <c>false</c> if not.</returns>
		/// <param name="r">An rectangle to compare with.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(Rect r)
		{
			return X == r.X && Y == r.Y && Width == r.Width && Height == r.Height;
		}

		int IComparable.CompareTo(object obj)
		{
			return CompareTo((Rect)obj);
		}

		/// <summary>
		/// Compares to see if one <see cref="Halfling.Geometry.Rect"/> is greater, less, or equal to this one.
		/// </summary>
		/// <param name="r">The object to compare with.</param>
		/// <returns>Greater than 0 if greater, less than 0 if less, 0 if equal.</returns>
		public int CompareTo(Rect r)
		{
			int res;

			res = X.CompareTo(r.X);
			if (res != 0)
				return res;

			res = Y.CompareTo(r.Y);
			if (res != 0)
				return res;

			res = Width.CompareTo(r.Width);
			if (res != 0)
				return res;

			res = Height.CompareTo(r.Height);
			if (res != 0)
				return res;

			return 0;
		}

		/// <summary>
		/// Generates a relatively unique hash for this rectangle.
		/// </summary>
		/// <returns>The hash code.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;

				hash = (hash * 23) + X.GetHashCode();
				hash = (hash * 23) + Y.GetHashCode();
				hash = (hash * 23) + Width.GetHashCode();
				hash = (hash * 23) + Height.GetHashCode();

				return hash;
			}
		}

		/// <summary>
		/// Determines whether this rectangle contains a specific shape.
		/// </summary>
		/// <param name="s">The shape to check for containment.</param>
		/// <returns><c>true</c> if the rectangle contains the shape, <c>false</c> if not.</returns>
		public bool Contains(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException(nameof(s));
			}

			if (s is Vector2D point)
			{
				return Contains(point);
			}

			if (s is Segment segment)
			{
				return Contains(segment);
			}

			if (s is Circle circle)
			{
				return Contains(circle);
			}

			if (s is Sector sector)
			{
				return Contains(sector);
			}

			if (s is Rect rect)
			{
				return Contains(rect);
			}

			if (s is Polygon poly)
			{
				return Contains(poly);
			}

			return false;
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> contains a specific point.
		/// </summary>
		/// <returns><c>true</c> if the rectangle contains the point, <c>false</c> if not.</returns>
		/// <param name="p">The point.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Vector2D p)
		{
			return p.X >= Left && p.X < Right && p.Y >= Top && p.Y < Bottom;
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> contains another rectangle.
		/// </summary>
		/// <returns><c>true</c> if the rectangle contains the other, <c>false</c> if not.</returns>
		/// <param name="r">The other rectangle.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Rect r)
		{
			return r.Left >= Left && r.Right <= Right && r.Top >= Top && r.Bottom <= Bottom;
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> contains a segment.
		/// </summary>
		/// <param name="segment">The segment.</param>
		/// <returns><c>true</c> if the rectangle contains the segment, <c>false</c> if not.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Segment segment)
		{
			return Contains(segment.Point1) && Contains(segment.Point2);
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> contains a circle.
		/// </summary>
		/// <param name="circle">The circle.</param>
		/// <returns><c>true</c> if the rectangle contains the circle, <c>false</c> if not.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Circle circle)
		{
			return circle.Center.X - circle.Radius >= Left && circle.Center.X + circle.Radius < Right &&
				circle.Center.Y - circle.Radius >= Top && circle.Center.Y + circle.Radius < Bottom;
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> contains a sector.
		/// </summary>
		/// <param name="sector">The sector.</param>
		/// <returns><c>true</c> if the rectangle contains the sector, <c>false</c> if not.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Sector sector)
		{
			return Contains(sector.BoundingRect);
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> contains a polygon.
		/// </summary>
		/// <param name="poly">The polygon.</param>
		/// <returns><c>true</c> if the rectangle contains the polygon, <c>false</c> if not.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Polygon poly)
		{
			if (poly == null)
				throw new ArgumentNullException(nameof(poly));

			return poly.Points.All(Contains);
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> intersects with a specific shape.
		/// </summary>
		/// <param name="s">The shape to check for an intersection.</param>
		/// <returns><c>true</c> if the rectangle intersects the shape, <c>false</c> if not.</returns>
		public bool IntersectsWith(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException(nameof(s));
			}

			if (s is Vector2D point)
			{
				return Contains(point);
			}

			if (s is Segment segment)
			{
				return IntersectsWith(segment);
			}

			if (s is Ray ray)
			{
				return IntersectsWith(ray);
			}

			if (s is Line line)
			{
				return IntersectsWith(line);
			}

			if (s is Circle circle)
			{
				return IntersectsWith(circle);
			}

			if (s is Sector sector)
			{
				return IntersectsWith(sector);
			}

			if (s is Rect rect)
			{
				return IntersectsWith(rect);
			}

			if (s is Polygon poly)
			{
				return IntersectsWith(poly);
			}

			return false;
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> intersects with a different rectangle.
		/// </summary>
		/// <param name="rect">The rectangle to test for an intersection.</param>
		/// <returns><c>true</c> if this rectangle intersects the other, <c>false</c> if not.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Rect rect)
		{
			return !(Right <= rect.Left || Left >= rect.Right || Bottom <= rect.Top || Top >= rect.Bottom);
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> intersects with a segment.
		/// </summary>
		/// <param name="segment">The segment to check for an intersection.</param>
		/// <returns><c>true</c> if this rectangle intersects the segment, <c>false</c> if not.</returns>
		public bool IntersectsWith(Segment segment)
		{
			bool intersect = (Contains(segment.Point1) || Contains(segment.Point2) || segment.IntersectsWith(TopSegment) ||
				segment.IntersectsWith(LeftSegment) || segment.IntersectsWith(RightSegment) || segment.IntersectsWith(BottomSegment));

			return intersect && IntersectsWith(segment.Line);
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> intersects with a ray.
		/// </summary>
		/// <param name="ray">The ray to check for an intersection.</param>
		/// <returns><c>true</c> if this rectangle intersects the ray, <c>false</c> if not.</returns>
		public bool IntersectsWith(Ray ray)
		{
			bool intersect = (Contains(ray.Point1) || ray.IntersectsWith(TopSegment) || ray.IntersectsWith(LeftSegment) ||
				ray.IntersectsWith(RightSegment) || ray.IntersectsWith(BottomSegment));

			return intersect && IntersectsWith(ray.Line);
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> intersects with a line.
		/// </summary>
		/// <param name="line">The line to check for an intersection.</param>
		/// <returns><c>true</c> if this rectangle intersects the line, <c>false</c> if not.</returns>
		public bool IntersectsWith(Line line)
		{
			return (line.IntersectsWith(TopSegment) || line.IntersectsWith(LeftSegment) ||
				line.IntersectsWith(RightSegment) || line.IntersectsWith(BottomSegment));
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> intersects with a circle.
		/// </summary>
		/// <param name="circle">The circle to check for an intersection.</param>
		/// <returns><c>true</c> if this rectangle intersects the circle, <c>false</c> if not.</returns>
		public bool IntersectsWith(Circle circle)
		{
			return (Contains(circle) || circle.Contains(this) || circle.IntersectsWith(TopSegment) ||
				circle.IntersectsWith(LeftSegment) || circle.IntersectsWith(RightSegment) || circle.IntersectsWith(BottomSegment));
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> intersects with a sector.
		/// </summary>
		/// <param name="sector">The sector to check for an intersection.</param>
		/// <returns><c>true</c> if this rectangle intersects the sector, <c>false</c> if not.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Sector sector)
		{
			return sector.IntersectsWith(this);
		}

		/// <summary>
		/// Determines whether this <see cref="Rect"/> intersects with a polygon.
		/// </summary>
		/// <param name="poly">The polygon to check for an intersection.</param>
		/// <returns><c>true</c> if this rectangle intersects the polygon, <c>false</c> if not.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IntersectsWith(Polygon poly)
		{
			if (poly == null)
				throw new ArgumentNullException(nameof(poly));

			return poly.IntersectsWith(this);
		}

		/// <summary>
		/// Finds the intersections between a specified shape and this <see cref="Halfling.Geometry.Rect"/>.
		/// </summary>
		/// <returns>A shape (of the same type as <paramref name="s"/>) that is the intersection between this rectangle and
		/// <paramref name="s"/>, or <c>null</c> if no intersection was found.</returns>
		/// <param name="s">The shape to check for an intersection.</param>
		public IShape FindIntersection(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException(nameof(s));
			}

			if (s is Vector2D point)
			{
				return IntersectsWith((IShape)point) ? s : null;
			}

			if (s is Segment segment)
			{
				return FindIntersection(segment);
			}

			if (s is Ray ray)
			{
				return FindIntersection(ray);
			}

			if (s is Line line)
			{
				return FindIntersection(line);
			}

			if (s is Rect rect)
			{
				return FindIntersection(rect);
			}

			throw new NotSupportedException("Intersection type not supported.");
		}

		/// <summary>
		/// Finds the intersections between another rectangle and this <see cref="Halfling.Geometry.Rect"/>.
		/// </summary>
		/// <returns>A rectanle that is the intersection between this and <paramref name="rect"/>, or null
		/// if no intersection was found.</returns>
		/// <param name="rect">The shape to check for an intersection.</param>
		public Rect? FindIntersection(Rect rect)
		{
			Rect inter = new Rect
			{
				Left = (Left >= rect.Left ? Left : rect.Left),
				Right = (Right <= rect.Right ? Right : rect.Right),
				Top = (Top >= rect.Top ? Top : rect.Top),
				Bottom = (Bottom <= rect.Bottom ? Bottom : rect.Bottom)
			};

			if (inter.Left > inter.Right || inter.Top > inter.Bottom)
			{
				return null;
			}

			return inter;
		}

		/// <summary>
		/// Finds the intersections between a line segment and this <see cref="Halfling.Geometry.Rect"/>.
		/// </summary>
		/// <returns>A line segment that lies between the intersections of this rect and <paramref name="segment"/>, or null
		/// if no intersection was found.</returns>
		/// <param name="segment">The segment to check for an intersection.</param>
		public Segment? FindIntersection(Segment segment)
		{
			Segment? line = FindIntersection(segment.Line);

			if (line != null)
			{
				if (line.Value == segment)
				{
					return segment;
				}

				if (Contains(segment.Point1))
				{
					if (Contains(segment.Point2))
					{
						return segment;
					}

					float maxDist = segment.LengthSquared;
					float d1a = segment.Point1.DistanceSquaredTo(line.Value.Point1);
					float d2a = segment.Point2.DistanceSquaredTo(line.Value.Point1);

					if (d1a <= maxDist && d2a <= maxDist)
					{
						return new Segment(segment.Point1, line.Value.Point1);
					}

					return new Segment(segment.Point1, line.Value.Point2);
				}

				if (Contains(segment.Point2))
				{
					float maxDist = segment.LengthSquared;
					float d1a = segment.Point1.DistanceSquaredTo(line.Value.Point1);
					float d2a = segment.Point2.DistanceSquaredTo(line.Value.Point1);

					if (d1a <= maxDist && d2a <= maxDist)
					{
						return new Segment(segment.Point2, line.Value.Point1);
					}

					return new Segment(segment.Point2, line.Value.Point2);
				}

				if (segment.IntersectsWith(TopSegment) || segment.IntersectsWith(LeftSegment) ||
					segment.IntersectsWith(RightSegment) || segment.IntersectsWith(BottomSegment))
				{
					return line;
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the intersections between a ray and this <see cref="Halfling.Geometry.Rect"/>.
		/// </summary>
		/// <returns>A line segment that lies between the intersections of this rectangle and <paramref name="ray"/>,
		/// or <c>null</c> if no intersection was found.</returns>
		/// <param name="ray">The ray to check for an intersection.</param>
		public Segment? FindIntersection(Ray ray)
		{
			Segment? line = FindIntersection(ray.Line);

			if (line != null)
			{
				if (Contains(ray.Point1))
				{
					float d1 = ray.Point2.DistanceSquaredTo(line.Value.Point1);
					float d2 = ray.Point2.DistanceSquaredTo(line.Value.Point2);

					if (d1 < d2)
					{
						return new Segment(ray.Point1, line.Value.Point1);
					}

					return new Segment(ray.Point1, line.Value.Point2);
				}

				if (ray.IntersectsWith(TopSegment) || ray.IntersectsWith(LeftSegment) ||
					ray.IntersectsWith(RightSegment) || ray.IntersectsWith(BottomSegment))
				{
					return line;
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the intersections between a line and this <see cref="Halfling.Geometry.Rect"/>.
		/// </summary>
		/// <returns>A line segment that lies between the intersections of this rectangle and <paramref name="line"/>,
		/// or <c>null</c> if no intersection was found.</returns>
		/// <param name="line">The line to check for an intersection.</param>
		public Segment? FindIntersection(Line line)
		{
			if (line.IsVertical)
			{
				if (line.Point1.X < Math.Min(Left, Right) || line.Point1.X > Math.Max(Left, Right))
					return null;

				return new Segment(new Vector2D(line.Point1.X, Top), new Vector2D(line.Point1.X, Bottom));
			}

			if (line.IsHorizontal)
			{
				if (line.Point1.Y < Math.Min(Top, Bottom) || line.Point1.Y > Math.Max(Top, Bottom))
					return null;

				return new Segment(new Vector2D(Left, line.Point1.Y), new Vector2D(Right, line.Point1.Y));
			}

			var p1 = line.FindIntersection(TopSegment);

			if (p1 != null)
			{
				var p2 = line.FindIntersection(LeftSegment);

				if (p2 != null)
				{
					return new Segment(p1.Value, p2.Value);
				}

				p2 = line.FindIntersection(RightSegment);

				if (p2 != null)
				{
					return new Segment(p1.Value, p2.Value);
				}

				p2 = line.FindIntersection(BottomSegment);

				if (p2 != null)
				{
					return new Segment(p1.Value, p2.Value);
				}
			}
			else
			{
				p1 = line.FindIntersection(LeftSegment);

				if (p1 != null)
				{
					var p2 = line.FindIntersection(RightSegment);

					if (p2 != null)
					{
						return new Segment(p1.Value, p2.Value);
					}

					p2 = line.FindIntersection(BottomSegment);

					if (p2 != null)
					{
						return new Segment(p1.Value, p2.Value);
					}
				}

				p1 = line.FindIntersection(RightSegment);

				if (p1 != null)
				{
					var p2 = line.FindIntersection(BottomSegment);

					if (p2 != null)
					{
						return new Segment(p1.Value, p2.Value);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the distance from this rectangle to another shape.
		/// </summary>
		/// <param name="s">The shape from which to find the distance from this rectangle.</param>
		/// <returns>The distance between this rectangle and the other shape, or 0 if they are touching or intersecting.</returns>
		public float DistanceTo(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException(nameof(s));
			}

			if (s is Vector2D point)
			{
				return DistanceTo(point);
			}

			if (s is Segment segment)
			{
				return DistanceTo(segment);
			}

			if (s is Ray ray)
			{
				return DistanceTo(ray);
			}

			if (s is Line line)
			{
				return DistanceTo(line);
			}

			if (s is Circle circle)
			{
				return DistanceTo(circle);
			}

			if (s is Sector sector)
			{
				return DistanceTo(sector);
			}

			if (s is Rect rect)
			{
				return DistanceTo(rect);
			}

			if (s is Polygon poly)
			{
				return DistanceTo(poly);
			}

			throw new NotSupportedException("DistanceTo type not supported.");
		}

		/// <summary>
		/// Gets the square of the distance from this rectangle to another shape.
		/// </summary>
		/// <param name="s">The shape from which to find the square distance from this rectangle.</param>
		/// <returns>The square of the distance between this rectangle and the other shape, or 0
		/// if they are touching or intersecting.</returns>
		public float DistanceSquaredTo(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException(nameof(s));
			}

			if (s is Vector2D point)
			{
				return DistanceSquaredTo(point);
			}

			if (s is Segment segment)
			{
				return DistanceSquaredTo(segment);
			}

			if (s is Ray ray)
			{
				return DistanceSquaredTo(ray);
			}

			if (s is Line line)
			{
				return DistanceSquaredTo(line);
			}

			if (s is Circle circle)
			{
				return DistanceSquaredTo(circle);
			}

			if (s is Sector sector)
			{
				return DistanceSquaredTo(sector);
			}

			if (s is Rect rect)
			{
				return DistanceSquaredTo(rect);
			}

			if (s is Polygon poly)
			{
				return DistanceSquaredTo(poly);
			}

			throw new NotSupportedException("DistanceToSquared type not supported.");
		}

		/// <summary>
		/// Gets the distance from this rectangle to a point.
		/// </summary>
		/// <param name="point">The point to find the distance from.</param>
		/// <returns>The distance between this rectangle and the other shape, or 0 if they are touching or intersecting.</returns>
		public float DistanceTo(Vector2D point)
		{
			if (point.X < Left)
			{
				if (point.Y < Top)
				{
					return point.DistanceTo(TopLeft);
				}
				else if (point.Y < Bottom)
				{
					return Left - point.X;
				}

				return point.DistanceTo(BottomLeft);
			}

			if (point.X < Right)
			{
				if (point.Y < Top)
				{
					return Top - point.Y;
				}

				if (point.Y < Bottom)
				{
					return 0;
				}

				return point.Y - Bottom;
			}

			if (point.Y < Top)
			{
				return point.DistanceTo(TopRight);
			}
			else if (point.Y < Bottom)
			{
				return point.X - Right;
			}

			return point.DistanceTo(BottomRight);
		}

		/// <summary>
		/// Gets the square of the distance from this rectangle to a point.
		/// </summary>
		/// <param name="point">The point to find the distance from.</param>
		/// <returns>The square of the distance between this rectangle and the other shape, or 0 if they
		/// are touching or intersecting.</returns>
		public float DistanceSquaredTo(Vector2D point)
		{
			if (point.X < Left)
			{
				if (point.Y < Top)
					return point.DistanceSquaredTo(TopLeft);

				if (point.Y < Bottom)
					return (Left - point.X) * (Left - point.X);

				return point.DistanceSquaredTo(BottomLeft);
			}

			if (point.X < Right)
			{
				if (point.Y < Top)
					return (Top - point.Y) * (Top - point.Y);

				if (point.Y < Bottom)
					return 0;

				return (point.Y - Bottom) * (point.Y - Bottom);
			}

			if (point.Y < Top)
				return point.DistanceSquaredTo(TopRight);
			if (point.Y < Bottom)
				return (point.X - Right) * (point.X - Right);

			return point.DistanceSquaredTo(BottomRight);
		}

		/// <summary>
		/// Gets the distance from this rectangle to a segment.
		/// </summary>
		/// <param name="seg">The segment to find the distance from.</param>
		/// <returns>The distance between this rectangle and the other shape, or 0 if they are touching or intersecting.</returns>
		public float DistanceTo(Segment seg)
		{
			if (Contains(seg.Point1) || Contains(seg.Point2))
				return 0;

			return Math.Min(
				Math.Min(seg.DistanceTo(TopSegment), seg.DistanceTo(LeftSegment)),
				Math.Min(seg.DistanceTo(RightSegment), seg.DistanceTo(BottomSegment))
			);
		}

		/// <summary>
		/// Gets the square of the distance from this rectangle to a segment.
		/// </summary>
		/// <param name="seg">The segment to find the distance from.</param>
		/// <returns>The square of the distance between this rectangle and the other shape, or
		/// 0 if they are touching or intersecting.</returns>
		public float DistanceSquaredTo(Segment seg)
		{
			if (Contains(seg.Point1) || Contains(seg.Point2))
				return 0;

			return Math.Min(
				Math.Min(seg.DistanceSquaredTo(TopSegment), seg.DistanceSquaredTo(LeftSegment)),
				Math.Min(seg.DistanceSquaredTo(RightSegment), seg.DistanceSquaredTo(BottomSegment))
			);
		}

		/// <summary>
		/// Gets the distance from this rectangle to a ray.
		/// </summary>
		/// <param name="ray">The ray to find the distance from.</param>
		/// <returns>The distance between this rectangle and the other shape, or 0 if they are touching
		/// or intersecting.</returns>
		public float DistanceTo(Ray ray)
		{
			if (Contains(ray.Point1) || Contains(ray.Point2))
				return 0;

			return Math.Min(
				Math.Min(ray.DistanceTo(TopSegment), ray.DistanceTo(LeftSegment)),
				Math.Min(ray.DistanceTo(RightSegment), ray.DistanceTo(BottomSegment))
			);
		}

		/// <summary>
		/// Gets the square of the distance from this rectangle to a ray.
		/// </summary>
		/// <param name="ray">The ray to find the distance from.</param>
		/// <returns>The square of the distance between this rectangle and the other shape, or
		/// 0 if they are touching or intersecting.</returns>
		public float DistanceSquaredTo(Ray ray)
		{
			if (Contains(ray.Point1) || Contains(ray.Point2))
				return 0;

			return Math.Min(
				Math.Min(ray.DistanceSquaredTo(TopSegment), ray.DistanceSquaredTo(LeftSegment)),
				Math.Min(ray.DistanceSquaredTo(RightSegment), ray.DistanceSquaredTo(BottomSegment))
			);
		}

		/// <summary>
		/// Gets the distance from this rectangle to a line.
		/// </summary>
		/// <param name="line">The line to find the distance from.</param>
		/// <returns>The distance between this rectangle and the other shape, or 0 if they are touching
		/// or intersecting.</returns>
		public float DistanceTo(Line line)
		{
			if (IntersectsWith(line))
				return 0;

			return Math.Min(
				Math.Min(line.DistanceTo(TopLeft), line.DistanceTo(TopRight)),
				Math.Min(line.DistanceTo(BottomLeft), line.DistanceTo(BottomRight))
			);
		}

		/// <summary>
		/// Gets the square of the distance from this rectangle to a line.
		/// </summary>
		/// <param name="line">The line to find the distance from.</param>
		/// <returns>The square of the distance between this rectangle and the other shape, or
		/// 0 if they are touching or intersecting.</returns>
		public float DistanceSquaredTo(Line line)
		{
			if (IntersectsWith(line))
				return 0;

			return Math.Min(
				Math.Min(line.DistanceSquaredTo(TopLeft), line.DistanceSquaredTo(TopRight)),
				Math.Min(line.DistanceSquaredTo(BottomLeft), line.DistanceSquaredTo(BottomRight))
			);
		}

		/// <summary>
		/// Gets the distance from this rectangle to a circle.
		/// </summary>
		/// <param name="circle">The circle to find the distance from.</param>
		/// <returns>The distance between this rectangle and the other shape, or 0 if they are touching
		/// or intersecting.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Circle circle)
		{
			return Math.Max(DistanceTo(circle.Center) - circle.Radius, 0);
		}

		/// <summary>
		/// Gets the square of the distance from this rectangle to a circle.
		/// </summary>
		/// <param name="circle">The circle to find the distance from.</param>
		/// <returns>The square of the distance between this rectangle and the other shape, or
		/// 0 if they are touching or intersecting.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Circle circle)
		{
			float dist = DistanceTo(circle);
			return dist * dist;
		}

		/// <summary>
		/// Gets the distance from this rectangle to a sector.
		/// </summary>
		/// <param name="sector">The sector to find the distance from.</param>
		/// <returns>The distance between this rectangle and the other shape, or 0 if they are touching
		/// or intersecting.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Sector sector)
		{
			return sector.DistanceTo(this);
		}

		/// <summary>
		/// Gets the square of the distance from this rectangle to a sector.
		/// </summary>
		/// <param name="sector">The sector to find the distance from.</param>
		/// <returns>The square of the distance between this rectangle and the other shape, or 0
		/// if they are touching or intersecting.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Sector sector)
		{
			return sector.DistanceSquaredTo(this);
		}

		/// <summary>
		/// Gets the distance from this rectangle to another rectangle.
		/// </summary>
		/// <param name="rect">The rectangle to find the distance from.</param>
		/// <returns>The distance between this rectangle and the other shape, or 0 if they are touching
		/// or intersecting.</returns>
		public float DistanceTo(Rect rect)
		{
			if (rect.Right < Left)
			{
				if (rect.Bottom < Top)
				{
					return rect.BottomRight.DistanceTo(TopLeft);
				}

				if (rect.Top < Bottom || rect.Bottom < Bottom)
				{
					return Left - rect.Right;
				}

				return rect.TopRight.DistanceTo(BottomLeft);
			}

			if (rect.Left < Right || rect.Right < Right)
			{
				if (rect.Bottom < Top)
				{
					return Top - rect.Bottom;
				}

				if (rect.Top < Bottom || rect.Bottom < Bottom)
				{
					return 0;
				}

				return rect.Top - Bottom;
			}

			if (rect.Bottom < Top)
			{
				return rect.BottomLeft.DistanceTo(TopRight);
			}

			if (rect.Top < Bottom || rect.Bottom < Bottom)
			{
				return rect.Left - Right;
			}

			return rect.TopLeft.DistanceTo(BottomRight);
		}

		/// <summary>
		/// Gets the square of the distance from this rectangle to another rectangle.
		/// </summary>
		/// <param name="rect">The rectangle to find the distance from.</param>
		/// <returns>The square of the distance between this rectangle and the other shape, or 0
		/// if they are touching or intersecting.</returns>
		public float DistanceSquaredTo(Rect rect)
		{
			if (rect.Right < Left)
			{
				if (rect.Bottom < Top)
				{
					return rect.BottomRight.DistanceSquaredTo(TopLeft);
				}

				if (rect.Top < Bottom || rect.Bottom < Bottom)
				{
					return (Left - rect.Right) * (Left - rect.Right);
				}

				return rect.TopRight.DistanceSquaredTo(BottomLeft);
			}

			if (rect.Left < Right || rect.Right < Right)
			{
				if (rect.Bottom < Top)
				{
					return (Top - rect.Bottom) * (Top - rect.Bottom);
				}

				if (rect.Top < Bottom || rect.Bottom < Bottom)
				{
					return 0;
				}

				return (rect.Top - Bottom) * (rect.Top - Bottom);
			}

			if (rect.Bottom < Top)
			{
				return rect.BottomLeft.DistanceSquaredTo(TopRight);
			}

			if (rect.Top < Bottom || rect.Bottom < Bottom)
			{
				return (rect.Left - Right) * (rect.Left - Right);
			}

			return rect.TopLeft.DistanceSquaredTo(BottomRight);
		}

		/// <summary>
		/// Gets the distance from this rectangle to a polygon.
		/// </summary>
		/// <param name="poly">The polygon to find the distance from.</param>
		/// <returns>The distance between this rectangle and the other shape, or 0 if they are touching
		/// or intersecting.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceTo(Polygon poly)
		{
			if (poly == null)
				throw new ArgumentNullException(nameof(poly));

			return poly.DistanceTo(this);
		}

		/// <summary>
		/// Gets the square of the distance from this rectangle to a polygon.
		/// </summary>
		/// <param name="poly">The polygon to find the distance from.</param>
		/// <returns>The square of the distance between this rectangle and the other shape, or 0
		/// if they are touching or intersecting.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float DistanceSquaredTo(Polygon poly)
		{
			if (poly == null)
				throw new ArgumentNullException(nameof(poly));

			return poly.DistanceSquaredTo(this);
		}

		/// <summary>
		/// Determines whether this rectangle is to the left of a certain x.
		/// </summary>
		/// <returns><c>true</c> if the rect is to the left of x, <c>false</c> otherwise.</returns>
		/// <param name="x">The x to test against.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsLeftOf(float x)
		{
			return Right < x;
		}

		/// <summary>
		/// Determines whether this rectangle is to the right of a certain x.
		/// </summary>
		/// <returns><c>true</c> if the rect is to the right of x, <c>false</c> otherwise.</returns>
		/// <param name="x">The x to test against.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsRightOf(float x)
		{
			return Left > x;
		}

		/// <summary>
		/// Determines whether this rectangle is above a certain y.
		/// </summary>
		/// <returns><c>true</c> if the rect is above y, <c>false</c> otherwise.</returns>
		/// <param name="y">The y to test against.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsAbove(float y)
		{
			return Bottom < y;
		}

		/// <summary>
		/// Determines whether this rectangle is below a certain y.
		/// </summary>
		/// <returns><c>true</c> if the rect is below y, <c>false</c> otherwise.</returns>
		/// <param name="y">The y to test against.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsBelow(float y)
		{
			return Top > y;
		}

		/// <summary>
		/// Returns a new rectangle that's blown up by a certain amount in the given axises.
		/// </summary>
		/// <param name="x">The amount to blow the rectangle out in the x axis.</param>
		/// <param name="y">The amount to blow the rectangle out in the y axis.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect Inflate(float x, float y)
		{
			return new Rect(X - x, Y - y, Width + x * 2.0f, Height + y * 2.0f);
		}

		/// <summary>
		/// Returns a new rectangle that's blown up by a certain amount in the given axises.
		/// </summary>
		/// <param name="s">The amount to blow the rectangle out in the axes.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect Inflate(Vector2D s)
		{
			return Inflate(s.X, s.Y);
		}

		/// <summary>
		/// Returns the union of this rectangle with another.
		/// </summary>
		/// <returns>A rectangle representing area that both rectangles together encompass.</returns>
		/// <param name="rect">The rectangle to union with.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect Union(Rect rect)
		{
			return new Rect
			{
				Left = Math.Min(Left, rect.Left),
				Right = Math.Max(Right, rect.Right),
				Top = Math.Min(Top, rect.Top),
				Bottom = Math.Max(Bottom, rect.Bottom)
			};
		}

		/// <summary>
		/// Returns an regularized version of this rectangle with no negative dimensions.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect Regularize()
		{
			Rect res = this;

			if (res.Width < 0)
			{
				res.X = res.Right;
				res.Width = -res.Width;
			}

			if (res.Height < 0)
			{
				res.Y = res.Bottom;
				res.Height = -res.Height;
			}

			return res;
		}

		/// <summary>
		/// Clamps a given point to this rectangle.
		/// </summary>
		/// <param name="point">The point to clamp.</param>
		/// <returns>The clamped value.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D ClampPoint(Vector2D point)
		{
			if (point.X < Left)
				point.X = Left;
			else if (point.X > Right)
				point.X = Right;

			if (point.Y < Top)
				point.Y = Top;
			else if (point.Y > Bottom)
				point.Y = Bottom;

			return point;
		}

		/// <summary>
		/// Turns this <see cref="Rect"/> into a <see cref="Polygon"/>.
		/// </summary>
		/// <returns>A quadrilaterial (4-sided) <see cref="Polygon"/> representing this rectangle.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Polygon ToPolygon()
		{
			return new Polygon(new[] { TopLeft, TopRight, BottomRight, BottomLeft });
		}

		/// <summary>
		/// Returns a string representation of the rectangle.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString()
		{
			return String.Format("{{X={0},Y={1},Width={2},Height={3}}}", X, Y, Width, Height);
		}

		/// <summary>
		/// Writes the data for this object to <paramref name="node"/>.
		/// </summary>
		/// <param name="s">The serializer to write from.</param>
		/// <param name="node">The node to write to.</param>
		/// <param name="progressTracker">The progress tracker for writing, if any.</param>
		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
		{
			if (node is OTListNode list)
			{
				s.Write(list, "0", X);
				s.Write(list, "1", Y);
				s.Write(list, "2", Width);
				s.Write(list, "3", Height);
			}
			else if (node is OTGroupNode group)
			{
				if (group.Contains("X") && group.Contains("Y") && group.Contains("Width") && group.Contains("Height"))
				{
					s.Write(group["X"], X);
					s.Write(group["Y"], Y);
					s.Write(group["Width"], Width);
					s.Write(group["Height"], Height);
				}
				else if (group.Contains("Left") && group.Contains("Right") && group.Contains("Top")
					&& group.Contains("Bottom"))
				{
					s.Write(group["Left"], Left);
					s.Write(group["Right"], Right);
					s.Write(group["Top"], Top);
					s.Write(group["Bottom"], Bottom);
				}
				else if (group.Contains("Location") && group.Contains("Size"))
				{
					s.Write(group["Location"], Location);
					s.Write(group["Size"], Size);
				}
				else
				{
					s.Write(group, this, WriteFlags.SkipSelfSerializer);
				}
			}
			else
			{
				s.Write(node, this, WriteFlags.SkipSelfSerializer);
			}
		}

		/// <summary>
		/// Constructs a rectangle centered on a position.
		/// </summary>
		/// <returns>A rectangle centered on the position.</returns>
		/// <param name="point">A point to become the rectangle's center.</param>
		/// <param name="size">A size for the rectangle.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect CenteredOn(Vector2D point, Vector2D size)
		{
			return new Rect(point.X - size.X / 2, point.Y - size.Y / 2, size.X, size.Y);
		}

		/// <summary>
		/// Constructs a rectangle using the edges of the rectangle for construction purposes.
		/// </summary>
		/// <param name="left">The left edge of the rectangle in worldspace.</param>
		/// <param name="top">The top edge of the rectangle in worldspace.</param>
		/// <param name="right">The right edge of the rectangle in worldspace.</param>
		/// <param name="bottom">The bottom edge of the rectangle easier in worldspace.</param>
		/// <returns>The rectangle created from the corner edges.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect FromEdges(float left, float top, float right, float bottom)
		{
			return new Rect
			{
				Left = left,
				Top = top,
				Right = right,
				Bottom = bottom
			};
		}

		/// <summary>
		/// Constructs a rectangle big enough to bound the specified points.
		/// </summary>
		/// <returns>The bounding rectangle.</returns>
		/// <param name="p1">The first point.</param>
		/// <param name="p2">The second point.</param>
		public static Rect BoundPoints(Vector2D p1, Vector2D p2)
		{
			float minX = Math.Min(p1.X, p2.X);
			float maxX = Math.Max(p1.X, p2.X);
			float minY = Math.Min(p1.Y, p2.Y);
			float maxY = Math.Max(p1.Y, p2.Y);
			return Rect.FromEdges(minX, minY, maxX, maxY);
		}

		/// <summary>
		/// Returns a new rectangle that boards all of the specified points.
		/// </summary>
		/// <returns>The new bounding rectangle.</returns>
		/// <param name="p1">The first point.</param>
		/// <param name="p2">The second point.</param>
		/// <param name="p3">THe third point.</param>
		public static Rect BoundPoints(Vector2D p1, Vector2D p2, Vector2D p3)
		{
			float minX = Math.Min(Math.Min(p1.X, p2.X), p3.X);
			float maxX = Math.Max(Math.Max(p1.X, p2.X), p3.X);
			float minY = Math.Min(Math.Min(p1.Y, p2.Y), p3.Y);
			float maxY = Math.Max(Math.Max(p1.Y, p2.Y), p3.Y);
			return Rect.FromEdges(minX, minY, maxX, maxY);
		}

		/// <summary>
		/// Returns a new rectangle that boards all of the specified points.
		/// </summary>
		/// <returns>The new bounding rectangle.</returns>
		/// <param name="p1">The first point.</param>
		/// <param name="p2">The second point.</param>
		/// <param name="p3">THe third point.</param>
		/// <param name="p4">The fourth point.</param>
		public static Rect BoundPoints(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4)
		{
			float minX = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
			float maxX = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
			float minY = Math.Min(Math.Min(p1.Y, p2.Y), Math.Min(p3.Y, p4.Y));
			float maxY = Math.Max(Math.Max(p1.Y, p2.Y), Math.Max(p3.Y, p4.Y));
			return Rect.FromEdges(minX, minY, maxX, maxY);
		}

		/// <summary>
		/// Returns a new rectangle that boards all of the specified points.
		/// </summary>
		/// <returns>The new bounding rectangle.</returns>
		/// <param name="points">The points to bound.</param>
		public static Rect BoundPoints(params Vector2D[] points)
		{
			if (points == null)
				throw new ArgumentNullException(nameof(points));

			return BoundPoints(points as IEnumerable<Vector2D>);
		}

		/// <summary>
		/// Returns a new rectangle that boards all of the specified points.
		/// </summary>
		/// <returns>The new bounding rectangle.</returns>
		/// <param name="points">The points to bound.</param>
		public static Rect BoundPoints(IEnumerable<Vector2D> points)
		{
			if (points == null)
				throw new ArgumentNullException(nameof(points));

			float minX = float.MaxValue;
			float maxX = float.MinValue;
			float minY = float.MaxValue;
			float maxY = float.MinValue;
			foreach (Vector2D p in points)
			{
				minX = Math.Min(p.X, minX);
				maxX = Math.Max(p.X, maxX);
				minY = Math.Min(p.Y, minY);
				maxY = Math.Max(p.Y, maxY);
			}
			return Rect.FromEdges(minX, minY, maxX, maxY);
		}

		/// <summary>
		/// Interpolates between two rectangles.
		/// </summary>
		/// <returns>The interpolated rectangle.</returns>
		/// <param name="from">The first rectangle.</param>
		/// <param name="to">The second rectangle.</param>
		/// <param name="t">A normalized number describing how close the interpolated rectangle is to <see cref="from"/> versus <see cref="to"/>.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect Lerp(Rect from, Rect to, float t)
		{
			t = Math.Min(Math.Max(t, 0), 1);
			return new Rect(
				from.X + (to.X - from.X) * t,
				from.Y + (to.Y - from.Y) * t,
				from.Width + (to.Width - from.Width) * t,
				from.Height + (to.Height - from.Height) * t
			);
		}

		/// <summary>
		/// Interpolates between two rectangles with an exponentionally ease in calculation.
		/// </summary>
		/// <returns>The interpolated rectangle.</returns>
		/// <param name="from">The first rectangle.</param>
		/// <param name="to">The second rectangle.</param>
		/// <param name="t">A normalized number describing how close the interpolated rectangle is to <see cref="from"/> versus <see cref="to"/>.</param>
		public static Rect EaseIn(Rect from, Rect to, float t)
		{
			return new Rect(
				Mathx.EaseIn(from.X, to.X, t),
				Mathx.EaseIn(from.Y, to.Y, t),
				Mathx.EaseIn(from.Width, to.Width, t),
				Mathx.EaseIn(from.Height, to.Height, t)
			);
		}

		/// <summary>
		/// Interpolates between two rectangles with an exponentionally ease out calculation.
		/// </summary>
		/// <returns>The interpolated rectangle.</returns>
		/// <param name="from">The first rectangle.</param>
		/// <param name="to">The second rectangle.</param>
		/// <param name="t">A normalized number describing how close the interpolated rectangle is to <see cref="from"/> versus <see cref="to"/>.</param>
		public static Rect EaseOut(Rect from, Rect to, float t)
		{
			return new Rect(
				Mathx.EaseOut(from.X, to.X, t),
				Mathx.EaseOut(from.Y, to.Y, t),
				Mathx.EaseOut(from.Width, to.Width, t),
				Mathx.EaseOut(from.Height, to.Height, t)
			);
		}

		/// <summary>
		/// Interpolates between two rectangles with an exponentionally ease in/out calculation.
		/// </summary>
		/// <returns>The interpolated rectangle.</returns>
		/// <param name="from">The first rectangle.</param>
		/// <param name="to">The second rectangle.</param>
		/// <param name="t">A normalized number describing how close the interpolated rectangle is to <see cref="from"/> versus <see cref="to"/>.</param>
		public static Rect EaseInOut(Rect from, Rect to, float t)
		{
			return new Rect(
				Mathx.EaseInOut(from.X, to.X, t),
				Mathx.EaseInOut(from.Y, to.Y, t),
				Mathx.EaseInOut(from.Width, to.Width, t),
				Mathx.EaseInOut(from.Height, to.Height, t)
			);
		}

		/// <summary>
		/// Compares two rectangle instances to see if they are equal.
		/// </summary>
		/// <param name="a">Rectangle a.</param>
		/// <param name="b">Rectangle b.</param>
		/// <returns><c>true</c> if they are equal, <c>false</c> otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(Rect a, Rect b)
		{
			return a.Equals(b);
		}

		/// <summary>
		/// Compares two rectangle instances to see if they are not equal.
		/// </summary>
		/// <param name="a">Rectangle a.</param>
		/// <param name="b">Rectangle b.</param>
		/// <returns><c>true</c> if they are not equal, <c>false</c> otherwise.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(Rect a, Rect b)
		{
			return !a.Equals(b);
		}

		/// <summary>
		/// Converts this rectangle to a <see cref="System.Drawing.Rectangle"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator System.Drawing.Rectangle(Rect r)
		{
			return new System.Drawing.Rectangle((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
		}

		/// <summary>
		/// Converts this rectangle to a <see cref="System.Drawing.RectangleF"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator System.Drawing.RectangleF(Rect r)
		{
			return new System.Drawing.RectangleF(r.X, r.Y, r.Width, r.Height);

		}

		/// <summary>
		/// Converts a <see cref="System.Drawing.Rectangle"/> to a <see cref="Rect"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(System.Drawing.Rectangle r)
		{
			return new Rect(r.X, r.Y, r.Width, r.Height);
		}

		/// <summary>
		/// Converts a <see cref="System.Drawing.RectangleF"/> to a <see cref="Rect"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(System.Drawing.RectangleF r)
		{
			return new Rect(r.X, r.Y, r.Width, r.Height);
		}

		/// <summary>
		/// Converts an <see cref="IntRect"/> into a <see cref="Rect"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(IntRect r)
		{
			return new Rect(r.X, r.Y, r.Width, r.Height);
		}

		/// <summary>
		/// Converts this rectangle to an <see cref="IntRect"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static explicit operator IntRect(Rect r)
		{
			return new IntRect((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
		}

		/// <summary>
		/// Converts this rectangle to a physics bounding box.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator FarseerPhysics.Collision.AABB(Rect r)
		{
			return new FarseerPhysics.Collision.AABB((Microsoft.Xna.Framework.Vector2)r.Center, r.Width, r.Height);
		}

		/// <summary>
		/// Converts a physics bounding box into a <see cref="Rect"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Rect(FarseerPhysics.Collision.AABB aabb)
		{
			return new Rect((Vector2D)aabb.LowerBound, (Vector2D)(aabb.UpperBound - aabb.LowerBound));
		}
	}
}
