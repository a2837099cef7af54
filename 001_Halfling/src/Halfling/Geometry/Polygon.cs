using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Halfling.Geometry
{
    /// <summary>
    /// Represents a polygon that can be used as a boundary.
    /// </summary>
    [ReflectiveSerializable(Explicit = true), DeserializeOnceAndSave]
    public partial class Polygon : IBounded2DShape, IContainer<I2DShape, object, Segment>, IAfterReflectiveDeserialize, IComparable
    {
        /// <summary>
        /// Gets the number of edges in the polygon.
        /// </summary>
        /// <value>The edge count.</value>
		public int EdgeCount { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return this.PointCount; } }

        /// <summary>
        /// Gets the edges.
        /// </summary>
        /// <value>The edges.</value>
		public ReadOnlyCollection<Segment> Edges
        {
            get
            {
                if (this._readonlyEdges == null)
                {
                    this._readonlyEdges = Array.AsReadOnly(this.GetEdges());
                }
                return this._readonlyEdges;
            }
        }

        /// <summary>
        /// Gets the number of points in the polygon.
        /// </summary>
        /// <value>The point count.</value>
		public int PointCount { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return _points.Length; } }

        /// <summary>
        /// Gets the points.
        /// </summary>
        /// <value>The points.</value>
		public ReadOnlyCollection<Vector2D> Points
        {
            get
            {
                if (this._readonlyPoints == null)
                {
                    this._readonlyPoints = Array.AsReadOnly(this._points);
                }
                return this._readonlyPoints;
            }
        }

        /// <summary>
        /// Gets the total area covered by this polygon.
        /// </summary>
        /// <value>The area.</value>
		public float Area
        {
            get
            {
                if (this._cachedArea.HasValue)
                {
                    return this._cachedArea.Value;
                }
                float area = 0;
                if (this.PointCount > 0)
                {
                    for (int i = 1; i <= this.PointCount; i++)
                    {
                        int j = i % this.PointCount;
                        int k = (i + 1) % this.PointCount;
                        area += this._points[j].X * (this._points[k].Y - this._points[i - 1].Y);
                    }
                    area /= 2;
                }
                this._cachedArea = area;
                return area;
            }
        }

        /// <summary>
        /// Gets the per-area moment of intertia of the polygon around its assumed center of gravity.
        /// </summary>
        /// <value>The moment of inertia.</value>
		public float MomentOfInertia
        {
            get
            {
                if (this._cachedMoi.HasValue)
                {
                    return this._cachedMoi.Value;
                }
                this._cachedMoi = this.GetMomentOfIntertia(this.Centroid);
                return this._cachedMoi.Value;
            }
        }

        /// <summary>
        /// Gets the permimeter of this polygon.
        /// </summary>
        /// <value>The permimeter.</value>
		public float Perimeter
        {
            get
            {
                if (this._cachedPerimeter.HasValue)
                {
                    return this._cachedPerimeter.Value;
                }
                float perimeter = this.GetEdges().Sum(edge => edge.Length);
                this._cachedPerimeter = perimeter;
                return perimeter;
            }
        }

        /// <summary>
        /// Gets the center.
        /// </summary>
        /// <value>The center.</value>
        Vector2D IBounded2DShape.Center { get { return this.BoundingRect.Center; } }

        /// <summary>
        /// Gets the centroid of the polygon.
        /// </summary>
        /// <value>The centroid.</value>
		public Vector2D Centroid
        {
            get
            {
                if (this._cachedCentroid.HasValue)
                {
                    return this._cachedCentroid.Value;
                }
                Vector2D centroid = Vector2D.Zero;
                if (this.PointCount > 0)
                {
                    for (int i = 0; i < this.PointCount; i++)
                    {
                        int j = (i + 1) % this.PointCount;
                        float cross = this._points[i].X * this._points[j].Y - this._points[j].X * this._points[i].Y;
                        float x = (this._points[i].X + this._points[j].X) * cross;
                        float y = (this._points[i].Y + this._points[j].Y) * cross;
                        centroid += new Vector2D(x, y);
                    }
                    centroid /= (6 * this.Area);
                }
                this._cachedCentroid = centroid;
                return centroid;
            }
        }

        /// <summary>
        /// Gets to the smallest rectangle containing this polygon.
        /// </summary>
        /// <value>The bounding rectangle.</value>
		public Rect BoundingRect 
		{
			get 
			{
				if (this._cachedBoundingRect.HasValue) 
				{
					return this._cachedBoundingRect.Value;
				}
				this._cachedBoundingRect = Rect.BoundPoints(this._points);
				return this._cachedBoundingRect.Value;
			}
		}

        /// <summary>
        /// Gets to the smallest circle containing this polygon.
        /// </summary>
        /// <value>The bounding circle.</value>
		public Circle BoundingCircle 
		{
			get 
			{
				if (this._cachedBoundingCircle.HasValue) 
				{
					return this._cachedBoundingCircle.Value;
				}
				this._cachedBoundingCircle = Circle.BoundPoints(this._points);
				return this._cachedBoundingCircle.Value;
			}
		}

        /// <summary>
        /// Gets to the smallest circle whose center is the polygon centroid and containing this polygon.
        /// </summary>
        /// <value>The bounding circle.</value>
		public Circle CentroidalBoundingCircle 
		{
			get 
			{
				if (this._cachedCentroidalBoundingCircle.HasValue) 
				{
					return this._cachedCentroidalBoundingCircle.Value;
				}
                Vector2D center = this.Centroid;
				float radius = 0;
				foreach (Vector2D point in this._points) 
				{
					float d = center.DistanceSquaredTo(point);
					if (d > radius) 
					{
						radius = d;
					}
				}
				radius = (float)Math.Sqrt(radius);
                this._cachedCentroidalBoundingCircle = new Circle(center, radius);
				return this._cachedCentroidalBoundingCircle.Value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Polygon"/> class.
		/// </summary>
		/// <param name="points">The points.</param>
		public Polygon(params Vector2D[] points)
		{
            this.Prepare(points);
        }

        void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
        {
            this.Prepare(this._points);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            Polygon p = obj as Polygon;
            return (object)p != null && this.Equals(p);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Polygon" /> is equal to this instance.
        /// </summary>
        /// <param name="p">The <see cref="Polygon" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Polygon" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Polygon p)
        {
            if ((object)this == (object)p)
            {
                return true;
            }
            if ((object)p == null)
            {
                return false;
            }
            Vector2D[] thisPoints = this._points, thatPoints = p._points;
            return thisPoints.Length == thatPoints.Length && !thisPoints.Where((point, i) => point != thatPoints[i]).Any();
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo((Polygon)obj);
        }

        /// <summary>
        /// Compares the current instance with another polygon.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public int CompareTo(Polygon p)
        {
            if (p == null)
            {
                throw new ArgumentNullException("p");
            }
            if ((object)this == (object)p)
            {
                return 0;
            }
            Vector2D[] thisPoints = this._points, thatPoints = p._points;
            if (thisPoints.Length > thatPoints.Length)
            {
                return 1;
            }
            if (thisPoints.Length < thatPoints.Length)
            {
                return -1;
            }
            for (int i = 0; i < thisPoints.Length; i++)
            {
                int c = thisPoints[i].CompareTo(thatPoints[i]);
                if (c != 0)
                {
                    return c;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                for(int i=0; i<this._points.Length; i++)
                {
                    hash = hash * 23 + this._points[i].GetHashCode();
                }
                return hash;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append("{");
            bool first = true;
            foreach(Vector2D point in this._points)
            {
                if(!first)
                {
                    str.Append(",");
                }
                else
                {
                    first = false;
                }
                str.Append(point);
            }
            str.Append("}");
            return str.ToString();
        }

        /// <summary>
        /// Determines whether or not this polygon contains another shape.
		/// Shares edges count as contained.
        /// </summary>
        /// <param name="s">The shape.</param>
        /// <returns></returns>
        public bool Contains(IShape s)
        {
            return GeometryHelpers.Contains(this, s);
        }

        /// <summary>
        /// Determines whether or not this polygon contains the specified point.
        /// </summary>
        /// <param name="p">The point.</param>
        /// <returns></returns>
        public bool Contains(Vector2D p)
		{
            if (!BoundingRect.Contains(p))
            {
                return false;
            }
            Ray ray = new Ray(p, p + new Vector2D(1, 0));
            return this.GetEdgeContainer().FindIntersectsWith(ray, uint.MaxValue).Count() % 2 == 1;
        }

        /// <summary>
        /// Determines whether or not this polygon contains the specified segment.
        /// </summary>
        /// <param name="segment">The segment.</param>
        /// <returns></returns>
		public bool Contains(Segment segment) 
		{
            if(!BoundingRect.Contains(segment))
            {
                return false;
            }
            return this.Contains(segment.Point1) && this.Contains(segment.Point2) && 
                this.GetEdges().All(edge => !edge.IntersectsWith(segment));
		}

        /// <summary>
        /// Determines whether or not this polygon contains the specified circle.
        /// </summary>
        /// <param name="circle">The circle.</param>
        /// <returns></returns>
        public bool Contains(Circle circle)
        {
            if (!BoundingRect.Contains(circle))
            {
                return false;
            }
            return this.Contains(circle.Center) && 
                this.GetEdges().All(edge => !edge.IntersectsWith(circle));
        }

        /// <summary>
        /// Determines whether or not this polygon contains the specified rectangle.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <returns></returns>
        public bool Contains(Rect rect)
        {
            if(!BoundingRect.Contains(rect))
            {
                return false;
            }
            return this.Contains(rect.TopLeft) && this.Contains(rect.TopRight) && 
                this.Contains(rect.BottomLeft) && this.Contains(rect.BottomRight) && 
                this.GetEdges().All(edge => !edge.IntersectsWith(rect));
        }

        /// <summary>
        /// Determines whether or not this polygon contains the specified polygon.
        /// </summary>
        /// <param name="poly">The polygon.</param>
        /// <returns></returns>
        public bool Contains(Polygon poly)
        {
            if (!this.BoundingRect.Contains(poly))
            {
                return false;
            }
            foreach (Segment edge in poly.GetEdges())
            {
                if(!this.Contains(edge))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines whether or not this polygon contains a line.
        /// </summary>
        /// <param name="s">The line.</param>
        /// <returns></returns>
		bool IShapeMethods<Line>.Contains(Line s) 
		{
            return false;
        }

        /// <summary>
        /// Determines whether or not this polygon contains a ray.
        /// </summary>
        /// <param name="s">The ray.</param>
        /// <returns></returns>
		bool IShapeMethods<Ray>.Contains(Ray s) 
		{
            return false;
        }

        bool IShapeMethods<IShape>.ContainedBy(IShape s)
        {
            return GeometryHelpers.ContainedBy(this, s);
        }

        /// <summary>
        /// Determines whether or not this polygon is contained by another shape.
        /// </summary>
        /// <param name="circle">The shape.</param>
        /// <returns></returns>
        bool IShapeMethods<Circle>.ContainedBy(Circle circle)
        {
            return circle.Contains(this);
        }

        /// <summary>
        /// Determines whether or not this polygon is contained by another shape.
        /// </summary>
        /// <param name="polygon">The shape.</param>
        /// <returns></returns>
        bool IShapeMethods<Polygon>.ContainedBy(Polygon polygon)
        {
            return polygon.Contains(this);
        }

        /// <summary>
        /// Determines whether or not this polygon is contained by another shape.
        /// </summary>
        /// <param name="rect">The shape.</param>
        /// <returns></returns>
        bool IShapeMethods<Rect>.ContainedBy(Rect rect)
        {
            return rect.Contains(this);
        }

        /// <summary>
        /// Determines whether or not this polygon is contained by another shape.
        /// </summary>
        /// <param name="sector">The shape.</param>
        /// <returns></returns>
        bool IShapeMethods<Sector>.ContainedBy(Sector sector)
        {
            return sector.Contains(this);
        }

        /// <summary>
        /// Determines whether or not this polygon intersects with another shape.
		/// Shares edges count as intersecting.
        /// </summary>
        /// <param name="s">The shape.</param>
        /// <returns></returns>
        public bool IntersectsWith(IShape s)
        {
            return GeometryHelpers.IntersectsWith(this, s);
        }

        /// <summary>
        /// Determines whether or not this polygon intersects a segment.
        /// </summary>
        /// <param name="segment">The segment.</param>
        /// <returns></returns>
		public bool IntersectsWith(Segment segment) 
		{
            if (!this.BoundingCircle.IntersectsWith(segment))
            {
                return false;
            }
            if(this.Contains(segment.Point1))
            {
                return true;
            }
            if(this.Contains(segment.Point2))
            {
                return true;
            }
            return this.GetEdges().Any(edge => edge.IntersectsWith(segment));
		}

        /// <summary>
        /// Determines whether or not this polygon intersects a ray.
        /// </summary>
        /// <param name="ray">The ray.</param>
        /// <returns></returns>
        public bool IntersectsWith(Ray ray)
        {
            if (!this.BoundingCircle.IntersectsWith(ray))
            {
                return false;
            }
            if (this.Contains(ray.Point1))
            {
                return true;
            }
            return this.GetEdges().Any(edge => edge.IntersectsWith(ray));
        }

        /// <summary>
        /// Determines whether or not this polygon intersects a line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public bool IntersectsWith(Line line)
        {
            if (!this.BoundingCircle.IntersectsWith(line))
            {
                return false;
            }
            return this.GetEdges().Any(edge => edge.IntersectsWith(line));
        }

        /// <summary>
        /// Determines whether or not this polygon intersects a circle.
        /// </summary>
        /// <param name="circle">The circle.</param>
        /// <returns></returns>
        public bool IntersectsWith(Circle circle)
        {
            if(!this.BoundingCircle.IntersectsWith(circle))
            {
                return false;
            }
            if(this.Contains(circle) || circle.Contains(this))
            {
                return true;
            }
            return this.GetEdges().Any(edge => edge.IntersectsWith(circle));
        }

		/// <summary>
		/// Determines whether or not this polygon intersects a rectangle.
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		/// <returns></returns>
		public bool IntersectsWith(Rect rect)
		{
            if(!this.BoundingRect.IntersectsWith(rect))
            {
                return false;
            }
            if(this.Contains(rect) || rect.Contains(this))
            {
                return true;
            }
            return this.GetEdges().Any(edge => edge.IntersectsWith(rect));
		}

		/// <summary>
		/// Determines whether or not this polygon intersects another polygon.
		/// </summary>
		/// <param name="poly">The polygon.</param>
		/// <returns></returns>
		public bool IntersectsWith(Polygon poly)
		{
            if(!this.BoundingCircle.IntersectsWith(poly))
            {
                return false;
            }
            if (this.Contains(poly) || poly.Contains(this))
            {
                return true;
            }
            return this.GetEdges().Any(edge => edge.IntersectsWith(poly));
		}

		/// <summary>
		/// Determines whether or not this polygon intersects a point.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns></returns>
		bool IShapeMethods<Vector2D>.IntersectsWith(Vector2D point) 
		{
            return this.Contains(point);
        }

        /// <summary>
        /// Finds the intersection between this polygon and a point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        IShape IShapeMethods<Vector2D>.FindIntersection(Vector2D point)
        {
            if(!this.Contains(point))
            {
                return null;
            }
            return point;
        }

        /// <summary>
        /// Finds all positions within the container at the specified position. Faster than FindWithin since it doesn't have to iterate over all objects.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <returns></returns>
        public IEnumerable<Segment> FindAt(I2DShape pos)
        {
            return GetEdgeContainer().FindAt(pos, uint.MaxValue).Select(geo => geo.Position);
        }

        /// <summary>
        /// Finds all positions within the container that are at least partially within the specified area.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns></returns>
        public IEnumerable<Segment> FindWithin(I2DShape area)
        {
            return GetEdgeContainer().FindWithin(area, uint.MaxValue).Select(geo => geo.Position);
        }

        /// <summary>
        /// Finds all positions within the container that contain the specified area.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns></returns>
		public IEnumerable<Segment> FindContains(I2DShape area) 
		{
            return GetEdgeContainer().FindContains(area, uint.MaxValue).Select(geo => geo.Position);
        }

        /// <summary>
        /// Finds all positions within the container that intersect with the specified area.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns></returns>
        public IEnumerable<Segment> FindIntersectsWith(I2DShape area)
        {
            return GetEdgeContainer().FindIntersectsWith(area, uint.MaxValue).Select(geo => geo.Position);
        }

		/// <summary>
		/// Finds the distance between this shape and another shape.
		/// </summary>
		/// <param name="s">The shape.</param>
		/// <returns></returns>
        public float DistanceTo(IShape s)
        {
            return GeometryHelpers.DistanceTo(this, s);
        }

		/// <summary>
		/// Finds the distance (squared) between this shape and another shape.
		/// </summary>
		/// <param name="s">The shape.</param>
		/// <returns></returns>
        public float DistanceSquaredTo(IShape s)
        {
            return GeometryHelpers.DistanceSquaredTo(this, s);
        }

        /// <summary>
        /// Finds the distance between this polygon and a point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        public float DistanceTo(Vector2D point)
        {
            if (this.Contains(point))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach (Segment edge in this.GetEdges())
            {
                float d = edge.DistanceTo(point);
                if (d == 0)
                {
                    return 0;
                }
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds the distance (squared) between this polygon and a point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        public float DistanceSquaredTo(Vector2D point)
        {
            if (this.Contains(point))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach (Segment edge in this.GetEdges())
            {
                float d = edge.DistanceSquaredTo(point);
                if (d == 0)
                {
                    return 0;
                }
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds the distance between this polygon and a segment.
        /// </summary>
        /// <param name="seg">The segment.</param>
        /// <returns></returns>
        public float DistanceTo(Segment seg)
        {
            if (this.IntersectsWith(seg))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach (Segment edge in this.GetEdges())
            {
                float d = edge.DistanceTo(seg);
                if (d == 0)
                {
                    return 0;
                }
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds the distance (squared) between this polygon and a segment.
        /// </summary>
        /// <param name="seg">The segment.</param>
        /// <returns></returns>
        public float DistanceSquaredTo(Segment seg)
        {
            if (this.IntersectsWith(seg))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach (Segment edge in this.GetEdges())
            {
                float d = edge.DistanceSquaredTo(seg);
                if (d == 0)
                {
                    return 0;
                }
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds the distance between this polygon and a ray.
        /// </summary>
        /// <param name="ray">The ray.</param>
        /// <returns></returns>
        public float DistanceTo(Ray ray)
        {
            if (this.IntersectsWith(ray))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach (Segment edge in this.GetEdges())
            {
                float d = edge.DistanceTo(ray);
                if (d == 0)
                {
                    return 0;
                }
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds the distance (squared) between this polygon and a ray.
        /// </summary>
        /// <param name="ray">The ray.</param>
        /// <returns></returns>
        public float DistanceSquaredTo(Ray ray)
        {
            if (this.IntersectsWith(ray))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach (Segment edge in this.GetEdges())
            {
                float d = edge.DistanceSquaredTo(ray);
                if (d == 0)
                {
                    return 0;
                }
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds the distance between this polygon and a line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public float DistanceTo(Line line)
        {
            if(this.IntersectsWith(line))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach(Vector2D pt in this._points)
            {
                float d = pt.DistanceTo(line);
                if(d == 0)
                {
                    return 0;
                }
                if(d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds the distance (squared) between this polygon and a line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public float DistanceSquaredTo(Line line)
        {
            if (this.IntersectsWith(line))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach (Vector2D pt in this._points)
            {
                float d = pt.DistanceSquaredTo(line);
                if (d == 0)
                {
                    return 0;
                }
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds the distance between this polygon and a circle.
        /// </summary>
        /// <param name="circle">The circle.</param>
        /// <returns></returns>
        public float DistanceTo(Circle circle)
        {
            return Math.Max(this.DistanceTo(circle.Center) - circle.Radius, 0);
        }

        /// <summary>
        /// Finds the distance (squared) between this polygon and a circle.
        /// </summary>
        /// <param name="circle">The circle.</param>
        /// <returns></returns>
        public float DistanceSquaredTo(Circle circle)
        {
            float d = this.DistanceTo(circle);
            return d * d;
        }

        /// <summary>
        /// Finds the distance between this polygon and a rectangle.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <returns></returns>
        public float DistanceTo(Rect rect)
        {
            if(this.IntersectsWith(rect))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach (Segment edge in this.GetEdges())
            {
                float d = edge.DistanceTo(rect);
                if (d == 0)
                {
                    return 0;
                }
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds the distance (squared) between this polygon and a rectangle.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <returns></returns>
        public float DistanceSquaredTo(Rect rect)
        {
            if (this.IntersectsWith(rect))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach (Segment edge in this.GetEdges())
            {
                float d = edge.DistanceSquaredTo(rect);
                if (d == 0)
                {
                    return 0;
                }
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds the distance between this polygon and another polygon.
        /// </summary>
        /// <param name="poly">The polygon.</param>
        /// <returns></returns>
        public float DistanceTo(Polygon poly)
        {
            if (poly == null)
            {
                throw new ArgumentNullException("poly");
            }
            if(this.IntersectsWith(poly))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach (Segment edge in this.GetEdges())
            {
                float d = edge.DistanceTo(poly);
                if (d == 0)
                {
                    return 0;
                }
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds the distance (squared) between this polygon and another polygon.
        /// </summary>
        /// <param name="poly">The polygon.</param>
        /// <returns></returns>
        public float DistanceSquaredTo(Polygon poly)
        {
            if (poly == null)
            {
                throw new ArgumentNullException("poly");
            }
            if (this.IntersectsWith(poly))
            {
                return 0;
            }
            float closest = float.MaxValue;
            foreach (Segment edge in this.GetEdges())
            {
                float d = edge.DistanceSquaredTo(poly);
                if (d == 0)
                {
                    return 0;
                }
                if (d < closest)
                {
                    closest = d;
                }
            }
            return closest;
        }

        /// <summary>
        /// Determines whether or not this polygon lies completely at or left of a vertical line at the specified x-coordinate.
        /// </summary>
        /// <param name="x">The x-coordinate of the line.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsLeftOf(float x) 
		{
            return this.BoundingRect.IsLeftOf(x);
        }

        /// <summary>
        /// Determines whether or not this polygon lies completely at or right of a vertical line at the specified x-coordinate.
        /// </summary>
        /// <param name="x">The x-coordinate of the line.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsRightOf(float x) 
		{
            return this.BoundingRect.IsRightOf(x);
        }

        /// <summary>
        /// Determines whether or not this polygon lies completely at or above a horizontal line at the specified y-coordinate.
        /// </summary>
        /// <param name="y">The y-coordinate of the line.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsAbove(float y) 
		{
            return this.BoundingRect.IsAbove(y);
        }

        /// <summary>
        /// Determines whether or not this polygon lies completely at or below a horizontal line at the specified y-coordinate.
        /// </summary>
        /// <param name="y">The y-coordinate of the line.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsBelow(float y) 
		{
            return this.BoundingRect.IsBelow(y);
        }

		/// <summary>
		/// Translates this polygon by a vector.
		/// </summary>
		/// <param name="v">The vector (amount to move by).</param>
		/// <returns></returns>
		public Polygon Translate(Vector2D v)
        {
            if (v == Vector2D.Zero)
            {
                return this;
            }
            
            int count = this.PointCount;
            Vector2D[] points = (Vector2D[])this._points.Clone();
            for (int i = 0; i < count; i++)
            {
                points[i] = this._points[i] + v;
            }
            Polygon poly = new Polygon(points);
            poly._cachedArea = this._cachedArea;
            poly._cachedMoi = this._cachedMoi;
            poly._cachedPerimeter = this._cachedPerimeter;
            if (this._cachedCentroid.HasValue)
            {
                poly._cachedCentroid = this._cachedCentroid.Value + v;
            }
            if (this._cachedBoundingRect.HasValue)
            {
                poly._cachedBoundingRect = new Rect(this._cachedBoundingRect.Value.Location + v, this._cachedBoundingRect.Value.Size);
            }
            if (this._cachedBoundingCircle.HasValue)
            {
                poly._cachedBoundingCircle = new Circle(this._cachedBoundingCircle.Value.Center + v, this._cachedBoundingCircle.Value.Radius);
            }
            if (this._cachedCentroidalBoundingCircle.HasValue)
            {
                poly._cachedCentroidalBoundingCircle = new Circle(this._cachedCentroidalBoundingCircle.Value.Center + v, this._cachedCentroidalBoundingCircle.Value.Radius);
            }
            return poly;
        }

		/// <summary>
		/// Scales this polygon in the X and Y-axes.
		/// </summary>
		/// <param name="v">The vector (scaling multiple) containing X and Y-axis scaling values.</param>
		/// <returns></returns>
		public Polygon Scale(Vector2D v)
		{
            if (v == Vector2D.Zero)
            {
                return this;
            }
            int count = this.PointCount;
            Vector2D[] points = (Vector2D[])this._points.Clone();
            for (int i = 0; i < count; i++)
            {
                points[i] = this._points[i] * v;
            }
            Polygon poly = new Polygon(points);
            if (this._cachedArea.HasValue)
            {
                poly._cachedArea = this._cachedArea.Value * v.X * v.Y;
            }
            if (this._cachedCentroid.HasValue)
            {
                poly._cachedCentroid = this._cachedCentroid.Value * v;
            }
            return poly;
        }

        /// <summary>
        /// Rotates this polygon around the origin by an amount in radians.
        /// </summary>
        /// <param name="radians">The angle of rotation</param>
        /// <returns></returns>
        public Polygon Rotate(float radians)
        {
            return this.RotateAround(Vector2D.Zero, radians);
        }

        /// <summary>
        /// Rotates this polygon around a point by an amount in radians.
        /// </summary>
        /// <param name="point">The point from which to rotate around.</param>
        /// <param name="radians">The angle of rotation</param>
        /// <returns></returns>
        public Polygon RotateAround(Vector2D point, float radians)
        {
            if (radians == 0)
            {
                return this;
            }

            int count = this.PointCount;
            Vector2D[] points = (Vector2D[])this._points.Clone();
            for (int i = 0; i < count; i++)
            {
                points[i] = this._points[i].RotateAround(point, radians);
            }
            Polygon poly = new Polygon(points);
            poly._cachedArea = this._cachedArea;
            poly._cachedMoi = this._cachedMoi;
            poly._cachedPerimeter = this._cachedPerimeter;
            if (this._cachedCentroid.HasValue && this._cachedCentroid.Value.X == point.X && this._cachedCentroid.Value.Y == point.Y)
            {
                poly._cachedCentroid = this._cachedCentroid;
            }
            return poly;
        }

        /// <summary>
        /// Gets the area moment of inertia for a specific location.
        /// </summary>
        /// <param name="loc">The location.</param>
        /// <returns></returns>
        public float GetMomentOfIntertia(Vector2D loc)
        {
            float sum1 = 0, sum2 = 0;
            for(int i=0; i<this.PointCount; i++)
            {
                int j = (i + 1) % this.PointCount;
                Vector2D rI = this._points[i] - loc, rJ = this._points[j] - loc;
                float cross = rJ.Cross(rI);
                float sum3 = rJ.MagnitudeSquared + rJ.Dot(rI) + rI.MagnitudeSquared;
                sum1 += cross * sum3;
                sum2 += cross;
            }
            return sum1 / (sum2 * 6);
		}

        bool IShapeMethods<Line>.ContainedBy(Line s)
        {
            throw new NotSupportedException();
        }

        bool IShapeMethods<Ray>.ContainedBy(Ray s)
        {
            throw new NotSupportedException();
        }

        bool IShapeMethods<Segment>.ContainedBy(Segment s)
        {
            throw new NotSupportedException();
        }

        bool IShapeMethods<Vector2D>.ContainedBy(Vector2D s)
        {
            throw new NotSupportedException();
        }

        IShape IShapeMethods<IShape>.FindIntersection(IShape s)
        {
            throw new NotSupportedException();
        }

        IShape IShapeMethods<Circle>.FindIntersection(Circle s)
        {
            throw new NotSupportedException();
        }

        IShape IShapeMethods<Line>.FindIntersection(Line s)
        {
            throw new NotSupportedException();
        }

        IShape IShapeMethods<Polygon>.FindIntersection(Polygon s)
        {
            throw new NotSupportedException();
        }

        IShape IShapeMethods<Ray>.FindIntersection(Ray s)
        {
            throw new NotSupportedException();
        }

        IShape IShapeMethods<Rect>.FindIntersection(Rect s)
        {
            throw new NotSupportedException();
        }

        bool IShapeMethods<Sector>.Contains(Sector s)
        {
            throw new NotSupportedException();
        }

        bool IShapeMethods<Sector>.IntersectsWith(Sector s)
        {
            throw new NotSupportedException();
        }

        IShape IShapeMethods<Sector>.FindIntersection(Sector s)
        {
            throw new NotSupportedException();
        }

        float IShapeMethods<Sector>.DistanceTo(Sector s)
        {
            throw new NotSupportedException();
        }

        float IShapeMethods<Sector>.DistanceSquaredTo(Sector s)
        {
            throw new NotSupportedException();
        }

        IShape IShapeMethods<Segment>.FindIntersection(Segment s)
        {
            throw new NotSupportedException();
        }
        
        private void Prepare(Vector2D[] points)
        {
            if (points != null)
            {
                this._points = (Vector2D[])points.Clone();
            }
            else
            {
                this._points = new Vector2D[0];
            }
        }

        private Segment[] GetEdges()
        {
            if(this._edges == null)
            {
                int count = this.PointCount;
                this._edges = new Segment[count];
                if(count > 0)
                {
                    for(int i=0; i<count - 1; i++)
                    {
                        this._edges[i] = new Segment(this._points[i], this._points[i + 1]);
                    }
                    this._edges[count - 1] = new Segment(this._points[count - 1], this._points[0]);
                }
            }
            return this._edges;
        }

        private IContainer<I2DShape, object, Segment> GetEdgeContainer()
        {
            if(this._edgeContainer == null)
            {
                this._edgeContainer = new GeoTree<object, Segment>(
                    this.GetEdges().Select(edge => new Geo<object, Segment>(null, edge, 0)),
                    RaySegmentTester.Instance
                );
            }
            return this._edgeContainer;
        }

        private class RaySegmentTester : ShapeTester<IShape, Segment>
        {
            public static readonly RaySegmentTester Instance = new RaySegmentTester();

            private RaySegmentTester() { }

            public override bool SearchIntersectsWithPos(IShape search, Segment edge)
            {
                Ray ray = (Ray)search;
                if (edge.Point1.Y == ray.Point1.Y && edge.Point1.X >= ray.Point1.X)
                {
                    edge.Point1.Y += 0.0001f;
                }
                if (edge.Point2.Y == ray.Point1.Y && edge.Point2.X >= ray.Point1.X)
                {
                    edge.Point2.Y += 0.0001f;
                }
                return ray.IntersectsWith(edge);
            }
        }

		/// <summary>
		/// Determines whether or not the specified polygons are equal.
		/// </summary>
		/// <param name="p1">The first polygon.</param>
		/// <param name="p2">The second polygon.</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(Polygon p1, Polygon p2)
		{
			return object.Equals(p1, p2);
		}

		/// <summary>
		/// Determines whether or not the specified polygons are not equal.
		/// </summary>
		/// <param name="p1">The first polygon.</param>
		/// <param name="p2">The second polygon.</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(Polygon p1, Polygon p2)
		{
			return !object.Equals(p1, p2);
		}

        /// <summary>
        /// Represents an empty polygon, one with no points and no edges.
        /// </summary>
        public static readonly Polygon Empty = new Polygon(Array.Empty<Vector2D>());
    }
}
