#region Using Statements
using System;
using System.Text;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Halfling.Developer.Editing;
using Halfling.Serialization;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Halfling.PortableHashing;
#endregion

namespace Halfling.Geometry
{
	/// <summary>
	/// Represents a 2D polygon.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[DeserializeOnceAndSave]
	[ReflectivePortableHashable]
	[ReflectiveEditable(Explicit = true)]
	public class Polygon : IBounded2DShape, IAfterReflectiveDeserialize, IEquatable<Polygon>, IComparable, IComparable<Polygon>
	{
		// static readonly member.
		public static readonly Polygon Empty = new Polygon(Array.Empty<Vector2D>());
			
		//==========================
		//
		// PRIVATE MEMBERS
		//
		//==========================
		#region Private Members

		[PortableHash]
		[Editable(Name = "Points")]
		[Serial(Alias = "")]
		Vector2D[] _points;
		
		ReadOnlyCollection<Vector2D> _readonlyPoints;
		Segment[] _edges;
		ReadOnlyCollection<Segment> _readonlyEdges;
		IContainer<object, Segment> _edgeContainer;

		float? _cachedArea;
		float? _cachedMoi;
		float? _cachedPerimeter;

		Vector2D? _cachedCenter;
		Vector2D? _cachedCentroid;

		Rect? _cachedBoundingRect;
		
		Circle? _cachedBoundingCircle;
		Circle? _cachedCentroidalBoundingCircle;

		#endregion

		//==========================
		//
		// PUBLIC PROPERTIES
		//
		//==========================
		#region Public Properties
		
		/// <summary>
		/// Gets the number of edges in the polygon.
		/// </summary>
		/// <value>The number of edges in the polygon.</value>
		public int EdgeCount {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get {
				return PointCount;
			}
		}

		/// <summary>
		/// Gets the edges of the polygon.
		/// </summary>
		/// <value>The edges of the polygon.</value>
		public ReadOnlyCollection<Segment> Edges {
			get {
				if (_readonlyEdges == null) {
					_readonlyEdges = Array.AsReadOnly<Segment>(this.GetEdges());
				}
				return _readonlyEdges;
			}
		}

		/// <summary>
		/// Gets the number of points in the polygon.
		/// </summary>
		/// <value>The number of points in the polygon.</value>
		public int PointCount {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get {
				return _points.Length;
			}
		}

		/// <summary>
		/// Gets the points (vertices) of the polygon.
		/// </summary>
		/// <value>The points (vertices) of the polygon.</value>
		public ReadOnlyCollection<Vector2D> Points {
			get {
				if (_readonlyPoints == null) {
					_readonlyPoints = Array.AsReadOnly<Vector2D>(_points);
				}
				return _readonlyPoints;
			}
		}

		/// <summary>
		/// Gets the area of the polygon.
		/// </summary>
		/// <value>The area of the polygon.</value>
		public float Area {
			get {
				if (_cachedArea != null) {
					return (float)_cachedArea;
				}
				float a = 0;
				if (PointCount > 0) {
					for (int i = 1; i <= PointCount; i++) {
						int j = i % PointCount;
						int k = (i + 1) % PointCount;
						a += _points[j].X * (_points[k].Y - _points[i - 1].Y);
					}
					a /= 2;
				}
				_cachedArea = a;
				return a;
			}
		}

		/// <summary>
		/// Gets the moment of inertia of the polygon around its Centroid, assuming a mass of 1.
		/// Should be multiplied by the actual mass to get the total moment.
		/// </summary>
		/// <value>The moment of inertia.</value>
		public float MomentOfInertia {
			get {
				if (_cachedMoi != null) {
					return (float)_cachedMoi;
				}
				_cachedMoi = GetMomentOfIntertia(Centroid);
				return (float)_cachedMoi;
			}
		}

		/// <summary>
		/// Gets the perimeter of the polygon.
		/// </summary>
		/// <value>The perimeter of the polygon.</value>
		public float Perimeter {
			get {
				if (_cachedPerimeter != null) {
					return (float)_cachedPerimeter;
				}
				float p = GetEdges().Sum(delegate(Segment edge) {
				return edge.Length; });
				_cachedPerimeter = p;
				return p;
			}
		}

		/// <summary>
		/// Gets the center of the polygon (of its points).
		/// </summary>
		/// <value>The center of the polygon.</value>
		public Vector2D Center {
			get {
				if (_cachedCenter != null) {
					return (Vector2D)_cachedCenter;
				}
				_cachedCenter = Vector2D.CenterOf(_points);
				return (Vector2D)_cachedCenter;
			}
		}
		
		/// <summary>
		/// Gets the Centroid of the polygon.
		/// </summary>
		/// <value>The Centroid of the polygon.</value>
		public Vector2D Centroid {
			get {
				if (_cachedCentroid != null) {
					return (Vector2D)_cachedCentroid;
				}
				Vector2D value = Vector2D.Zero;
				if (this.PointCount > 0) {
					for (int i = 0; i < PointCount; i++) {
						int j = (i + 1) % PointCount;
						float tmp = _points[i].X * _points[j].Y - _points[j].X * _points[i].Y;
						float a = (_points[i].X + _points[j].X) * tmp;
						float b = (_points[i].Y + _points[j].Y) * tmp;
						value += new Vector2D(a, b);
					}
					value /= (6 * Area);
				}
				_cachedCentroid = value;
				return value;
			}
		}
		
		/// <summary>
		/// Gets the axis-aligned (normal) bounding rectangle.
		/// </summary>
		/// <value>The bounding rectangle.</value>
		public Rect BoundingRect {
			get {
				if (_cachedBoundingRect != null) {
					return (Rect)_cachedBoundingRect;
				}
				_cachedBoundingRect = Rect.BoundPoints(_points);
				return (Rect)_cachedBoundingRect;
			}
		}
		
		/// <summary>
		/// Gets the minimum moving sphere to bound points.
		/// </summary>
		/// <value>The bounding circle.</value>
		public Circle BoundingCircle {
			get {
				if (_cachedBoundingCircle != null) {
					return (Circle)_cachedBoundingCircle;
				}
				_cachedBoundingCircle = Circle.BoundPoints(_points);
				return (Circle)_cachedBoundingCircle;
			}
		}

		/// <summary>
		/// Gets the centroidal bounding circle, which may not be the minimum moving sphere to bound points.
		/// </summary>
		/// <value>The centroidal bounding circle.</value>
		public Circle CentroidalBoundingCircle {
			get {
				if (_cachedCentroidalBoundingCircle != null) {
					return (Circle)_cachedCentroidalBoundingCircle;
				}
				Vector2D centroid = Centroid;
				float maxD2 = 0f;
				foreach (Vector2D p in _points) {
					float d2 = centroid.DistanceSquaredTo(p);
					if (d2 > maxD2) {
						maxD2 = d2;
					}
				}
				maxD2 = (float)Math.Sqrt(maxD2);
				_cachedCentroidalBoundingCircle = new Circle(centroid, maxD2);
				return (Circle)_cachedCentroidalBoundingCircle;
			}
		}
		
		#endregion
		
		//==========================
		//
		// CONSTRUCTION
		//
		//==========================
		#region Construction

		public Polygon(params Vector2D[] points) {
			Prepare(points);
		}

		void IAfterReflectiveDeserialize.AfterReflectiveDeserialize() {
			Prepare(_points);
		}
		#endregion

		//==========================
		//
		// PUBLIC METHODS
		//
		//==========================
		#region Public Methods

		#region IEquatable and IComparable

		public override bool Equals(object obj) {
			Polygon poly = obj as Polygon;
			return poly != null && this.Equals(poly);
		}
		
		public bool Equals(Polygon p) {
			if ((object)this == (object)p) {
				return true;
			}
			if ((object)p == null) {
				return false;
			}
			Vector2D[] ourPoints = this._points;
			Vector2D[] theirPoints = p._points;
			if (ourPoints.Length != theirPoints.Length) {
				return false;
			}
			return (!(ourPoints.Where((point, i) => point != theirPoints[i])).Any());
		}
		
		int IComparable.CompareTo(object obj) {
			return this.CompareTo((Polygon)obj);
		}
		
		public int CompareTo(Polygon p) {
			if (p == null) {
				throw new ArgumentNullException("p");
			}
			if ((object)this == (object)p) {
				return 0;
			}
			Vector2D[] ourPoints = this._points;
			Vector2D[] theirPoints = p._points;
			if (ourPoints.Length > theirPoints.Length) {
				return 1;
			}
			if (ourPoints.Length < theirPoints.Length) {
				return -1;
			}
			for (int i = 0; i < ourPoints.Length; i++) {
				int diff = ourPoints[i].CompareTo(theirPoints[i]);
				if (diff != 0) {
					return diff;
				}
			}
			return 0;
		}

		#endregion
		
		/// <summary>
		/// Serves as a hash function for a <see cref="Halfling.Geometry.Polygon"/> object.
		/// Returns a hash function base on all points of the polygon.
		/// </summary>
		/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
		public override int GetHashCode() {
			int hash = 17;
			for (int i = 0; i < _points.Length; i++) {
				hash = hash * 23 + _points[i].GetHashCode();
			}
			return hash;
		}
		
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="Polygon"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="Polygon"/>.</returns>
		public override string ToString() {
			var sb = new StringBuilder();
			sb.Append("{");
			bool first = true;
			foreach (Vector2D p in _points) {
				if (!first) {
					sb.Append(",");
				} else {
					first = false;
				}
				sb.Append(p.ToString());
			}
			sb.Append("}");
			return sb.ToString();
		}

		public bool Contains(IShape s) {
			if (s == null) {
				throw new ArgumentNullException("s");
			} else if (s is Vector2D) {
				return this.Contains((Vector2D)s);
			} else if (s is Segment) {
				return this.Contains((Segment)s);
			} else if (s is Circle) {
				return this.Contains((Circle)s);
			} else if (s is Rect) {
				return this.Contains((Rect)s);
			} else {
				Polygon poly = s as Polygon;
				return poly != null && this.Contains(poly);
			}
		}
		public bool Contains(Vector2D p) {
			if (!BoundingRect.Contains(p))
				return false;
			// for performance and simplicity, just trace a ray towards the right and check intersects.
			Ray r = new Ray(p, p + new Vector2D(1, 0));
			return GetEdgeContainer().FindIntersectsWith(r).Count() % 2 == 1;
		}
		public bool Contains(Segment segment) {
			if (!BoundingRect.Contains(segment))
				return false;
			return
				this.Contains(segment.Point1) && this.Contains(segment.Point2)
					&& !GetEdges().Any(delegate(Segment edge) { return edge.IntersectsWith(segment); });
		}
		public bool Contains(Circle circle) {
			if (!BoundingRect.Contains(circle))
				return false;
			return
				this.Contains(circle.Center) && !GetEdges().Any(delegate(Segment edge) {
				return edge.IntersectsWith(circle);
			});
		}
		public bool Contains(Rect rect) {
			if (!BoundingRect.Contains(rect))
				return false;
			return this.Contains(rect.TopLeft) && this.Contains(rect.TopRight) && this.Contains(rect.BottomLeft) && this.Contains(rect.BottomRight)
				&& !GetEdges().Any(delegate(Segment edge) {
				return edge.IntersectsWith(rect);
			});
		}
		public bool Contains(Polygon poly) {
			if (!BoundingRect.Contains(poly))
				return false;
			return poly.GetEdges().All(this.Contains);
		}

		public bool IntersectsWith(IShape s) {
			if (s == null) {
				throw new ArgumentNullException("s");
			} else if (s is Vector2D) {
				return this.Contains((Vector2D)s);
			} else if (s is Segment) {
				return this.IntersectsWith((Segment)s);
			} else if (s is Ray) {
				return this.IntersectsWith((Ray)s);
			} else if (s is Line) {
				return this.IntersectsWith((Line)s);
			} else if (s is Circle) {
				return this.IntersectsWith((Circle)s);
			} else if (s is Rect) {
				return this.IntersectsWith((Rect)s);
			} else {
				Polygon poly = s as Polygon;
				return poly != null && this.IntersectsWith(poly);
			}
		}
		public bool IntersectsWith(Segment segment) {
			if (!BoundingCircle.IntersectsWith(segment))
				return false;
			if (this.Contains(segment.Point1)) {
				return true;
			}
			if (this.Contains(segment.Point2)) {
				return true;
			}
			return GetEdges().Any(delegate(Segment edge) {
				return edge.IntersectsWith(segment);
			});
		}
		public bool IntersectsWith(Ray ray) {
			if (!BoundingCircle.IntersectsWith(ray))
				return false;
			if (this.Contains(ray.Point1)) {
				return true;
			}
			return GetEdges().Any(delegate(Segment edge) {
				return edge.IntersectsWith(ray);
			});
		}
		public bool IntersectsWith(Line line) {
			if (!BoundingCircle.IntersectsWith(line))
				return false;
			return GetEdges().Any(delegate(Segment edge) {
				return edge.IntersectsWith(line);
			});
		}
		public bool IntersectsWith(Circle circle) {
			if (!BoundingCircle.IntersectsWith(circle))
				return false;
			if (this.Contains(circle) || circle.Contains(this)) {
				return true;
			}
			return GetEdges().Any(delegate(Segment edge) {
				return edge.IntersectsWith(circle);
			});
		}
		public bool IntersectsWith(Rect rect) {
			if (!BoundingRect.IntersectsWith(rect))
				return false;
			if (this.Contains(rect) || rect.Contains(this)) {
				return true;
			}
			return GetEdges().Any(delegate(Segment edge) {
				return edge.IntersectsWith(rect);
			});
		}
		public bool IntersectsWith(Polygon poly) {
			if (!BoundingCircle.IntersectsWith(poly))
				return false;
			if (this.Contains(poly) || poly.Contains(this)) {
				return true;
			}
			return GetEdges().Any(delegate(Segment edge) {
				return edge.IntersectsWith(poly);
			});
		}

		IShape IShape.FindIntersection(IShape s) {
			throw new NotSupportedException("FindIntersection not supported for Polygons.");
		}

		public IEnumerable<Segment> FindAt(IShape pos) {
			return GetEdgeContainer().FindAt(pos).Select((geo) => geo.Position);
		}
		public IEnumerable<Segment> FindWithin(IShape area) {
			return GetEdgeContainer().FindWithin(area).Select((geo) => geo.Position);
		}
		public IEnumerable<Segment> FindContains(IShape area) {
			return GetEdgeContainer().FindContains(area).Select((geo) => geo.Position);
		}
		public IEnumerable<Segment> FindIntersectsWith(IShape area) {
			return GetEdgeContainer().FindIntersectsWith(area).Select((geo) => geo.Position);
		}

		public float DistanceTo(IShape s) {
			if (s == null) {
				throw new ArgumentNullException("s");
			} else if (s is Vector2D) {
				return this.DistanceTo((Vector2D)s);
			} else if (s is Segment) {
				return this.DistanceTo((Segment)s);
			} else if (s is Ray) {
				return this.DistanceTo((Ray)s);
			} else if (s is Line) {
				return this.DistanceTo((Line)s);
			} else if (s is Circle) {
				return this.DistanceTo((Circle)s);
			} else if (s is Rect) {
				return this.DistanceTo((Rect)s);
			} else {
				Polygon poly = s as Polygon;
				if (poly != null)
					return this.DistanceTo(poly);
				throw new NotSupportedException("DistanceTo type not supported.");
			}
		}
		public float DistanceSquaredTo(IShape s) {
			if (s == null) {
				throw new ArgumentNullException("s");
			} else if (s is Vector2D) {
				return this.DistanceSquaredTo((Vector2D)s);
			} else if (s is Segment) {
				return this.DistanceSquaredTo((Segment)s);
			} else if (s is Ray) {
				return this.DistanceSquaredTo((Ray)s);
			} else if (s is Line) {
				return this.DistanceSquaredTo((Line)s);
			} else if (s is Circle) {
				return this.DistanceSquaredTo((Circle)s);
			} else if (s is Rect) {
				return this.DistanceSquaredTo((Rect)s);
			} else {
				Polygon poly = s as Polygon;
				if (poly != null)
					return this.DistanceSquaredTo(poly);
				throw new NotSupportedException("DistanceToSquared type not supported.");
			}
		}
		public float DistanceTo(Vector2D point) {
			if (this.Contains(point))
				return 0;
			float result = float.MaxValue;
			foreach (Segment edge in GetEdges()) {
				float r = edge.DistanceTo(point);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}
		public float DistanceSquaredTo(Vector2D point) {
			if (this.Contains(point))
				return 0;
			float result = float.MaxValue;
			foreach (Segment edge in GetEdges()) {
				float r = edge.DistanceSquaredTo(point);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}
		public float DistanceTo(Segment seg) {
			if (this.IntersectsWith(seg))
				return 0;
			float result = float.MaxValue;
			foreach (Segment edge in GetEdges()) {
				float r = edge.DistanceTo(seg);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}
		public float DistanceSquaredTo(Segment seg) {
			if (this.IntersectsWith(seg))
				return 0;
			float result = float.MaxValue;
			foreach (Segment edge in GetEdges()) {
				float r = edge.DistanceSquaredTo(seg);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}
		public float DistanceTo(Ray ray) {
			if (this.IntersectsWith(ray))
				return 0;
			float result = float.MaxValue;
			foreach (Segment edge in GetEdges()) {
				float r = edge.DistanceTo(ray);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}
		public float DistanceSquaredTo(Ray ray) {
			if (this.IntersectsWith(ray))
				return 0;
			float result = float.MaxValue;
			foreach (Segment edge in GetEdges()) {
				float r = edge.DistanceSquaredTo(ray);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}
		public float DistanceTo(Line line) {
			if (this.IntersectsWith(line))
				return 0;
			float result = float.MaxValue;
			foreach (Vector2D p in _points) {
				float r = p.DistanceTo(line);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}
		public float DistanceSquaredTo(Line line) {
			if (this.IntersectsWith(line))
				return 0;
			float result = float.MaxValue;
			foreach (Vector2D p in _points) {
				float r = p.DistanceSquaredTo(line);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}
		public float DistanceTo(Circle circle) {
			return Math.Max(this.DistanceTo(circle.Center) - circle.Radius, 0);
		}
		public float DistanceSquaredTo(Circle circle) {
			float distance = this.DistanceTo(circle);
			return distance * distance;
		}
		public float DistanceTo(Rect rect) {
			if (this.IntersectsWith(rect))
				return 0;
			float result = float.MaxValue;
			foreach (Segment edge in GetEdges()) {
				float r = edge.DistanceTo(rect);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}
		public float DistanceSquaredTo(Rect rect) {
			if (this.IntersectsWith(rect))
				return 0;
			float result = float.MaxValue;
			foreach (Segment edge in GetEdges()) {
				float r = edge.DistanceSquaredTo(rect);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}
		public float DistanceTo(Polygon poly) {
			if (poly == null) {
				throw new ArgumentNullException("poly");
			}
			if (this.IntersectsWith(poly))
				return 0;
			float result = float.MaxValue;
			foreach (Segment edge in this.GetEdges()) {
				float r = edge.DistanceTo(poly);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}
		public float DistanceSquaredTo(Polygon poly) {
			if (poly == null) {
				throw new ArgumentNullException("poly");
			}
			if (this.IntersectsWith(poly))
				return 0;
			float result = float.MaxValue;
			foreach (Segment edge in this.GetEdges()) {
				float r = edge.DistanceSquaredTo(poly);
				if (r == 0)
					return 0;
				if (r < result) {
					result = r;
				}
			}
			return result;
		}

		#region IBounded Children

		/// <summary>
		/// Determines if the polygon is fully to the left of a given x coordinate.
		/// </summary>
		/// <param name="x">The x-coordinate.</param>
		/// <returns><c>true</c> if the bounding rect is fully to the left of x; otherwise, <c>false</c>.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsLeftOf(float x) {
			return BoundingRect.IsLeftOf(x);
		}
		/// <summary>
		/// Determines if the polygon is fully to the right of a given x coordinate.
		/// </summary>
		/// <param name="x">The x-coordinate.</param>
		/// <returns><c>true</c> if the bounding rect is fully to the right of x; otherwise, <c>false</c>.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsRightOf(float x) {
			return BoundingRect.IsRightOf(x);
		}
		/// <summary>
		/// Determines if the polygon is fully above a given y coordinate.
		/// </summary>
		/// <param name="y">The y-coordinate.</param>
		/// <returns><c>true</c> if the bounding rect is fully above y; otherwise, <c>false</c>.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsAbove(float y) {
			return BoundingRect.IsAbove(y);
		}
		/// <summary>
		/// Determines if the polygon is fully below a given y coordinate.
		/// </summary>
		/// <param name="y">The y-coordinate.</param>
		/// <returns><c>true</c> if the bounding rect is fully below y; otherwise, <c>false</c>.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsBelow(float y) {
			return BoundingRect.IsBelow(y);
		}
		#endregion

		#region I2DTransformable
		/// <summary>
		/// Translates the Polygon by the specified translation vector.
		/// </summary>
		/// <param name="v">The value to translate by.</param>
		public Polygon Translate(Vector2D v) {
			if (v == Vector2D.Zero)
				return this;
			int N = PointCount;
			Vector2D[] newPoints = (Vector2D[])_points.Clone();
			for (int i = 0; i < N; i++) {
				newPoints[i] = _points[i] + v;
			}
			var nPoly = new Polygon(newPoints);
			// copy non-location-specific cached values.
			nPoly._cachedArea = _cachedArea;
			nPoly._cachedMoi = _cachedMoi;
			nPoly._cachedPerimeter = _cachedPerimeter;
			// transform location-specific cached values.
			if (_cachedCenter != null)
				nPoly._cachedCenter = _cachedCenter + v;
			if (_cachedCentroid != null)
				nPoly._cachedCentroid = _cachedCentroid + v;
			if (_cachedBoundingRect != null)
				nPoly._cachedBoundingRect = new Rect(_cachedBoundingRect.Value.Location + v, _cachedBoundingRect.Value.Size);
			if (_cachedBoundingCircle != null)
				nPoly._cachedBoundingCircle = new Circle(_cachedBoundingCircle.Value.Center + v, _cachedBoundingCircle.Value.Radius);
			if (_cachedCentroidalBoundingCircle != null)
				nPoly._cachedCentroidalBoundingCircle = new Circle(_cachedCentroidalBoundingCircle.Value.Center + v, _cachedCentroidalBoundingCircle.Value.Radius);
			return nPoly;
		}

		/// <summary>
		/// Scales the Polygon component-wise relative to the origin.
		/// </summary>
		/// <param name="v">The factor to scale by.</param>
		public Polygon Scale(Vector2D v) {
			if (v == Vector2D.Zero)
				return this;
			int N = PointCount;
			Vector2D[] newPoints = (Vector2D[])_points.Clone();
			for (int i = 0; i < N; i++) {
				newPoints[i] = Vector2D.ComponentMultiply(_points[i], v);
			}
			var nPoly = new Polygon(newPoints);
			// transform cached values.
			if (_cachedArea != null)
				nPoly._cachedArea = _cachedArea * v.X * v.Y;
			if (_cachedCenter != null)
				nPoly._cachedCenter = Vector2D.ComponentMultiply((Vector2D)_cachedCenter, v);
			if (_cachedCentroid != null)
				nPoly._cachedCentroid = Vector2D.ComponentMultiply((Vector2D)_cachedCentroid, v);
			return nPoly;
		}
		
		/// <summary>
		/// Rotates the Polygon around the origin.
		/// </summary>
		/// <param name="radians">The number of radians to rotate by.</param>
		public Polygon Rotate(float radians) {
			return this.RotateAround(Vector2D.Zero, radians);
		}
		
		/// <summary>
		/// Rotates the Polygon around the specified point.
		/// </summary>
		/// <param name="point">The point to rotate around.</param>
		/// <param name="radians">The number of radians to rotate by.</param>
		public Polygon RotateAround(Vector2D point, float radians) {
			if (radians == 0f)
				return this;
			int N = PointCount;
			Vector2D[] newPoints = (Vector2D[])_points.Clone();
			for (int i = 0; i < N; i++) {
				newPoints[i] = _points[i].RotateAround(point, radians);
			}
			var nPoly = new Polygon(newPoints);
			// copy non-location-specific cached values.
			nPoly._cachedArea = _cachedArea;
			nPoly._cachedMoi = _cachedMoi;
			nPoly._cachedPerimeter = _cachedPerimeter;
			// transform location-specific cached values.
			if (_cachedCenter != null && (_cachedCenter.Value.X == point.X && _cachedCenter.Value.Y == point.Y))
				nPoly._cachedCenter = _cachedCenter;
			if (_cachedCentroid != null && (_cachedCentroid.Value.X == point.X && _cachedCentroid.Value.Y == point.Y))
				nPoly._cachedCentroid = _cachedCentroid;
			return nPoly;
		}
		
		#endregion
		
		/// <summary>
		/// Gets the moment of inertia around the specified point, assuming a mass of 1.
		/// </summary>
		/// <param name="loc">The point to get the moment of inertia from.</param>
		/// <returns>The moment of inertia around the specified point, assuming a mass of 1.</returns>
		public float GetMomentOfIntertia(Vector2D loc) {
			float numera = 0;
			float denom = 0;
			for (int i = 0; i < PointCount; i++) {
				int j = (i + 1) % PointCount;
				var vi = _points[i] - loc;
				var vf = _points[j] - loc;
				float D = Vector2D.CrossProduct(vf, vi);
				float Ivi = vf.MagnitudeSquared + Vector2D.DotProduct(vf, vi) + vi.MagnitudeSquared;
				numera += D * Ivi;
				denom += D;
			}
			return numera / (denom * 6);
		}

		#endregion
		
		//==========================
		//
		// PRIVATE METHODS
		//
		//==========================
		#region Private Methods

		#region Shortcuts

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(Polygon p1, Polygon p2) {
			return object.Equals(p1, p2);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(Polygon p1, Polygon p2) {
			return !object.Equals(p1, p2);
		}

		#endregion
		
		void Prepare(Vector2D[] points) {
			if (points != null) {
				_points = (Vector2D[])points.Clone();
			} else {
				_points = new Vector2D[0];
			}
		}
		Segment[] GetEdges() {
			if (_edges == null) {
				int N = this.PointCount;
				_edges = new Segment[N];
				if (N > 0) {
					for (int i = 0; i < N - 1; i++) {
						_edges[i] = new Segment(_points[i], _points[i + 1]);
					}
					_edges[N - 1] = new Segment(_points[N - 1], _points[0]);
				}
			}
			return _edges;
		}
		
		IContainer<object, Segment> GetEdgeContainer() {
			if (_edgeContainer == null) {
				// special shape tester for the ray (which is a half line!)
				_edgeContainer = new GeoTree<object, Segment>(GetEdges().Select((edge) => new Geo<object, Segment>(null, edge)), RaySegmentTester.Instance);
			}
			return _edgeContainer;
		}

		class RaySegmentTester : ShapeTester<IShape, Segment> {
			public static readonly RaySegmentTester Instance = new RaySegmentTester();
			private RaySegmentTester() {
			}
			public override bool SearchIntersectsWithPos(IShape search, Segment edge) {
				Ray ray = (Ray)search;
				// deal with cases where horizontal segments would not intersect the ray properly.
				if (edge.Point1.Y == ray.Point1.Y && edge.Point1.X >= ray.Point1.X)
					edge.Point1.Y += 0.0001f;
				if (edge.Point2.Y == ray.Point1.Y && edge.Point2.X >= ray.Point1.X)
					edge.Point2.Y += 0.0001f;
				return ray.IntersectsWith(edge);
			}
		}
		#endregion
	}
}
