#region Using Directives

using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;

using Halfling.Serialization;
using Halfling.PortableHashing;
using Halfling.Developer;
using Halfling.Developer.Editing;

#endregion

namespace Halfling.Geometry
{
    /// <summary>
    /// Represents a circle.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    [ReflectiveEditable(Explicit = true)]
    public partial struct Circle : IBounded2DShape, IEquatable<Circle>, IComparable, IComparable<Circle>
    {
        #region Static Fields
        /// <summary>
        /// Contains a circle at 0,0 with a 0 radius.
        /// </summary>
        public static readonly Circle Zero = new Circle(0, 0, 0);
        #endregion
        #region Annotated Fields
        /// <summary>
        /// Location of the circle.
        /// </summary>
        [Serial]
        [PortableHash]
        [Editable]
        public Vector2D Center;

        /// <summary>
        /// Radius of the circle.
        /// </summary>
        [Serial]
        [PortableHash]
        [Editable]
        public float Radius;
        #endregion

        #region Properties
        /// <summary>
        /// Returns the circle's area.
        /// </summary>
        public float Area
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Mathx.PIf * Radius * Radius; }
        }

        /// <summary>
        /// Returns the circle's perimeter.
        /// </summary>
        public float Perimeter
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Mathx.TwoPi * Radius; }
        }

        /// <summary>
        /// Returns the circle's bounding rectangle.
        /// </summary>
        public Rect BoundingRect
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new Rect { Width = Radius * 2, Height = Radius * 2, Center = Center }; }
        }

        /// <summary>
        /// Returns the circle's location.
        /// </summary>
        Vector2D IBounded2DShape.Center
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Center; }
        }
        #endregion

        #region (De)Constructors
        /// <summary>
        /// Initializes a new instance of the Circle type to the given center and radius.
        /// </summary>
        /// <param name="location"> Circle center. </param>
        /// <param name="radius"> Circle radius. </param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Circle(Vector2D location, float radius)
        {
            Center = location;
            Radius = radius;
        }

        /// <summary>
        /// Initializes a new instance of the Circle type to the given center and radius.
        /// </summary>
        /// <param name="x"> Circle center X component. </param>
        /// <param name="y"> Circle center Y component. </param>
        /// <param name="radius"> Circle radius. </param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Circle(float x, float y, float radius)
        {
            Center = new Vector2D(x, y);
            Radius = radius;
        }
        #endregion

        #region Methods
        #region Object
        /// <summary>
        /// Calculates if circle parameter is equal to this circle.
        /// </summary>
        /// <param name="obj"> Object to test. </param>
        /// <returns> True if both structs properties are equal </returns>
        public override bool Equals(object obj)
        {
            return obj is Circle && Equals((Circle)obj);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(Circle circle)
        {
            return Center == circle.Center && Radius == circle.Radius;
        }
        #endregion
        #region IComparable
        int IComparable.CompareTo(object obj)
        {
            return CompareTo((Circle)obj);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CompareTo(Circle circle)
        {
            int c = Center.CompareTo(circle.Center);
            if (c == 0)
                return Radius.CompareTo(circle.Radius);
            return c;
        }
        #endregion
        #region GetHashCode
        /// <summary>
        /// Calculates the hash code for this circle.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            int result = 17;

            result = result * 23 + Center.GetHashCode();
            result = result * 23 + Radius.GetHashCode();

            return result;
        }
        #endregion

        /// <summary>
        /// Tests whether this circle contains the given shape.
        /// </summary>
        /// <param name="s"> Shape to test for. </param>
        /// <returns> True if shape exists inside this circle. </returns>
        public bool Contains(IShape s)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            else if (s is Vector2D)
                return Contains((Vector2D)s);
            else if (s is Segment)
                return Contains((Segment)s);
            else if (s is Circle)
                return Contains((Circle)s);
            else if (s is Sector)
                return Contains((Sector)s);
            else if (s is Rect)
                return Contains((Rect)s);
            else if (s is Polygon)
                return Contains((Polygon)s);

            return false;
        }

        /// <summary>
        /// Tests whether this circle contains the given point.
        /// </summary>
        /// <param name="point"> Point to test. </param>
        /// <returns> True if point is contained by this circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Vector2D point)
        {
            return Center.DistanceSquaredTo(point) <= Radius * Radius;
        }

        /// <summary>
        /// Tests whether this circle contains the given segment.
        /// </summary>
        /// <param name="segment"> Segment to test. </param>
        /// <returns> True if segment is contained by this circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Segment segment)
        {
            return Contains(segment.Point1) && Contains(segment.Point2);
        }

        /// <summary>
        /// Tests whether this circle contains the given circle.
        /// </summary>
        /// <param name="circle"> Circle to test. </param>
        /// <returns> True if circle is contained by this circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Circle circle)
        {
            return Radius >= circle.Radius && Center.DistanceSquaredTo(circle.Center) <= (Radius - circle.Radius) * (Radius - circle.Radius);
        }

        /// <summary>
        /// Tests whether this circle contains the given sector.
        /// </summary>
        /// <param name="sector"> Sector to test. </param>
        /// <returns> True if sector is contained by this circle. </returns>
        public bool Contains(Sector sector)
        {
            if (Contains(sector.Circle))
                return true;

            Direction dir = Center.DirectionTo(sector.Circle.Center);
            if (sector.Arc.Contains(dir))
                return false;
            return Contains(sector.NearSegment) && Contains(sector.FarSegment);
        }

        /// <summary>
        /// Tests whether this circle contains the given rectangle.
        /// </summary>
        /// <param name="rect"> Rectangle to test. </param>
        /// <returns> True if rectangle is contained by this circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Rect rect)
        {
            return Contains(rect.TopLeft) && Contains(rect.TopRight) && Contains(rect.BottomLeft) && Contains(rect.BottomRight);
        }

        /// <summary>
        /// Tests whether this circle contains the given poly.
        /// </summary>
        /// <param name="poly"> Poly to test. </param>
        /// <returns> True if poly is contained by this circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Polygon poly)
        {
            if (poly == null)
                throw new ArgumentNullException("poly");
            return poly.Points.All(Contains);
        }

        /// <summary>
        /// Tests whether this circle intersects the given shape.
        /// </summary>
        /// <param name="s"> Shape to test. </param>
        /// <returns> True if shape intersects with this circle. </returns>
        public bool IntersectsWith(IShape s)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            else if (s is Vector2D)
                return Contains((Vector2D)s);
            else if (s is Segment)
                return IntersectsWith((Segment)s);
            else if (s is Ray)
                return IntersectsWith((Ray)s);
            else if (s is Line)
                return IntersectsWith((Line)s);
            else if (s is Circle)
                return IntersectsWith((Circle)s);
            else if (s is Sector)
                return IntersectsWith((Sector)s);
            else if (s is Rect)
                return IntersectsWith((Rect)s);
            else if (s is Polygon)
                return IntersectsWith((Polygon)s);
            return false;
        }

        /// <summary>
        /// Tests whether this circle intersects the given segment.
        /// </summary>
        /// <param name="segment"> Segment to test. </param>
        /// <returns> True if segment intersects this circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Segment segment)
        {
            return DistanceTo(segment) <= 0;
        }

        /// <summary>
        /// Tests whether this circle intersects the given ray.
        /// </summary>
        /// <param name="ray"> Ray to test. </param>
        /// <returns> True if ray intersects this circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Ray ray)
        {
            return DistanceTo(ray) <= 0;
        }

        /// <summary>
        /// Tests whether this circle intersects the given line.
        /// </summary>
        /// <param name="line"> Line to test. </param>
        /// <returns> True if line intersects this circle. </returns>
        public bool IntersectsWith(Line line)
        {
            Vector2D p1 = line.Point1;
            Vector2D p2 = line.Point2;
            Vector2D c = Center;
            float r = Radius;

            float a = (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);
            float b = 2 * ((p2.X - p1.X) * (p1.X - c.X) + (p2.Y - p1.Y) * (p1.Y - c.Y));
            float cc = c.X * c.X + c.Y * c.Y + p1.X * p1.X + p1.Y * p1.Y - 2 * (c.X * p1.X + c.Y * p1.Y) - r * r;
            float deter = b * b - 4 * a * cc;

            return deter >= 0;
        }

        /// <summary>
        /// Tests whether this circle intersects the given circle.
        /// </summary>
        /// <param name="circle"> Circle to test. </param>
        /// <returns> True if circle intersects this circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Circle circle)
        {
            return Center.DistanceSquaredTo(circle.Center) <= (Radius + circle.Radius) * (Radius + circle.Radius);
        }

        /// <summary>
        /// Tests whether this circle intersects the given shape.
        /// </summary>
        /// <param name="sector"> Sector to test. </param>
        /// <returns> True if sector intersects with this circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Sector sector)
        {
            return sector.IntersectsWith(this);
        }

        /// <summary>
        /// Tests whether this circle intersects the given rectangle.
        /// </summary>
        /// <param name="rect"> Rectangle to test. </param>
        /// <returns> True if rectangle intersects this circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Rect rect)
        {
            return rect.IntersectsWith(this);
        }

        /// <summary>
        /// Tests whether this circle intersects the given poly.
        /// </summary>
        /// <param name="poly"> Poly to test. </param>
        /// <returns> True if poly intersects this circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(Polygon poly)
        {
            if (poly == null)
                throw new ArgumentNullException("poly");
            return poly.IntersectsWith(this);
        }

        /// <summary>
        /// Finds the intersection(s) for this circle and the given shape.
        /// </summary>
        /// <param name="s"> The shape to test. </param>
        /// <returns> Shape representing intersection point or segment, or null if no intersection. </returns>
        public IShape FindIntersection(IShape s)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            else if (s is Vector2D)
                return IntersectsWith(s) ? s : null;
            else if (s is Segment)
                return FindIntersection((Segment)s);
            else if (s is Ray)
                return FindIntersection((Ray)s);
            else if (s is Line)
                return FindIntersection((Line)s);

            throw new NotSupportedException("Intersection type not supported.");
        }

        /// <summary>
        /// Finds the intersection(s) for this circle and the given segment.
        /// </summary>
        /// <param name="segment"> The segment to test. </param>
        /// <returns> Segment representing intersection, or null if no intersection. </returns>
        public Segment? FindIntersection(Segment segment)
        {
            if (DistanceTo(segment) <= 0)
            {
                Segment? i = FindIntersection(segment.Line);
                if (i != null)
                {
                    if (Contains(segment.Point1))
                    {
                        float lSq = segment.LengthSquared;
                        return segment.Point1.DistanceSquaredTo(i.Value.Point1) <= lSq && segment.Point2.DistanceSquaredTo(i.Value.Point1) <= lSq ? new Segment(segment.Point1, i.Value.Point1) : new Segment(segment.Point1, i.Value.Point2);
                    }
                    else if (Contains(segment.Point2))
                    {
                        float lSq = segment.LengthSquared;
                        return segment.Point1.DistanceSquaredTo(i.Value.Point1) <= lSq && segment.Point2.DistanceSquaredTo(i.Value.Point1) <= lSq ? new Segment(segment.Point2, i.Value.Point1) : new Segment(segment.Point2, i.Value.Point2);
                    }
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the intersection(s) for this circle and the given ray.
        /// </summary>
        /// <param name="ray"> The ray to test. </param>
        /// <returns> Segment representing intersection, or null if no intersection. </returns>
        public Segment? FindIntersection(Ray ray)
        {
            if (DistanceTo(ray) <= 0)
            {
                Segment? i = FindIntersection(ray.Line);
                if (i != null)
                {
                    if (Contains(ray.Point1))
                    {
                        float lSq = ray.Point1.DistanceSquaredTo(ray.Point2);
                        return i.Value.Point1.DistanceSquaredTo(ray.Point2) <= lSq || i.Value.Point1.DistanceSquaredTo(ray.Point2) <= i.Value.Point1.DistanceSquaredTo(ray.Point1) ? new Segment(ray.Point1, i.Value.Point1) : new Segment(ray.Point1, i.Value.Point2);
                    }
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the intersection(s) for this circle and the given line.
        /// </summary>
        /// <param name="line"> The line to test. </param>
        /// <returns> Segment representing intersection, or null if no intersection. </returns>
        public Segment? FindIntersection(Line line)
        {
            Vector2D p1 = line.Point1;
            Vector2D p2 = line.Point2;
            Vector2D c = Center;
            float r = Radius;

            //solution for hyperplane intersection
            float a = (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);
            float b = 2 * ((p2.X - p1.X) * (p1.X - c.X) + (p2.Y - p1.Y) * (p1.Y - c.Y));
            float cc = c.X * c.X + c.Y * c.Y + p1.X * p1.X + p1.Y * p1.Y - 2 * (c.X * p1.X + c.Y * p1.Y) - r * r;
            float deter = b * b - 4 * a * cc;

            if (deter < 0)
                return null;
            else if (deter == 0)
            {
                float u1 = -b / (2 * a);
                Vector2D intersection = p1 + u1 * (p2 - p1);

                return new Segment(intersection, intersection);
            }

            float u = (-b + (float)Math.Sqrt(deter)) / (2 * a);
            float u2 = (-b - (float)Math.Sqrt(deter)) / (2 * a);

            Vector2D int1 = p1 + u * (p2 - p1);
            Vector2D int2 = p1 + u2 * (p2 - p1);

            return new Segment(int1, int2);
        }

        /// <summary>
        /// Calculates the distance from this circle to the given shape.
        /// </summary>
        /// <param name="s"> Shape to test. </param>
        /// <returns> A distance value or 0 if overlapping. </returns>
        public float DistanceTo(IShape s)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            else if (s is Vector2D)
                return DistanceTo((Vector2D)s);
            else if (s is Segment)
                return DistanceTo((Segment)s);
            else if (s is Ray)
                return DistanceTo((Ray)s);
            else if (s is Line)
                return DistanceTo((Line)s);
            else if (s is Circle)
                return DistanceTo((Circle)s);
            else if (s is Sector)
                return DistanceTo((Sector)s);
            else if (s is Rect)
                return DistanceTo((Rect)s);
            else if (s is Polygon)
                return DistanceTo((Polygon)s);

            throw new NotSupportedException("DistanceTo type not supported.");
        }

        /// <summary>
        /// Calculates the distance from this circle to the given shape.
        /// </summary>
        /// <param name="s"> Shape to test. </param>
        /// <returns> A distance value or 0 if overlapping. </returns>
        public float DistanceSquaredTo(IShape s)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            else if (s is Vector2D)
                return DistanceSquaredTo((Vector2D)s);
            else if (s is Segment)
                return DistanceSquaredTo((Segment)s);
            else if (s is Ray)
                return DistanceSquaredTo((Ray)s);
            else if (s is Line)
                return DistanceSquaredTo((Line)s);
            else if (s is Circle)
                return DistanceSquaredTo((Circle)s);
            else if (s is Sector)
                return DistanceSquaredTo((Sector)s);
            else if (s is Rect)
                return DistanceSquaredTo((Rect)s);
            else if (s is Polygon)
                return DistanceSquaredTo((Polygon)s);

            throw new NotSupportedException("DistanceToSquared type not supported.");
        }

        /// <summary>
        /// Calculates the distance from this circle to the given point.
        /// </summary>
        /// <param name="point"> Point to use. </param>
        /// <returns> Distance from circle to point. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Vector2D point)
        {
            return Math.Max(Center.DistanceTo(point) - Radius, 0);
        }

        /// <summary>
        /// Calculates the squared distance from this circle to the given point.
        /// </summary>
        /// <param name="point"> Point to use. </param>
        /// <returns> Squared distance from circle to point. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Vector2D point)
        {
            float d = DistanceTo(point);
            return d * d;
        }

        /// <summary>
        /// Calculates the distance from this circle to the given segment.
        /// </summary>
        /// <param name="seg"> Segment. </param>
        /// <returns> Distance from circle to segment. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Segment seg)
        {
            return Math.Max(Center.DistanceTo(seg) - Radius, 0);
        }

        /// <summary>
        /// Calculates the squared distance from this circle to the given segment.
        /// </summary>
        /// <param name="seg"> Segment. </param>
        /// <returns> Squared distance from circle to segment. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Segment seg)
        {
            float d = DistanceTo(seg);
            return d * d;
        }

        /// <summary>
        /// Calculates the distance from this circle to the given ray.
        /// </summary>
        /// <param name="ray"> Ray. </param>
        /// <returns> Distance from circle to ray. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Ray ray)
        {
            return Math.Max(Center.DistanceTo(ray) - Radius, 0);
        }

        /// <summary>
        /// Calculates the squared distance from this circle to the given ray.
        /// </summary>
        /// <param name="ray"> Ray. </param>
        /// <returns> Squared distance from circle to ray. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Ray ray)
        {
            float d = DistanceTo(ray);
            return d * d;
        }

        /// <summary>
        /// Calculates the distance from this circle to the given line.
        /// </summary>
        /// <param name="line"> Line. </param>
        /// <returns> Distance from circle to line. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Line line)
        {
            return Math.Max(Center.DistanceTo(line) - Radius, 0);
        }

        /// <summary>
        /// Calculates the squared distance from this circle to the given line.
        /// </summary>
        /// <param name="line"> Line. </param>
        /// <returns> Squared distance from circle to line. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Line line)
        {
            float d = DistanceTo(line);
            return d * d;
        }

        /// <summary>
        /// Calculates the distance from this circle to the given circle.
        /// </summary>
        /// <param name="circle"> Circle. </param>
        /// <returns> Distance from circle to circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Circle circle)
        {
            return Math.Max(Center.DistanceTo(circle.Center) - Radius - circle.Radius, 0);
        }

        /// <summary>
        /// Calculates the squared distance from this circle to the given circle.
        /// </summary>
        /// <param name="circle"> Circle. </param>
        /// <returns> Squared distance from circle to circle. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Circle circle)
        {
            float d = DistanceTo(circle);
            return d * d;
        }

        /// <summary>
        /// Calculates the distance from this circle to the given sector.
        /// </summary>
        /// <param name="sector"> Sector. </param>
        /// <returns> Distance from circle to sector. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Sector sector)
        {
            return sector.DistanceTo(this);
        }

        /// <summary>
        /// Calculates the squared distance from this circle to the given sector.
        /// </summary>
        /// <param name="sector"> Sector. </param>
        /// <returns> Squared distance from circle to sector. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Sector sector)
        {
            return sector.DistanceSquaredTo(this);
        }

        /// <summary>
        /// Calculates the distance from this circle to the given rect.
        /// </summary>
        /// <param name="rect"> Rect. </param>
        /// <returns> Distance from circle to rect. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Rect rect)
        {
            return rect.DistanceTo(this);
        }

        /// <summary>
        /// Calculates the squared distance from this circle to the given rect.
        /// </summary>
        /// <param name="rect"> Rect. </param>
        /// <returns> Squared distance from circle to rect. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Rect rect)
        {
            return rect.DistanceSquaredTo(this);
        }

        /// <summary>
        /// Calculates the distance from this circle to the given poly.
        /// </summary>
        /// <param name="poly"> Poly. </param>
        /// <returns> Distance from circle to poly. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceTo(Polygon poly)
        {
            if (poly == null)
                throw new ArgumentNullException("poly");
            return poly.DistanceTo(this);
        }

        /// <summary>
        /// Calculates the squared distance from this circle to the given poly.
        /// </summary>
        /// <param name="poly"> Poly. </param>
        /// <returns> Squared distance from circle to poly. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float DistanceSquaredTo(Polygon poly)
        {
            if (poly == null)
                throw new ArgumentNullException("poly");
            return poly.DistanceSquaredTo(this);
        }

        /// <summary>
        /// Test if circle is left of X.
        /// </summary>
        /// <param name="x"> X value. </param>
        /// <returns> True if circle is left of X. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsLeftOf(float x)
        {
            return Center.X + Radius < x;
        }

        /// <summary>
        /// Test if circle is right of X.
        /// </summary>
        /// <param name="x"> X value. </param>
        /// <returns> True if circle is right of X. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsRightOf(float x)
        {
            return Center.X - Radius > x;
        }

        /// <summary>
        /// Test if circle is above Y.
        /// </summary>
        /// <param name="y"> Y value. </param>
        /// <returns> True if circle is above Y. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsAbove(float y)
        {
            return Center.Y + Radius < y;
        }

        /// <summary>
        /// Test if circle is below Y.
        /// </summary>
        /// <param name="y"> Y value. </param>
        /// <returns> True if circle is below Y. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsBelow(float y)
        {
            return Center.Y - Radius > y;
        }

        /// <summary>
        /// Finds a point on the circle into the given direction.
        /// </summary>
        /// <param name="radians"> Direction to use. </param>
        /// <returns> A vector representing point. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector2D FindPointAtDirection(float radians)
        {
            return Center + Vector2D.FromAngle(radians) * Radius;
        }

        /// <summary>
        /// Clamps the given point to this circle.
        /// </summary>
        /// <param name="point"> Point to clamp. </param>
        /// <returns> Clamped point. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector2D ClampPoint(Vector2D point)
        {
            return Contains(point) ? point : FindPointAtDirection((float)Center.DirectionTo(point));
        }

        /// <summary>
        /// Convert this circle to a string.
        /// </summary>
        /// <returns> A string representation. </returns>
        public override string ToString()
        {
            return string.Format("{{Center={0},Radius={1}}}", Center, Radius);
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Creates a circle from the given points.
        /// </summary>
        /// <param name="points"> Points used to create circle. </param>
        /// <returns> A circle including all points. </returns>
        public static Circle BoundPoints(params Vector2D[] points)
        {
            if (points == null)
                throw new ArgumentNullException("points");
            return BoundPoints((IEnumerable<Vector2D>)points);
        }

        /// <summary>
        /// Creates a circle from the given points.
        /// </summary>
        /// <param name="points"> Points used to create circle. </param>
        /// <returns> A circle including all points. </returns>
        public static Circle BoundPoints(IEnumerable<Vector2D> points)
        {
            if (points == null)
                throw new ArgumentNullException("points");

            Rect bounds = Rect.BoundPoints(points);

            Vector2D center = bounds.Center;
            float radSq = 0;
            foreach (Vector2D p in points)
            {
                float d = center.DistanceSquaredTo(p);
                if (d > radSq)
                    radSq = d;
            }

            return new Circle(center, (float)Math.Sqrt(radSq));
        }

        /// <summary>
        /// Performs a linear interpolation from one circle to another based off a given factor.
        /// </summary>
        /// <remarks>This method performs the linear interpolation based on the following formula.
        /// <code>start + (end - start) * amount</code>
        /// Passing amount a value of 0 will cause from to be returned; a value of 1 will cause to to be returned.
        /// </remarks>
        /// <param name="from">Source circle</param>
        /// <param name="to">Destination circle</param>
        /// <param name="t">Value between 0 and 1 indicating the weight of to.</param>
        /// <returns>Circle interpolated value.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Circle Lerp(Circle from, Circle to, float t)
        {
            t = Math.Min(Math.Max(t, 0), 1);
            return new Circle(from.Center.X + (to.Center.X - from.Center.X) * t, from.Center.Y + (to.Center.Y - from.Center.Y) * t, from.Radius + (to.Radius - from.Radius) * t);
        }

        /// <summary>
        /// Performs a ease-in from one circle to another based off a given factor and easing function.
        /// </summary>
        /// <param name="from">Source circle</param>
        /// <param name="to">Destination circle</param>
        /// <param name="t">Value between 0 and 1 indicating the weight of to.</param>
        /// <returns>Circle interpolated ease in value.</returns>
        public static Circle EaseIn(Circle from, Circle to, float t)
        {
            return new Circle(Vector2D.EaseIn(from.Center, to.Center, t), Mathx.EaseIn(from.Radius, to.Radius, t));
        }

        /// <summary>
        /// Performs a ease-out from one circle to another based off a given factor and easing function.
        /// </summary>
        /// <param name="from">Source circle</param>
        /// <param name="to">Destination circle</param>
        /// <param name="t">Value between 0 and 1 indicating the weight of to.</param>
        /// <returns>Circle interpolated ease out value.</returns>
        public static Circle EaseOut(Circle from, Circle to, float t)
        {
            return new Circle(Vector2D.EaseOut(from.Center, to.Center, t), Mathx.EaseOut(from.Radius, to.Radius, t));
        }

        /// <summary>
        /// Performs a ease-in-out from one circle to another based off a given factor and easing function.
        /// </summary>
        /// <param name="from">Source circle</param>
        /// <param name="to">Destination circle</param>
        /// <param name="t">Value between 0 and 1 indicating the weight of to.</param>
        /// <returns>Circle interpolated ease in out value.</returns>
        public static Circle EaseInOut(Circle from, Circle to, float t)
        {
            return new Circle(Vector2D.EaseInOut(from.Center, to.Center, t), Mathx.EaseInOut(from.Radius, to.Radius, t));
        }
        #endregion
        #region Operators
        /// <summary>
        /// Return if the given circles are equal.
        /// </summary>
        /// <param name="c1"> First circle to test. </param>
        /// <param name="c2"> Second circle to test. </param>
        /// <returns> Whether the circles are equal. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(Circle c1, Circle c2)
        {
            return c1.Equals(c2);
        }

        /// <summary>
        /// Return if the given circles are not equal.
        /// </summary>
        /// <param name="c1"> First circle to test. </param>
        /// <param name="c2"> Second circle to test. </param>
        /// <returns> Whether the circles are not equal. </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(Circle c1, Circle c2)
        {
            return !c1.Equals(c2);
        }
        #endregion
    }
}
