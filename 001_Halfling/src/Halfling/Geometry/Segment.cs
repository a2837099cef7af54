using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Halfling.Serialization;
using Halfling.Developer.Editing;
using Halfling.PortableHashing;

namespace Halfling.Geometry
{
  /// <summary>
  /// Represents a line-segment using 2 points.
  /// </summary>
  [ReflectiveEditable(Explicit = true)]
  [ReflectivePortableHashable]
  [ReflectiveSerializable(Explicit = true)]
  public partial struct Segment : IBounded2DShape, IEquatable<Segment>, IComparable, IComparable<Segment>
  {
    /// <summary>
    /// Empty Segment.
    /// </summary>
    public static readonly Segment Zero = new Segment(Vector2D.Zero, Vector2D.Zero);

    /// <summary>
    /// First point for this Segment.
    /// </summary>
    [Serial]
    [PortableHash]
    [Editable]
    public Vector2D Point1;

    /// <summary>
    /// Second point for this Segment.
    /// </summary>
    [Serial]
    [PortableHash]
    [Editable]
    public Vector2D Point2;

    /// <summary>
    /// Line-equation of this Segment.
    /// </summary>
    public Line Line
    {

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return new Line(Point1, Point2); }
    }

    /// <summary>
    /// Length of this Segment.
    /// </summary>
    public float Length
    {

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return Point1.DistanceTo(Point2); }
    }

    /// <summary>
    /// Squared Length of this Segment.
    /// </summary>
    public float LengthSquared
    {

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return Point1.DistanceSquaredTo(Point2); }
    }

    /// <summary>
    /// Determines if the given segment is a valid geometric representative of a segment.
    /// </summary>
    public bool IsValid
    {

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return Point1 != Point2; }
    }

    /// <summary>
    /// Determines if this Segment is vertical.
    /// </summary>
    public bool IsVertical
    {

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return Point1.X == Point2.X; }
    }

    /// <summary>
    /// Determines if this Segment is horizontal.
    /// </summary>
    public bool IsHorizontal
    {

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return Point1.Y == Point2.Y; }
    }

    /// <summary>
    /// Returns the center of this Segment.
    /// </summary>
    public Vector2D Center
    {

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return (Point1 + Point2) / 2; }
    }

    /// <summary>
    /// Rectangle BoundingBox of this Segment.
    /// </summary>
    public Rect BoundingRect
    {
      get
      {
        var rect = new Rect();

        if (Point1.X <= Point2.X)
        {
          rect.Left = Point1.X;
          rect.Right = Point2.X;
        }
        else
        {
          rect.Left = Point2.X;
          rect.Right = Point1.X;
        }

        if (Point1.Y <= Point2.Y)
        {
          rect.Top = Point1.Y;
          rect.Bottom = Point2.Y;
        }
        else
        {
          rect.Top = Point2.Y;
          rect.Bottom = Point1.Y;
        }

        return rect;
      }
    }

    /// <summary>
    /// Circle that encloses this Segment.
    /// </summary>
    public Circle BoundingCircle
    {

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get
      {
        var actualLen = Length;
        return new Circle((Point1 + Point2) / 2, actualLen / 2);
      }
    }

    /// <summary>
    /// Constructs a new Segment from 2 Points.
    /// </summary>
    /// <param name="point1">First Point</param>
    /// <param name="point2">Second Point</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Segment(Vector2D point1, Vector2D point2)
    {
      Point1 = point1;
      Point2 = point2;
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>A hash code for the current object.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode()
    {
      var hash = 17;

      hash = hash * 23 + (Point1.GetHashCode() + Point2.GetHashCode());

      return hash;
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object  is equal to the current object; otherwise, false.
    /// </returns>
    /// <filterpriority>2</filterpriority>
    public override bool Equals(object obj)
    {
      return (obj is Segment) && Equals((Segment)obj);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="seg"></param>
    /// <returns>
    /// true if the specified object  is equal to the current object; otherwise, false.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(Segment seg)
    {
      return (Point1 == seg.Point1 && Point2 == seg.Point2) ||
             (Point1 == seg.Point2 && Point2 == seg.Point1);
    }

    /// <summary>
    /// Determines the sorting order of two objects.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns>
    /// Less than zero if the object precedes the current object in the sort order, 
    /// zero if the object occurs in the same position in the sort order 
    /// as the current object, or greater than zero if the object 
    /// follows the current object in the sort order.
    /// </returns>
    int IComparable.CompareTo(object obj)
    {
      return CompareTo((Segment)obj);
    }

    /// <summary>
    /// Determines the sorting order of two objects.
    /// </summary>
    /// <param name="seg"></param>
    /// <returns>
    /// Less than zero if the object precedes the current object in the sort order, 
    /// zero if the object occurs in the same position in the sort order 
    /// as the current object, or greater than zero if the object 
    /// follows the current object in the sort order.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int CompareTo(Segment seg)
    {
      var result = Point1.CompareTo(seg.Point1);

      if (result == 0)
      {
        return Point2.CompareTo(seg.Point2);
      }
      else
      {
        return result;
      }
    }

    /// <summary>
    /// Determines whether an IShape is contained within this Segment.
    /// </summary>
    /// <param name="s"></param>
    /// <returns>
    /// true if s is contained within this Segment, false otherwise.
    /// </returns>
    public bool Contains(IShape s)
    {
      if (s == null)
      {
        throw new ArgumentNullException("s");
      }

      if (s is Vector2D)
      {
        return Contains((Vector2D)s);
      }
      else if (s is Segment)
      {
        return Contains((Segment)s);
      }

      return false;
    }

    /// <summary>
    /// Determines whether the specified point is contained within this Segment.
    /// </summary>
    /// <param name="point"></param>
    /// <returns>
    /// true if the specified point is contained within this Segment, false otherwise.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Contains(Vector2D point)
    {
      var actualLen = LengthSquared;
      return this.Line.Contains(point) &&
             Point1.DistanceSquaredTo(point) <= actualLen &&
             Point2.DistanceSquaredTo(point) <= actualLen;
    }

    /// <summary>
    /// Determines whether the specified Segment is contained within this Segment.
    /// </summary>
    /// <param name="seg"></param>
    /// <returns>True if the specified Segment is contained within this Segment, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Contains(Segment seg)
    {
      return Contains(seg.Point1) && Contains(seg.Point2);
    }

    /// <summary>
    /// Determines whether this Segment intersects with an IShape.
    /// </summary>
    /// <param name="s"></param>
    /// <returns>True if this Segment intersects the specified IShape, false otherwise.</returns>
    public bool IntersectsWith(IShape s)
    {
      if (s == null)
      {
        throw new ArgumentNullException("s");
      }

      if (s is Vector2D)
      {
        return Contains((Vector2D)s);
      }
      else if (s is Segment)
      {
        return IntersectsWith((Segment)s);
      }
      else if (s is Ray)
      {
        return IntersectsWith((Ray)s);
      }
      else if (s is Line)
      {
        return IntersectsWith((Line)s);
      }
      else if (s is Circle)
      {
        return IntersectsWith((Circle)s);
      }
      else if (s is Sector)
      {
        return IntersectsWith((Sector)s);
      }
      else if (s is Rect)
      {
        return IntersectsWith((Rect)s);
      }
      else if (s is Polygon)
      {
        return IntersectsWith(s as Polygon);
      }

      return false;
    }

    /// <summary>
    /// Determines whether this Segment intersects with another Segment.
    /// </summary>
    /// <param name="segment"></param>
    /// <returns>True if this Segment intersects with the specified Segment, false otherwise.</returns>
    public bool IntersectsWith(Segment segment)
    {
      var p0 = segment.Point1;
      var p1 = segment.Point2;
      var p2 = Point1;
      var p3 = Point2;
      var s1_x = p1.X - p0.X;
      var s1_y = p1.Y - p0.Y;
      var s2_x = p3.X - p2.X;
      var s2_y = p3.Y - p2.Y;
      var den = (-s2_x * s1_y + s1_x * s2_y);

      if (den == 0)
      {
        return false; // Vectors are parallel
      }

      var s = (-s1_y * (p0.X - p2.X) + s1_x * (p0.Y - p2.Y)) / den;
      var t = (s2_x * (p0.Y - p2.Y) - s2_y * (p0.X - p2.X)) / den;

      return s > 0 && s < 1 && t > 0 && t < 1;
    }

    /// <summary>
    /// Determines whether this Segment intersects with a Ray.
    /// </summary>
    /// <param name="ray"></param>
    /// <returns>True if this Segment intersects with the specified Ray, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IntersectsWith(Ray ray)
    {
      return ray.IntersectsWith(this);
    }

    /// <summary>
    /// Determines whether this Segment intersects with a Line.
    /// </summary>
    /// <param name="line"></param>
    /// <returns>True if this Segment intersects with the specified Line, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IntersectsWith(Line line)
    {
      return line.IntersectsWith(this);
    }

    /// <summary>
    /// Determines whether this Segment intersects with a Circle.
    /// </summary>
    /// <param name="circle"></param>
    /// <returns>True if this Segment intersects with the specified Circle, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IntersectsWith(Circle circle)
    {
      return circle.IntersectsWith(this);
    }

    /// <summary>
    /// Determines whether this Segment intersects with a Sector.
    /// </summary>
    /// <param name="sector"></param>
    /// <returns>True if this Segment intersects with the specified Sector, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IntersectsWith(Sector sector)
    {
      return sector.IntersectsWith(this);
    }

    /// <summary>
    /// Determines whether this Segment intersects with a Rect.
    /// </summary>
    /// <param name="rect"></param>
    /// <returns>True if this Segment intersects with the specified Rect, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IntersectsWith(Rect rect)
    {
      return rect.IntersectsWith(this);
    }

    /// <summary>
    /// Determines whether this Segment intersects with a Polygon.
    /// </summary>
    /// <param name="poly"></param>
    /// <returns>True if this Segment intersects with the specified Polygon, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IntersectsWith(Polygon poly)
    {
      if (poly == null)
      {
        throw new ArgumentNullException("poly");
      }
      return poly.IntersectsWith(this);
    }

    /// <summary>
    /// Determines whether this Segment is parallel to another Segment.
    /// </summary>
    /// <param name="seg"></param>
    /// <returns>True if this Segment is parallel to the specified Segment, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsParallelTo(Segment seg)
    {
      return Line.IsParallelTo(seg.Line);
    }

    /// <summary>
    /// Determines whether this Segment is parallel to a Ray.
    /// </summary>
    /// <param name="ray"></param>
    /// <returns>True if this Segment is parallel to the specified Ray, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsParallelTo(Ray ray)
    {
      return Line.IsParallelTo(ray.Line);
    }

    /// <summary>
    /// Determines whether this Segment is parallel to a Line.
    /// </summary>
    /// <param name="line"></param>
    /// <returns>True if this Segment is parallel to the specified Line, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsParallelTo(Line line)
    {
      return Line.IsParallelTo(line);
    }

    /// <summary>
    /// Determines whether this Segment Coincides with another Segment.
    /// </summary>
    /// <param name="segment"></param>
    /// <returns>True if this Segment Coincides with the specified Segment, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CoincidesWith(Segment segment)
    {
      return (segment.Line.CoincidesWith(Line)) &&
             (Contains(segment.Point1) || Contains(segment.Point2) ||
              segment.Contains(Point1) || segment.Contains(Point2));
    }

    /// <summary>
    /// Determines whether this Segment Coincides with a Ray.
    /// </summary>
    /// <param name="ray"></param>
    /// <returns>True if this Segment Coincides with the specified Ray, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CoincidesWith(Ray ray)
    {
      return ray.CoincidesWith(this);
    }

    /// <summary>
    /// Determines whether this Segment Coincides with a Line.
    /// </summary>
    /// <param name="line"></param>
    /// <returns>True if this Segment Coincides with the specified Line, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CoincidesWith(Line line)
    {
      return line.CoincidesWith(Line);
    }

    /// <summary>
    /// Finds the intersection of this Segment with an IShape.
    /// </summary>
    /// <param name="s"></param>
    /// <returns>Intersection if this Segment intersects the specified IShape, 
    /// NULL otherwise.</returns>
    public IShape FindIntersection(IShape s)
    {
      if (s == null)
      {
        throw new ArgumentNullException("s");
      }

      if (s is Vector2D)
      {
        if (IntersectsWith(s))
        {
          return s;
        }

        return null;
      }
      else if (s is Segment)
      {
        if (CoincidesWith((Segment)s))
        {
          IShape part = new Ray(Point1, Point2).FindIntersection(s);
          return part == null ? null : new Ray(Point2, Point1).FindIntersection(part);
        }
        return FindIntersection((Segment)s);
      }
      else if (s is Ray)
      {
        return CoincidesWith((Ray)s) ? ((Ray)s).FindIntersection((IShape)this) : FindIntersection((Ray)s);
      }
      else if (s is Line)
      {
        return CoincidesWith((Line)s) ? (IShape)this : FindIntersection((Line)s);
      }
      else if (s is Circle)
      {
        return FindIntersection((Circle)s);
      }
      else if (s is Rect)
      {
        return FindIntersection((Rect)s);
      }

      throw new NotSupportedException("Intersection type not supported.");
    }

    /// <summary>
    /// Finds the intersection of this Segment with another Segment.
    /// </summary>
    /// <returns>Vector2D if this Segment intersects the specified Segment, null otherwise.</returns>
    public Vector2D? FindIntersection(Segment segment)
    {
      var p0 = segment.Point1;
      var p1 = segment.Point2;
      var p2 = Point1;
      var p3 = Point2;
      var p0_x = p0.X;
      var p1_x = p1.X;
      var p2_x = p2.X;
      var p3_x = p3.X;
      var p0_y = p0.Y;
      var p1_y = p1.Y;
      var p2_y = p2.Y;
      var p3_y = p3.Y;
      var s1_x = p1_x - p0_x;
      var s1_y = p1_y - p0_y;
      var s2_x = p3_x - p2_x;
      var s2_y = p3_y - p2_y;
      var den = (-s2_x * s1_y + s1_x * s2_y);

      if (den == 0)
      {
        return null; // Vectors are parallel
      }

      var s = (-s1_y * (p0_x - p2_x) + s1_x * (p0_y - p2_y)) / den;
      var t = (s2_x * (p0_y - p2_y) - s2_y * (p0_x - p2_x)) / den;

      // Collision detected
      if (s > 0 && s < 1 && t > 0 && t < 1)
      {
        return p0 + t * (p1 - p0);
      }

      return null; // No collision
    }

    /// <summary>
    /// Finds the intersection of this Segment with a Ray.
    /// </summary>
    /// <param name="ray"></param>
    /// <returns>Vector2D if this Segment intersects the specified Ray, null otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector2D? FindIntersection(Ray ray)
    {
      return ray.FindIntersection(this);
    }

    /// <summary>
    /// Finds the intersection of this Segment with a Line.
    /// </summary>
    /// <param name="line"></param>
    /// <returns>Vector2D if this Segment intersects the specified Line, null otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector2D? FindIntersection(Line line)
    {
      return line.FindIntersection(this);
    }

    /// <summary>
    /// Finds the intersection of this Segment with a Circle.
    /// </summary>
    /// <param name="circle"></param>
    /// <returns>Segment if this Segment intersects the specified Circle, 
    /// null otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Segment? FindIntersection(Circle circle)
    {
      return circle.FindIntersection(this);
    }

    /// <summary>
    /// Finds the intersection of this Segment with a Rect.
    /// </summary>
    /// <param name="rect"></param>
    /// <returns>Segment if this Segment intersects the specified Rect, null otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Segment? FindIntersection(Rect rect)
    {
      return rect.FindIntersection(this);
    }

    /// <summary>
    /// Returns the shortest distance between this Segment and an IShape.
    /// </summary>
    /// <param name="s"></param>
    /// <returns>Distance to the specified IShape</returns>
    public float DistanceTo(IShape s)
    {
      if (s == null)
      {
        throw new ArgumentNullException("s");
      }

      if (s is Vector2D)
      {
        return DistanceTo((Vector2D)s);
      }
      else if (s is Segment)
      {
        return DistanceTo((Segment)s);
      }
      else if (s is Ray)
      {
        return DistanceTo((Ray)s);
      }
      else if (s is Line)
      {
        return DistanceTo((Line)s);
      }
      else if (s is Circle)
      {
        return DistanceTo((Circle)s);
      }
      else if (s is Sector)
      {
        return DistanceTo((Sector)s);
      }
      else if (s is Rect)
      {
        return DistanceTo((Rect)s);
      }
      else if(s is Polygon)
      {
        return DistanceTo(s as Polygon);
      }

      throw new NotSupportedException("DistanceTo type not supported.");
    }

    /// <summary>
    /// Returns the square of the shortest distance between this Segment and an IShape.
    /// </summary>
    /// <param name="s"></param>
    /// <returns>Distance to the specified IShape.</returns>
    public float DistanceSquaredTo(IShape s)
    {
      if (s is Vector2D)
      {
        return DistanceSquaredTo((Vector2D)s);
      }
      else if (s is Segment)
      {
        return DistanceSquaredTo((Segment)s);
      }
      else if (s is Ray)
      {
        return DistanceSquaredTo((Ray)s);
      }
      else if (s is Line)
      {
        return DistanceSquaredTo((Line)s);
      }
      else if (s is Circle)
      {
        return DistanceSquaredTo((Circle)s);
      }
      else if (s is Sector)
      {
        return DistanceSquaredTo((Sector)s);
      }
      else if (s is Rect)
      {
        return DistanceSquaredTo((Rect)s);
      }
      else if(s is Polygon)
      {
        return DistanceSquaredTo(s as Polygon);
      }

      throw new NotSupportedException("DistanceToSquared type not supported.");
    }

    /// <summary>
    /// Returns the shortest distance between this Segment and a point in space.
    /// </summary>
    /// <param name="point"></param>
    /// <returns>Distance to the specified point.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceTo(Vector2D point)
    {
      return point.DistanceTo(FindClosestPoint(point));
    }

    /// <summary>
    /// Returns the square of the Shortest distance between this Segment and a point in space.
    /// </summary>
    /// <param name="point"></param>
    /// <returns>Distance to the specified point.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceSquaredTo(Vector2D point)
    {
      return point.DistanceSquaredTo(FindClosestPoint(point));
    }

    /// <summary>
    /// Returns the shortest distance between this Segment and a Segment
    /// </summary>
    /// <param name="seg"></param>
    /// <returns>Distance to the specified Segment.</returns>
    public float DistanceTo(Segment seg)
    {
      if (IntersectsWith(seg))
      {
        return 0;
      }
      return Math.Min(
          Math.Min(Point1.DistanceTo(seg), Point2.DistanceTo(seg)),
          Math.Min(seg.Point1.DistanceTo(this), seg.Point2.DistanceTo(this)));
    }

    /// <summary>
    /// Returns the square of the shortest Distance between this Segment and a Segment
    /// </summary>
    /// <param name="seg"></param>
    /// <returns>Distance to the specified Segment.</returns>
    public float DistanceSquaredTo(Segment seg)
    {
      if (IntersectsWith(seg))
      {
        return 0;
      }
      return Math.Min(
          Math.Min(Point1.DistanceSquaredTo(seg), Point2.DistanceSquaredTo(seg)),
          Math.Min(seg.Point1.DistanceSquaredTo(this), seg.Point2.DistanceSquaredTo(this)));
    }

    /// <summary>
    /// Returns the shortest distance between this Segment and a Ray.
    /// </summary>
    /// <param name="ray"></param>
    /// <returns>Distance to the specified Ray.</returns>
    public float DistanceTo(Ray ray)
    {
      if (IntersectsWith(ray))
      {
        return 0;
      }
      return Math.Min(
          Math.Min(Point1.DistanceTo(ray), Point2.DistanceTo(ray)),
          ray.Point1.DistanceTo(this));
    }

    /// <summary>
    /// Returns the square of the Shortest distance between this Segment and a Ray.
    /// </summary>
    /// <param name="ray"></param>
    /// <returns>Distance to the specified Ray.</returns>
    public float DistanceSquaredTo(Ray ray)
    {
      if (IntersectsWith(ray))
      {
        return 0;
      }
      return Math.Min(
          Math.Min(Point1.DistanceSquaredTo(ray), Point2.DistanceSquaredTo(ray)),
          ray.Point1.DistanceSquaredTo(this));
    }

    /// <summary>
    /// Returns the shortest distance between this Segment and a Line.
    /// </summary>
    /// <param name="line"></param>
    /// <returns>Distance to the specified Line.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceTo(Line line)
    {
      return line.DistanceTo(this);
    }

    /// <summary>
    /// Returns the square of the shortest distance between this Segment and a Line.
    /// </summary>
    /// <param name="line"></param>
    /// <returns>Distance to the specified Line.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceSquaredTo(Line line)
    {
      return line.DistanceSquaredTo(this);
    }

    /// <summary>
    /// Returns the shortest distance between this Segment and a Circle.
    /// </summary>
    /// <param name="circle"></param>
    /// <returns>Distance to the specified Circle.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceTo(Circle circle)
    {
      return circle.DistanceTo(this);
    }

    /// <summary>
    /// Returns the square of the shortest distance between this Segment and a Circle.
    /// </summary>
    /// <param name="circle"></param>
    /// <returns>Distance to the specified Circle.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceSquaredTo(Circle circle)
    {
      return circle.DistanceSquaredTo(this);
    }

    /// <summary>
    /// Returns the shortest distance between this Segment and a Sector.
    /// </summary>
    /// <param name="sector"></param>
    /// <returns>Distance to the specified Sector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceTo(Sector sector)
    {
      return sector.DistanceTo(this);
    }

    /// <summary>
    /// Returns the square of the shortest distance between this Segment and a Sector.
    /// </summary>
    /// <param name="sector"></param>
    /// <returns>Distance to the specified Sector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceSquaredTo(Sector sector)
    {
      return sector.DistanceSquaredTo(this);
    }

    /// <summary>
    /// Returns the shortest distance between this Segment and a Rect.
    /// </summary>
    /// <param name="rect"></param>
    /// <returns>Distance to the specified Rect.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceTo(Rect rect)
    {
      return rect.DistanceTo(this);
    }

    /// <summary>
    /// Returns the square of the shortest distance between this Segment and a Rect.
    /// </summary>
    /// <param name="rect"></param>
    /// <returns>Distance to the specified Rect.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceSquaredTo(Rect rect)
    {
      return rect.DistanceSquaredTo(this);
    }

    /// <summary>
    /// Returns the shortest distance between this Segment and a Polygon.
    /// </summary>
    /// <param name="poly"></param>
    /// <returns>Distance to the specified Polygon.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceTo(Polygon poly)
    {
      return poly.DistanceTo(this);
    }

    /// <summary>
    /// Returns the square of the shortest distance between this Segment and a Polygon.
    /// </summary>
    /// <param name="poly"></param>
    /// <returns>Distance to the specified Polygon.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceSquaredTo(Polygon poly)
    {
      return poly.DistanceSquaredTo(this);
    }

    /// <summary>
    /// Determines whether this Segment is left of the given X component.
    /// </summary>
    /// <param name="x"></param>
    /// <returns>True if this Segment is located at the left of the given X component, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsLeftOf(float x)
    {
      return Point1.IsLeftOf(x) && Point2.IsLeftOf(x);
    }

    /// <summary>
    /// Determines whether this Segment is right of the given X component.
    /// </summary>
    /// <param name="x"></param>
    /// <returns>True if this Segment is located at the right of the given X component, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsRightOf(float x)
    {
      return Point1.IsRightOf(x) && Point2.IsRightOf(x);
    }

    /// <summary>
    /// Determines whether this Segment is above of the given Y component.
    /// </summary>
    /// <param name="y"></param>
    /// <returns>True if this Segment is located at the top of the given Y component, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsAbove(float y)
    {
      return Point1.IsAbove(y) && Point2.IsAbove(y);
    }

    /// <summary>
    /// Determines whether this Segment is below of the given Y component.
    /// </summary>
    /// <param name="y"></param>
    /// <returns>True if this Segment is located at the bottom of the given Y component, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsBelow(float y)
    {
      return Point1.IsBelow(y) && Point2.IsBelow(y);
    }

    /// <summary>
    /// Returns the closest Point within this Segment to a given Point.
    /// </summary>
    /// <param name="point"></param>
    /// <returns>Point in the Segment closest to a given Point.</returns>
    public Vector2D FindClosestPoint(Vector2D point)
    {
      var v1 = Point1;
      var v2 = Point2;
      var p = point;

      var x1 = v1.X;
      var x2 = v2.X;
      var px = p.X;

      var y1 = v1.Y;
      var y2 = v2.Y;
      var py = p.Y;

      var u = ((px - x1) * (x2 - x1) + (py - y1) * (y2 - y1));
      var m = (v2 - v1).MagnitudeSquared;
      if (m == 0)
      {
        return v1;
      }
      u /= m;

      if (u <= 0)
      {
        return v1;
      }
      else if (u >= 1)
      {
        return v2;
      }

      return v1 + u * (v2 - v1);
    }

    /// <summary>
    /// Returns the string representation for this Segment.
    /// </summary>
    /// <returns>String representation for this Segment.</returns>
    public override string ToString()
    {
      return string.Format("{{Point1={0},Point2={1}}}", Point1, Point2);
    }

    /// <summary>
    /// Interpolates between two Segments.
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="t">Amount of interpolation.</param>
    /// <returns>The interpolated Segment.</returns>
    public static Segment Lerp(Segment from, Segment to, float t)
    {
      var fromLen = from.Point2 - from.Point1;
      var toLen = to.Point2 - to.Point1;
      var direction = Vector2D.DotProduct(fromLen, toLen);
      if (direction >= 0)
      {
        return new Segment(
          Vector2D.Lerp(from.Point1, to.Point1, t),
          Vector2D.Lerp(from.Point2, to.Point2, t));
      }
      else
      {
        return new Segment(
          Vector2D.Lerp(from.Point1, to.Point2, t),
          Vector2D.Lerp(from.Point2, to.Point1, t));
      }
    }

    /// <summary>
    /// Eases-In between two Segments (Slow-Fast).
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="t">Amount of easing.</param>
    /// <returns>The eased-in Segment.</returns>
    public static Segment EaseIn(Segment from, Segment to, float t)
    {
      var fromLen = from.Point2 - from.Point1;
      var toLen = to.Point2 - to.Point1;
      var direction = Vector2D.DotProduct(fromLen, toLen);
      if (direction >= 0)
      {
        return new Segment(
          Vector2D.EaseIn(from.Point1, to.Point1, t),
          Vector2D.EaseIn(from.Point2, to.Point2, t));
      }
      else
      {
        return new Segment(
          Vector2D.EaseIn(from.Point1, to.Point2, t),
          Vector2D.EaseIn(from.Point2, to.Point1, t));
      }
    }

    /// <summary>
    /// Eases-Out between two Segments (Fast-Slow).
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="t">Amount of easing.</param>
    /// <returns>The eased-out Segment.</returns>
    public static Segment EaseOut(Segment from, Segment to, float t)
    {
      var fromLen = from.Point2 - from.Point1;
      var toLen = to.Point2 - to.Point1;
      var direction = Vector2D.DotProduct(fromLen, toLen);
      if (direction >= 0)
      {
        return new Segment(
          Vector2D.EaseOut(from.Point1, to.Point1, t),
          Vector2D.EaseOut(from.Point2, to.Point2, t));
      }
      else
      {
        return new Segment(
          Vector2D.EaseOut(from.Point1, to.Point2, t),
          Vector2D.EaseOut(from.Point2, to.Point1, t));
      }
    }

    /// <summary>
    /// Eases-InOut between two Segments (Slow-Fast-Slow).
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="t">Amount of easing.</param>
    /// <returns>The eased-inOut Segment.</returns>
    public static Segment EaseInOut(Segment from, Segment to, float t)
    {
      var fromLen = from.Point2 - from.Point1;
      var toLen = to.Point2 - to.Point1;
      var direction = Vector2D.DotProduct(fromLen, toLen);
      if (direction >= 0)
      {
        return new Segment(
          Vector2D.EaseInOut(from.Point1, to.Point1, t),
          Vector2D.EaseInOut(from.Point2, to.Point2, t));
      }
      else
      {
        return new Segment(
          Vector2D.EaseInOut(from.Point1, to.Point2, t),
          Vector2D.EaseInOut(from.Point2, to.Point1, t));
      }
    }

    /// <summary>
    /// Determines whether two instances are equal.
    /// </summary>
    /// <param name="ls1"></param>
    /// <param name="ls2"></param>
    /// <returns>True if both instances are equal, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(Segment ls1, Segment ls2)
    {
      return ls1.Equals(ls2);
    }

    /// <summary>
    /// Determines whether two instances are not equal.
    /// </summary>
    /// <param name="ls1"></param>
    /// <param name="ls2"></param>
    /// <returns>True if both instances are not equal, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(Segment ls1, Segment ls2)
    {
      return !ls1.Equals(ls2);
    }
  }
}
