using System.Drawing;
using System.Numerics;
using System.Runtime.CompilerServices;
using System;
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;
using Halfling.Gui;
using Halfling.Gui.DOM;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System.IO;

namespace Halfling.Geometry
{
    /// <summary>
    /// Represents a rectangle that has a rotation attribute.
    /// </summary>
    [SerializeContent(Explicit = true)]
    public partial struct RotRect : IComparable, IBinarySerializable, IBaseContentDeserializable<BinarySerializer, BinaryReader>,
        IShape
    {
        /// <summary>
        /// Gets or sets this as a <c>Rect</c>.
        /// </summary>
        public Rect Rect
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new Rect(X, Y, Width, Height); }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { X = value.X; Y = value.Y; Width = value.Width; Height = value.Height; }
        }

        /// <summary>
        /// Gets or sets the X value of the left edge of this.
        /// </summary>
        public float Left
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return X; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                if (!value.Equals(X))
                {
                    Width = Right - value;
                    if (Rotation == Direction.Zero)
                        X = value;
                    else
                        Location += new Vector2D(value - X, 0.0f).RotateAroundOrigin(Rotation);
                }
            }
        }

        /// <summary>
        /// Gets or sets the X value of the right edge of this.
        /// </summary>
        public float Right
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return X + Width; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { Width = value - X; }
        }

        /// <summary>
        /// Gets or sets the Y value of the top edge of this.
        /// </summary>
        public float Top
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Y; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                if (!value.Equals(Y))
                {
                    Height = Bottom - value;
                    if (Rotation == Direction.Zero)
                        Y = value;
                    else
                        Location += new Vector2D(0.0f, value - Y).RotateAroundOrigin(Rotation);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Y value of the bottom edge of this.
        /// </summary>
        public float Bottom
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Y + Height; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { Height = value - Y; }
        }

        /// <summary>
        /// Gets or sets this as a <c>Vector2D</c> location.
        /// </summary>
        public Vector2D Location
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new Vector2D(X, Y); }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { X = value.X; Y = value.Y; }
        }

        /// <summary>
        /// Gets or sets this as a <c>Vector2D</c> size.
        /// </summary>
        public Vector2D Size
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new Vector2D(Width, Height); }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { Width = value.X; Height = value.Y; }
        }

        /// <summary>
        /// Gets or sets this as a <c>Vector2D</c> center.
        /// </summary>
        public Vector2D Center
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Rect.Center.RotateAround(Location, Rotation); }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { Location = value - (Size/2.0f).RotateAroundOrigin(Rotation); }
        }

        /// <summary>
        /// Gets the area of this rectangle.
        /// </summary>
        public float Area
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Width*Height; }
        }

        /// <summary>
        /// Gets the perimeter of this rectangle.
        /// </summary>
        public float Perimeter
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get {return Width*2 + Height*2;}
        }

        /// <summary>
        /// Checks to see that width and height are not negative.
        /// </summary>
        public bool IsPositive
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Width >= 0 && Height >= 0; }
        }

        /// <summary>
        /// True if this rectangle is at an angle.
        /// </summary>
        public bool IsRotated
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return (float)Rotation != 0.0f; }
        }

        /// <summary>
        /// The top left vertex of this rectangle.
        /// </summary>
        public Vector2D Corner1
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Location; }
        }

        /// <summary>
        /// The top right vertex of this rectangle.
        /// </summary>
        public Vector2D Corner2
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new Vector2D(Right, Top).RotateAround(Location, Rotation); }
        }

        /// <summary>
        /// The bottom left vertex of this rectangle.
        /// </summary>
        public Vector2D Corner3
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new Vector2D(Left, Bottom).RotateAround(Location, Rotation); }
        }

        /// <summary>
        /// The bottom right vertex of this rectangle.
        /// </summary>
        public Vector2D Corner4
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new Vector2D(Right, Bottom).RotateAround(Location, Rotation);}
        }

        /// <summary>
        /// Gets the top edge of this.
        /// </summary>
        public Segment Edge1
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new Segment(Corner1, Corner2); }
        }

        /// <summary>
        /// Gets the left edge of this.
        /// </summary>
        public Segment Edge2
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new Segment(Corner3, Corner1); }
        }

        /// <summary>
        /// Gets the right edge of this.
        /// </summary>
        public Segment Edge3
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                Vector2D corner1, corner2, corner3, corner4;
                GetCorners(out corner1, out corner2, out corner3, out corner4);
                return new Segment(corner2, corner4);
            }
        }

        /// <summary>
        /// Gets the bottom edge of this.
        /// </summary>
        public Segment Edge4
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                Vector2D corner1, corner2, corner3, corner4;
                GetCorners(out corner1, out corner2, out corner3, out corner4);
                return new Segment(corner3, corner4);
            }
        }

        /// <summary>
        /// The smallest circle that contains this rectangle.
        /// </summary>
        public Circle BoundingCircle
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new Circle(Center, Center.DistanceTo(Location)); }
        }

        /// <summary>
        /// The smallest non-rotated rectangle that would still contain this rectangle.
        /// </summary>
        public Rect BoundingRect
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                Vector2D corner1, corner2, corner3, corner4;
                GetCorners(out corner1, out corner2, out corner3, out corner4);
                return Rect.BoundPoints(corner1, corner2, corner3, corner4);
            }
        }

        /// <summary>
        /// Initializes a new RotatedRect.
        /// </summary>
        /// <param name="x">The left edge of the rect.</param>
        /// <param name="y">The top edge of the rect.</param>
        /// <param name="width">The width of the rect.</param>
        /// <param name="height">The height of the rect.</param>
        /// <param name="rot">The angle of the rect in radians.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RotRect(float x, float y, float width, float height, Direction rot)
        {
            X = x; Y = y; Width = width; Height = height; Rotation = rot;
        }

        /// <summary>
        /// Initializes a new RotatedRect.
        /// </summary>
        /// <param name="loc">The upper left corner of the rectangle.</param>
        /// <param name="size">The size of the rect.</param>
        /// <param name="rot">The angle of the rect in radians.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RotRect(Vector2D loc, Vector2D size, Direction rot)
        {
            X = loc.X; Y = loc.Y; Width = size.X; Height = size.Y; Rotation = rot;
        }

        /// <summary>
        /// Initializes a new RotatedRect.
        /// </summary>
        /// <param name="rect">The *non-rotated* rectangle.</param>
        /// <param name="rot">The angle of the rect in radians.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RotRect(Rect rect, Direction rot)
        {
            X = rect.X; Y = rect.Y; Width = rect.Width; Height = rect.Height; Rotation = rot;
        }

        public override bool Equals(object obj)
        {
            switch (obj)
            {
                case RotRect rr: return Equals(rr);
                case Rect r: return Equals(r);
            }
            return false;
        }

        public bool Equals(RotRect rr)
        {
            return X.Equals(rr.X) && Y.Equals(rr.Y) &&
                   Width.Equals(rr.Width) && Height.Equals(rr.Height) && Rotation.Equals(rr.Rotation);
        }

        public bool Equals(Rect r)
        {
            return Rotation.Equals(Direction.Zero) && X.Equals(r.X) && Y.Equals(r.Y) && Width.Equals(r.Width) && Height.Equals(r.Height);
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo((RotRect)obj);
        }

        /// <summary>
        /// Compares this rect to another one.
        /// </summary>
        /// <param name="r">The second RotatedRect that we're comparing to.</param>
        public int CompareTo(RotRect r)
        {
            int result = X.CompareTo(r.X);
            if (result != 0)
                return result;
            result = Y.CompareTo(r.Y);
            if (result != 0)
                return result;
            result = Width.CompareTo(r.Width);
            if (result != 0)
                return result;
            result = Height.CompareTo(r.Height);
            if (result != 0)
                return result;
            return Rotation.CompareTo(r.Rotation);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + X.GetHashCode();
            hash = hash * 23 + Y.GetHashCode();
            hash = hash * 23 + Width.GetHashCode();
            hash = hash * 23 + Height.GetHashCode();
            if (Rotation != Direction.Zero)
                hash = hash * 23 + Rotation.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Rotates this rectangle around a given point by radians.
        /// </summary>
        /// <param name="point">The point to rotate around.</param>
        /// <param name="radians">The number of radians to rotate by.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RotRect RotateAround(Vector2D point, float radians)
        {
            return new RotRect(Location.RotateAround(point, radians), Size, Rotation + radians);
        }
        // (I2DShape has no RotateAround:) IShape I2DShape.RotateAround(Vector2D point, float radians) { return RotateAround(point, radians);}

        /// <summary>
        /// Rotates this RotatedRect around its top left point by radians.
        /// </summary>
        /// <param name="radians">The number of radians to rotate by.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RotRect RotateAroundOrigin(float radians)
        {
            return new RotRect(Location.RotateAroundOrigin(radians), Size, Rotation + radians);
        }
        // (I2DShape has no RotateAroundOrigin:) IShape I2DShape.RotateAroundOrigin(float radians) { return RotateAroundOrigin(radians); }

        /// <summary>
        /// Rotates this RotatedRect around its center by radians.
        /// </summary>
        /// <param name="radians">The number of radians to rotate by.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RotRect RotateAroundCenter(float radians) { return RotateAround(Center, radians); }

        public bool Contains(IShape s) { return GeometryHelpers.Contains(this, s); }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Vector2D p) { return Rotation == Direction.Zero ? Rect.Contains(p) : Rect.Contains(p.RotateAround(Location, -Rotation)); }
        public bool Contains(Rect r)
        {
            if (Rotation == Direction.Zero)
                return Rect.Contains(r);
            else
            {
                RotRect r2 = r.RotateAround(Location, -Rotation);
                Vector2D c1, c2, c3, c4;
                r2.GetCorners(out c1, out c2, out c3, out c4);

                Rect rect = Rect;
                return rect.Contains(c1) && rect.Contains(c2) && rect.Contains(c3) && rect.Contains(c4);
            }
        }

        public bool Contains(RotRect rr)
        {
            if (Rotation == Direction.Zero)
                return Rect.Contains(rr);
            else
                return Rect.Contains(rr.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Segment segment)
        {
            return Rotation == Direction.Zero ? Rect.Contains(segment) : Rect.Contains(segment.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Circle circle)
        {
            return Rotation == Direction.Zero ? Rect.Contains(circle) : Rect.Contains(circle.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Sector sector)
        {
            return Rotation == Direction.Zero ? Rect.Contains(sector) : Rect.Contains(sector.RotateAround(Location, -Rotation));
        }

        bool IShapeMethods<Line>.Contains(Line line) { return false; }
        bool IShapeMethods<Ray>.Contains(Ray ray) { return false; }
        bool IShapeMethods<IShape>.ContainedBy(IShape s) { return GeometryHelpers.ContainedBy(this, s); }
        bool IShapeMethods<Circle>.ContainedBy(Circle circle) { return circle.Contains(this); }
        bool IShapeMethods<Line>.ContainedBy(Line line) { return line.Contains(this); }
        bool IShapeMethods<Ray>.ContainedBy(Ray ray) { return ray.Contains(this); }
        bool IShapeMethods<Rect>.ContainedBy(Rect rect) { return rect.Contains(this); }
        public bool ContainedBy(RotRect rr) { return rr.Contains(this); }
        bool IShapeMethods<Sector>.ContainedBy(Sector sector) { return sector.Contains(this); }
        bool IShapeMethods<Segment>.ContainedBy(Segment segment) { return segment.Contains(this); }
        bool IShapeMethods<Vector2D>.ContainedBy(Vector2D point) { return Width == 0.0f && Height == 0.0f && point == Location; }
        public bool IntersectsWith(IShape s) { return GeometryHelpers.IntersectsWith(this, s); }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Rect rect)
        {
            if (Rotation == Direction.Zero)
                return Rect.IntersectsWith(rect);

            if (Contains(rect))
                return true;

            Vector2D c1, c2, c3, c4;
            GetCorners(out c1, out c2, out c3, out c4);
            if (rect.Contains(c1) || rect.Contains(c2) || rect.Contains(c3) || rect.Contains(c4)) return true;

            return rect.IntersectsWith(new Segment(c1, c2)) ||
                   rect.IntersectsWith(new Segment(c1, c3)) ||
                   rect.IntersectsWith(new Segment(c2, c4)) ||
                   rect.IntersectsWith(new Segment(c3, c4));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(RotRect rr)
        {
            return Rotation == Direction.Zero ? rr.IntersectsWith(Rect) : Rect.IntersectsWith(rr.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Segment segment)
        {
            return Rotation == Direction.Zero ? Rect.IntersectsWith(segment) : Rect.IntersectsWith(segment.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Ray ray)
        {
            return Rotation == Direction.Zero ? Rect.IntersectsWith(ray) : Rect.IntersectsWith(ray.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Line line)
        {
            return Rotation == Direction.Zero ? Rect.IntersectsWith(line) : Rect.IntersectsWith(line.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Circle circle)
        {
            return Rotation == Direction.Zero ? Rect.IntersectsWith(circle) : Rect.IntersectsWith(circle.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Sector sector)
        {
            return Rotation == Direction.Zero ? Rect.IntersectsWith(sector) : Rect.IntersectsWith(sector.RotateAround(Location, -Rotation));
        }

        bool IShapeMethods<Vector2D>.IntersectsWith(Vector2D point) { return Contains(point); }

        IShape IShapeMethods<Circle>.FindIntersection(Circle s) { throw new NotSupportedException(); }
        IShape IShapeMethods<Rect>.FindIntersection(Rect s) { throw new NotSupportedException(); }
        IShape IShapeMethods<RotRect>.FindIntersection(RotRect s) { throw new NotSupportedException(); }
        IShape IShapeMethods<Sector>.FindIntersection(Sector s) { throw new NotSupportedException(); }
        public IShape FindIntersection(IShape s) { return GeometryHelpers.FindIntersection(this, s); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Segment? FindIntersection(Segment segment)
        {
            if (Rotation == Direction.Zero)
                return Rect.FindIntersection(segment);

            Segment? s = Rect.FindIntersection(segment.RotateAround(Location, -Rotation));
            if (s == null) return null;

            return s.Value.RotateAround(Location, Rotation);
        }
        IShape IShapeMethods<Segment>.FindIntersection(Segment s) { return FindIntersection(s); }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Segment? FindIntersection(Ray ray)
        {
            if (Rotation == Direction.Zero)
                return Rect.FindIntersection(ray);

            Segment? s = Rect.FindIntersection(ray.RotateAround(Location, -Rotation));
            if (s == null) return null;

            return s.Value.RotateAround(Location, Rotation);
        }
        IShape IShapeMethods<Ray>.FindIntersection(Ray s) { return FindIntersection(s); }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Segment? FindIntersection(Line line)
        {
            if (Rotation == Direction.Zero)
                return Rect.FindIntersection(line);

            Segment? s = Rect.FindIntersection(line.RotateAround(Location, -Rotation));
            if (s == null) return null;

            return s.Value.RotateAround(Location, Rotation);
        }
        IShape IShapeMethods<Line>.FindIntersection(Line s) { return FindIntersection(s); }

        IShape IShapeMethods<Vector2D>.FindIntersection(Vector2D point)
        {
            return !Contains(point) ? null : (IShape)point;
        }

        public float DistanceTo(IShape s) { return GeometryHelpers.DistanceTo(this, s); }
        public float DistanceSquaredTo(IShape s) { return GeometryHelpers.DistanceSquaredTo(this, s); }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Vector2D point)
        {
            return Rotation == Direction.Zero ? Rect.DistanceTo(point) : Rect.DistanceTo(point.RotateAround(Location, -Rotation));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Vector2D point)
        {
            return Rotation == Direction.Zero ? Rect.DistanceSquaredTo(point) : Rect.DistanceSquaredTo(point.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Segment seg)
        {
            return Rotation == Direction.Zero ? Rect.DistanceTo(seg) : Rect.DistanceTo(seg.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Segment seg)
        {
            return Rotation == Direction.Zero ? Rect.DistanceSquaredTo(seg) : Rect.DistanceSquaredTo(seg.RotateAround(Location, -Rotation));
        }

        public float DistanceTo(Ray ray)
        {
            return Rotation == Direction.Zero ? Rect.DistanceTo(ray) : Rect.DistanceTo(ray.RotateAround(Location, -Rotation));
        }

        public float DistanceSquaredTo(Ray ray)
        {
            return Rotation == Direction.Zero ? Rect.DistanceSquaredTo(ray) : Rect.DistanceSquaredTo(ray.RotateAround(Location, -Rotation));
        }

        public float DistanceTo(Line line)
        {
            return Rotation == Direction.Zero ? Rect.DistanceTo(line) : Rect.DistanceTo(line.RotateAround(Location, -Rotation));
        }

        public float DistanceSquaredTo(Line line)
        {
            return Rotation == Direction.Zero ? Rect.DistanceSquaredTo(line) : Rect.DistanceSquaredTo(line.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Circle circle)
        {
            return Rotation == Direction.Zero ? Rect.DistanceTo(circle) : Rect.DistanceTo(circle.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Circle circle)
        {
            return Rotation == Direction.Zero ? Rect.DistanceSquaredTo(circle) : Rect.DistanceSquaredTo(circle.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Sector sector)
        {
            return Rotation == Direction.Zero ? Rect.DistanceTo(sector) : Rect.DistanceTo(sector.RotateAround(Location, -Rotation));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Sector sector)
        {
            return Rotation == Direction.Zero ? Rect.DistanceSquaredTo(sector) : Rect.DistanceSquaredTo(sector.RotateAround(Location, -Rotation));
        }

        public float DistanceTo(Rect rect)
        {
            if (IntersectsWith(rect)) return 0.0f;

            Segment edge1, edge2, edge3, edge4;
            GetEdges(out edge1, out edge2, out edge3, out edge4);
            return Mathx.Min(
                    Mathx.Min(rect.DistanceTo(edge1), rect.DistanceTo(edge2)),
                    Mathx.Min(rect.DistanceTo(edge3), rect.DistanceTo(edge4)));
        }

        public float DistanceSquaredTo(Rect rect)
        {
            if (IntersectsWith(rect)) return 0.0f;

            Segment edge1, edge2, edge3, edge4;
            GetEdges(out edge1, out edge2, out edge3, out edge4);
            return Mathx.Min(
                    Mathx.Min(rect.DistanceSquaredTo(edge1), rect.DistanceSquaredTo(edge2)),
                    Mathx.Min(rect.DistanceSquaredTo(edge3), rect.DistanceSquaredTo(edge4)));
        }

        public float DistanceTo(RotRect rr)
        {
            if (IntersectsWith(rr)) return 0.0f;

            if (CompareTo(rr) <= 0)
            {
                Segment edge1, edge2, edge3, edge4;
                GetEdges(out edge1, out edge2, out edge3, out edge4);
                return Mathx.Min(
                        Mathx.Min(rr.DistanceTo(edge1), rr.DistanceTo(edge2)),
                        Mathx.Min(rr.DistanceTo(edge3), rr.DistanceTo(edge4)));
            }
            else
            {
                Segment edge1, edge2, edge3, edge4;
                rr.GetEdges(out edge1, out edge2, out edge3, out edge4);
                return Mathx.Min(
                        Mathx.Min(DistanceTo(edge1), DistanceTo(edge2)),
                        Mathx.Min(DistanceTo(edge3), DistanceTo(edge4)));
            }
        }

        public float DistanceSquaredTo(RotRect rr)
        {
            if (IntersectsWith(rr)) return 0.0f;

            if (CompareTo(rr) <= 0)
            {
                Segment edge1, edge2, edge3, edge4;
                GetEdges(out edge1, out edge2, out edge3, out edge4);
                return Mathx.Min(
                        Mathx.Min(rr.DistanceSquaredTo(edge1), rr.DistanceSquaredTo(edge2)),
                        Mathx.Min(rr.DistanceSquaredTo(edge3), rr.DistanceSquaredTo(edge4)));
            }
            else
            {
                Segment edge1, edge2, edge3, edge4;
                rr.GetEdges(out edge1, out edge2, out edge3, out edge4);
                return Mathx.Min(
                        Mathx.Min(DistanceSquaredTo(edge1), DistanceSquaredTo(edge2)),
                        Mathx.Min(DistanceSquaredTo(edge3), DistanceSquaredTo(edge4)));
            }
        }

        /// <summary>
        /// Checks to see if this rect is left of some value x on the X axis.
        /// </summary>
        /// <param name="x">The value on the X axis to check.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsLeftOf(float x)
        {
            Vector2D p1, p2, p3, p4;
            GetCorners(out p1, out p2, out p3, out p4);
            return p1.IsLeftOf(x) && p2.IsLeftOf(x) && p3.IsLeftOf(x) && p4.IsLeftOf(x);
        }

        /// <summary>
        /// Checks to see if this rect is right of some value x on the X axis.
        /// </summary>
        /// <param name="x">The value on the X axis to check.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsRightOf(float x)
        {
            Vector2D p1, p2, p3, p4;
            GetCorners(out p1, out p2, out p3, out p4);
            return p1.IsRightOf(x) && p2.IsRightOf(x) && p3.IsRightOf(x) && p4.IsRightOf(x);
        }

        /// <summary>
        /// Checks to see if this rect is above some value on the Y axis.
        /// </summary>
        /// <param name="y">The value to check.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsAbove(float y)
        {
            Vector2D p1, p2, p3, p4;
            GetCorners(out p1, out p2, out p3, out p4);
            return p1.IsAbove(y) && p2.IsAbove(y) && p3.IsAbove(y) && p4.IsAbove(y);
        }

        /// <summary>
        /// Checks to see if this rect is below some value on the Y axis.
        /// </summary>
        /// <param name="y">The value to check.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsBelow(float y)
        {
            Vector2D p1, p2, p3, p4;
            GetCorners(out p1, out p2, out p3, out p4);
            return p1.IsBelow(y) && p2.IsBelow(y) && p3.IsBelow(y) && p4.IsBelow(y);
        }

        /// <summary>
        /// Inflates this RotatedRect by x and y units, taking its angle into account. This scales the rect and thus may
        /// change the rect's location.
        /// </summary>
        /// <param name="x">The number of units to inflate by on the x axis.</param>
        /// <param name="y">The number of units to inflate by on the y axis.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RotRect Inflate(float x, float y)
        {
            RotRect r = this;
            r.Left -= x;
            r.Right += x;
            r.Top -= y;
            r.Bottom += y;
            return r;
        }

        /// <summary>
        /// Inflates this RotatedRect by s.X and s.Y units, taking its angle into account.
        /// This scales the rect and thus may change the rect's location.
        /// </summary>
        /// <param name="s">The number of units to inflate by on the x and y axes.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RotRect Inflate(Vector2D s)
        {
            return Inflate(s.X, s.Y);
        }

        /// <summary>
        /// Flips this RotatedRect such that it has a non-negative width and height by moving its X
        /// and Y coordinates and turning its width and height into their positive equivalents.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RotRect Regularize()
        {
            RotRect r = this;
            if (r.Width < 0)
            {
                float min = -r.Width;
                r.Left = r.Right;
                r.Width = min;
            }
            if (r.Height < 0)
            {
                float min = -r.Height;
                r.Top = r.Bottom;
                r.Height = min;
            }
            return r;
        }

        /// <summary>
        /// Returns the closest point on this RotatedRect to the given point.
        /// </summary>
        /// <param name="point">The point to measure this rectangle's distance to.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector2D ClampPoint(Vector2D point)
        {
            // Rotate our point around by negative radians to make the rotation 0, call the non-rotated
            // ClampPoint(), and then rotate it back.
            point = point.RotateAround(Location, -Rotation);
            point = Rect.ClampPoint(point);
            return point.RotateAround(Location, Rotation);
        }

        /// <summary>
        /// Gets the corners of this rectangle taking its angle into account.
        /// </summary>
        /// <param name="corner1">The first corner (top-left)</param>
        /// <param name="corner2">The second corner (top-right)</param>
        /// <param name="corner3">The third corner (bottom-left)</param>
        /// <param name="corner4">The fourth corner (bottom-right)</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void GetCorners(out Vector2D corner1, out Vector2D corner2, out Vector2D corner3, out Vector2D corner4)
        {
            corner1 = Location;
            float cos = Mathx.Cos(Rotation), sin = Mathx.Sin(Rotation);

            Vector2D r = new Vector2D(Right, Top) - corner1;
            corner2 = new Vector2D(r.X*cos - r.Y*sin, r.X*sin + r.Y*cos) + corner1;

            r = new Vector2D(Left, Bottom) - corner1;
            corner3 = new Vector2D(r.X*cos - r.Y*sin, r.X*sin + r.Y*cos) + corner1;

            r = new Vector2D(Right, Bottom) - corner1;
            corner4 = new Vector2D(r.X*cos - r.Y*sin, r.X*sin + r.Y*cos) + corner1;
        }

        /// <summary>
        /// Gets the edges of this rectangle taking its angle into account.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void GetEdges(out Segment edge1, out Segment edge2, out Segment edge3, out Segment edge4)
        {
            Vector2D corner1, corner2, corner3, corner4;
            GetCorners(out corner1, out corner2, out corner3, out corner4);

            edge1 = new Segment(corner1, corner2);
            edge2 = new Segment(corner1, corner3);
            edge3 = new Segment(corner2, corner4);
            edge4 = new Segment(corner3, corner4);
        }

        public override string ToString()
        {
            return string.Format("{{X={0},Y={1},Width={2},Height={3},Rotation={4}}}", X, Y, Width, Height, Rotation);
        }

        void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
        {
            if (node is OTListNode)
            {
                s.WriteToPath(node, "0", X);
                s.WriteToPath(node, "1", Y);
                s.WriteToPath(node, "2", Width);
                s.WriteToPath(node, "3", Height);
                s.WriteToPath(node, "4", Rotation);
            }
            else
            {
                s.Write(node, Rect);
                if (!Rotation.Equals(Direction.Zero) || node.ExistsAtPath("Rotation"))
                    s.WriteToPath(node, "Rotation", Rotation);
            }
        }

        void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer,
                                                                       ProgressTracker progressTracker)
        {
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Width);
            writer.Write(Height);
            writer.Write(Rotation);
        }

        void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node,
                                                                     ProgressTracker progressTracker)
        {
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write(X);
                writer.Write(Y);
                writer.Write(Width);
                writer.Write(Height);
                writer.Write(Rotation);
            }
        }

        void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source,
                                                                                   ProgressTracker progressTracker)
        {
            Rect r = s.Read<Rect>(source);
            X = r.X; Y = r.Y; Width = r.Width; Height = r.Height;

            if (source is OTGroupNode && source.ExistsAtPath("Rotation"))
                Rotation = s.ReadFromPath<Direction>(source, "Rotation");
            else if (source is OTListNode && source.ExistsAtPath("4"))
                Rotation = s.ReadFromPath<Direction>(source, "4");
            else
                Rotation = Direction.Zero;
        }

        void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source,
                                                                                         ProgressTracker progressTracker)
        {
            X = source.ReadSingle();
            Y = source.ReadSingle();
            Width = source.ReadSingle();
            Height = source.ReadSingle();
            Rotation = new Direction(source.ReadSingle());
        }

        void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source,
                                                                                      ProgressTracker progressTracker)
        {
            using (BinaryReader reader = source.GetDataReader())
            {
                X = reader.ReadSingle();
                Y = reader.ReadSingle();
                Width = reader.ReadSingle();
                Height = reader.ReadSingle();
                Rotation = new Direction(reader.ReadSingle());
            }
        }

        /// <summary>
        /// Creates a rectangle centered around a given point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="size">The desired size of the rectangle.</param>
        /// <param name="rot">The desired rotation of the rectangle.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RotRect CenteredOn(Vector2D point, Vector2D size, Direction rot)
        {
            Vector2D location = point - (size/2.0f).RotateAroundOrigin(rot);
            return new RotRect(location, size, rot);
        }

        /// <summary>
        /// Initializes a new RotatedRect from the edges of the rectangle.
        /// </summary>
        /// <param name="left">The left edge of the rect.</param>
        /// <param name="top">The top edge of the rect.</param>
        /// <param name="right">The right edge of the rect.</param>
        /// <param name="bottom">The bottom edge of the rect.</param>
        /// <param name="rot">The angle of the rect in radians.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RotRect FromEdges(float left, float top, float right, float bottom, Direction rot)
        {
            return new RotRect(left, top, right - left, bottom - top, rot);
        }

        /// <summary>
        /// Constructs a RotatedRect out of a Segment.
        /// </summary>
        /// <param name="segment">The Segment.</param>
        /// <param name="inflateTips">The amount to inflate by on the left and right tips of the segment.</param>
        /// <param name="inflateSides">The amount to inflate by on the top and bottom tips of the segment.</param>
        public static RotRect FromSegment(Segment segment, float inflateTips, float inflateSides)
        {
            Rect rect = new Rect(segment.Point1, new Vector2D(segment.Length, 0));
            rect = rect.Inflate(inflateTips, inflateSides);
            return rect.RotateAround(segment.Point1, segment.Point1.DirectionTo(segment.Point2));
        }

        /// <summary>
        /// Linearly interpolates from one value to another, clamping at the end values.
        /// </summary>
        /// <param name="from">The initial value.</param>
        /// <param name="to">The value to eventually approach.</param>
        /// <param name="t">A point in the range [0, 1] to check along the spline.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RotRect Lerp(RotRect from, RotRect to, float t)
        {
            t = Mathx.Min(Mathx.Max(t, 0.0f), 1.0f);
            return new RotRect(from.X + (to.X - from.X)*t, from.Y + (to.Y - from.Y)*t,
                               from.Width + (to.Width - from.Width)*t, from.Height + (to.Height - from.Height)*t,
                               Direction.Lerp(from.Rotation, to.Rotation, t));
        }

        public static RotRect EaseIn(RotRect from, RotRect to, float t)
        {
            return new RotRect(Mathx.EaseIn(from.X, to.X, t), Mathx.EaseIn(from.Y, to.Y, t),
                               Mathx.EaseIn(from.Width, to.Width, t), Mathx.EaseIn(from.Height, to.Height, t),
                               Direction.EaseIn(from.Rotation, to.Rotation, t));
        }

        public static RotRect EaseOut(RotRect from, RotRect to, float t)
        {
            return new RotRect(Mathx.EaseOut(from.X, to.X, t), Mathx.EaseOut(from.Y, to.Y, t),
                               Mathx.EaseOut(from.Width, to.Width, t), Mathx.EaseOut(from.Height, to.Height, t),
                               Direction.EaseOut(from.Rotation, to.Rotation, t));
        }

        public static RotRect EaseInOut(RotRect from, RotRect to, float t)
        {
            return new RotRect(Mathx.EaseInOut(from.X, to.X, t), Mathx.EaseInOut(from.Y, to.Y, t),
                               Mathx.EaseInOut(from.Width, to.Width, t), Mathx.EaseInOut(from.Height, to.Height, t),
                               Direction.EaseInOut(from.Rotation, to.Rotation, t));
        }
        #region Boolean Operators

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(RotRect a, RotRect b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height && a.Rotation == b.Rotation;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(RotRect a, RotRect b)
        {
            return a.X != b.X || a.Y != b.Y || a.Width != b.Width || a.Height != b.Height || a.Rotation != b.Rotation;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(RotRect a, Rect b)
        {
            return a.Rotation == Direction.Zero && a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(RotRect a, Rect b)
        {
            return a.Rotation != Direction.Zero || a.X != b.X || a.Y != b.Y || a.Width != b.Width || a.Height != b.Height;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(Rect a, RotRect b)
        {
            return a.Equals(b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(Rect a, RotRect b)
        {
            return !a.Equals(b);
        }
        #endregion

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator RotRect(Rect rect) { return new RotRect(rect, Direction.Zero); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator RotRect(IntRect rect) { return new RotRect((Rect)rect, Direction.Zero); }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator Rect(RotRect rr) { return rr.Rect; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator IntRect(RotRect rr) { return (IntRect)rr.Rect; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator Rectangle(RotRect r)
        {
            return new Rectangle((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator RectangleF(RotRect r)
        {
            return new RectangleF(r.X, r.Y, r.Width, r.Height);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator RotRect(Rectangle r)
        {
            return new RotRect(r.X, r.Y, r.Width, r.Height, Direction.Zero);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator RotRect(RectangleF r)
        {
            return new RotRect(r.X, r.Y, r.Width, r.Height, Direction.Zero);
        }

    }
}
