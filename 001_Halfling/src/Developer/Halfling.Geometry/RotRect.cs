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
using System;
using System.Drawing;
using System.IO;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry {
	/// <summary>
	/// An axis aligned rectangle that also has a rotation.
	/// </summary>
	[ReflectiveSerialization( Explicit = true )]
	public partial struct RotRect : IComparable, IFormattable, IBinarySerializable, IBinaryContentDeserializable {
		/// <summary>
		/// Creates a copy of this instance without the rotation.
		/// </summary>
		public Rect Rect {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return new Rect( X, Y, Width, Height );
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set {
				X = value.X;
				Y = value.Y;
				Width = value.Width;
				Height = value.Height;
			}
		}

		/// <summary>
		/// The position of the left edge.
		/// Setting this value will move this rectangle while preserving its width.
		/// </summary>
		public float Left {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return X;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set {
				if(!value.Equals( X )) {
					Width = Right - value;
					if(Rotation == Direction.Zero)
						X = value;
					else
						Location = Location + new Vector2D( value - X, 0 ).RotateAroundOrigin( (float)Rotation );
				}
			}
		}

		/// <summary>
		/// The position of the right edge.
		/// Setting this value will move this rectangle while preserving its width.
		/// </summary>
		public float Right {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return X + Width;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set {
				Width = value - X;
			}
		}

		/// <summary>
		/// The position of the top edge.
		/// Setting this value will move this rectangle while preserving its height.
		/// </summary>
		public float Top {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return Y;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set {
				if(!value.Equals( Y )) {
					Height = Bottom - value;
					if(Rotation == Direction.Zero)
						Y = value;
					else
						Location = Location + new Vector2D( 0, value - Y ).RotateAroundOrigin( (float)Rotation );
				}
			}
		}

		/// <summary>
		/// The position of the bottom edge.
		/// Setting this value will move this rectangle while preserving its height.
		/// </summary>
		public float Bottom {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return Y + Height;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set {
				Height = value - Y;
			}
		}

		/// <summary>
		/// The position of the corner of this <see cref="RotRect"/>. Identical to <see cref="Corner1"/>.
		/// Read or write.
		/// </summary>
		public Vector2D Location {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return new Vector2D( X, Y );
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set {
				X = value.X;
				Y = value.Y;
			}
		}

		/// <summary>
		/// The size of this rectangle.
		/// </summary>
		public Vector2D Size {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return new Vector2D( Width, Height );
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set {
				Width = value.X;
				Height = value.Y;
			}
		}

		/// <summary>
		/// The position of the center of this <see cref="RotRect"/>.
		/// This is calculated from the <see cref="Location"/> and <see cref="Size"/> of this rectangle.
		/// Read or write.
		/// </summary>
		public Vector2D Center {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return Rect.Center.RotateAround( Location, (float)Rotation );
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set {
				Location = value - (Size / 2).RotateAroundOrigin( (float)Rotation );
			}
		}

		/// <summary>
		/// Area of this shape in square pixels.
		/// </summary>
		public float Area {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return Width * Height;
			}
		}

		/// <summary>
		/// Perimeter of this shape in pixels.
		/// </summary>
		public float Perimeter {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return Width * 2 + Height * 2;
			}
		}

		/// <summary>
		/// Whether the width and height of this instance are both positive.
		/// </summary>
		public bool IsPositive {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return Width >= 0 && Height >= 0;
			}
		}

		/// <summary>
		/// Whether this instance has a rotation that isn't 0.
		/// </summary>
		public bool IsRotated {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return (float)Rotation != 0;
			}
		}

		/// <summary>
		/// The first corner of this <see cref="RotRect"/>. Identical to <see cref="Location"/>.
		/// </summary>
		public Vector2D Corner1 {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return Location;
			}
		}

		/// <summary>
		/// The second corner of this <see cref="RotRect"/>. This is the corner at the right and top before rotation.
		/// </summary>
		public Vector2D Corner2 {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return new Vector2D( Right, Top ).RotateAround( Location, (float)Rotation );
			}
		}

		/// <summary>
		/// The third corner of this <see cref="RotRect"/>. This is the corner at the left and bottom before rotation.
		/// </summary>
		public Vector2D Corner3 {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return new Vector2D( Left, Bottom ).RotateAround( Location, (float)Rotation );
			}
		}

		/// <summary>
		/// The fourth corner of this <see cref="RotRect"/>. This is the corner at the right and bottom before rotation.
		/// </summary>
		public Vector2D Corner4 {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return new Vector2D( Right, Bottom ).RotateAround( Location, (float)Rotation );
			}
		}

		/// <summary>
		/// The first edge of this <see cref="RotRect"/>. This is the edge between <see cref="Corner1"/> and <see cref="Corner2"/>.
		/// </summary>
		public Segment Edge1 {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return new Segment( Corner1, Corner2 );
			}
		}

		/// <summary>
		/// The second edge of this <see cref="RotRect"/>. This is the edge between <see cref="Corner3"/> and <see cref="Corner1"/>.
		/// </summary>
		public Segment Edge2 {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return new Segment( Corner3, Corner1 );
			}
		}

		/// <summary>
		/// The third edge of this <see cref="RotRect"/>. This is the edge between <see cref="Corner2"/> and <see cref="Corner4"/>.
		/// </summary>
		public Segment Edge3 {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				GetCorners( out _, out Vector2D c2, out _, out Vector2D c4 );
				return new Segment( c2, c4 );
			}
		}

		/// <summary>
		/// The fourth edge of this <see cref="RotRect"/>. This is the edge between <see cref="Corner3"/> and <see cref="Corner4"/>.
		/// </summary>
		public Segment Edge4 {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				GetCorners( out _, out _, out Vector2D c3, out Vector2D c4 );
				return new Segment( c3, c4 );
			}
		}

		/// <summary>
		/// A <see cref="Geometry.Circle"/> that surrounds this instance as tightly and precisely as possible.
		/// </summary>
		public Circle BoundingCircle {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				return new Circle( Center, Center.DistanceTo( Location ) );
			}
		}

		/// <summary>
		/// A <see cref="Rect"/> that surrounds this instance as tightly as possible.
		/// </summary>
		public Rect BoundingRect {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get {
				GetCorners( out Vector2D c1, out Vector2D c2, out Vector2D c3, out Vector2D c4 );
				return Rect.BoundPoints( c1, c2, c3, c4 );
			}
		}

		static RotRect() {
			Zero = default( RotRect );
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RotRect"/> struct with the specified values.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public RotRect( float x, float y, float width, float height, Direction rot ) {
			X = x;
			Y = y;
			Width = width;
			Height = height;
			Rotation = rot;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RotRect"/> struct with the specified values.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public RotRect( Vector2D loc, Vector2D size, Direction rot ) {
			X = loc.X;
			Y = loc.Y;
			Width = size.X;
			Height = size.Y;
			Rotation = rot;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RotRect"/> struct with the values copied from a <see cref="Rect"/>.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public RotRect( Rect rect, Direction rot ) {
			X = rect.X;
			Y = rect.Y;
			Width = rect.Width;
			Height = rect.Height;
			Rotation = rot;
		}

		/// <inheritdoc/>
		public override bool Equals( object obj ) {
			switch(obj) {
				case RotRect rr:
					return Equals( rr );
				case Rect r:
					return Equals( r );
				default:
					return false;
			}
		}

		/// <summary>
		/// Determines whether the specified <see cref="RotRect"/> is equal to this instance.
		/// </summary>
		public bool Equals( RotRect rr ) {
			return
				X.Equals( rr.X ) &&
				Y.Equals( rr.Y ) &&
				Width.Equals( rr.Width ) &&
				Height.Equals( rr.Height ) &&
				Rotation.Equals( rr.Rotation );
		}

		/// <summary>
		/// Determines whether the specified <see cref="Rect"/> is equal to this instance.
		/// </summary>
		public bool Equals( Rect r ) {
			return
				Rotation.Equals( Direction.Zero ) &&
				X.Equals( r.X ) &&
				Y.Equals( r.Y ) &&
				Width.Equals( r.Width ) &&
				Height.Equals( r.Height );
		}

		int IComparable.CompareTo( object obj ) {
			return CompareTo( (RotRect)obj );
		}

		/// <summary>
		/// Indicates the order of this <see cref="RotRect"/> compared to another.
		/// Values closer to the start of the list of properties are considered to come earlier in the list.
		/// The order is: X, Y, Width, Height, Rotation.
		/// </summary>
		public int CompareTo( RotRect r ) {
			int c = X.CompareTo( r.X );
			if(c != 0) return c;
			c = Y.CompareTo( r.Y );
			if(c != 0) return c;
			c = Width.CompareTo( r.Width );
			if(c != 0) return c;
			c = Height.CompareTo( r.Height );
			if(c != 0) return c;
			return Rotation.CompareTo( r.Rotation );
		}

		/// <inheritdoc/>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public override int GetHashCode() {
			int result = 17;
			result = result * 23 + X.GetHashCode();
			result = result * 23 + Y.GetHashCode();
			result = result * 23 + Width.GetHashCode();
			result = result * 23 + Height.GetHashCode();
			if(Rotation != Direction.Zero)
				result = result * 23 + Rotation.GetHashCode();
			return result;
		}

		/// <summary>
		/// Creates a new instance of <see cref="RotRect"/> that is rotated around the given point by the given amount.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public RotRect RotateAround( Vector2D point, float radians ) {
			return new RotRect(
				Location.RotateAround( point, radians ),
				Size,
				Rotation + radians
			);
		}

		IShape I2DShape.RotateAround( Vector2D point, float radians ) {
			return RotateAround( point, radians );
		}

		/// <summary>
		/// Creates a new instance of <see cref="RotRect"/> that is rotated around the origin by the given amount.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public RotRect RotateAroundOrigin( float radians ) {
			return new RotRect(
				Location.RotateAroundOrigin( radians ),
				Size,
				Rotation + radians
			);
		}

		IShape I2DShape.RotateAroundOrigin( float radians ) {
			return RotateAroundOrigin( radians );
		}

		/// <summary>
		/// Creates a new instance of <see cref="RotRect"/> that is rotated around its center by the given amount.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public RotRect RotateAroundCenter( float radians ) {
			return RotateAround( Center, radians );
		}

		/// <summary>
		/// Determines whether the specified <see cref="IShape"/> is contained entirely by this instance.
		/// </summary>
		public bool Contains( IShape s ) {
			return GeometryHelpers.Contains( this, s );
		}

		/// <summary>
		/// Determines whether the specified point is contained by this instance.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool Contains( Vector2D p ) {
			if(Rotation == Direction.Zero)
				return Rect.Contains( p );
			else
				return Rect.Contains( p.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Determines whether the specified <see cref="Rect"/> is contained entirely by this instance.
		/// </summary>
		public bool Contains( Rect r ) {
			if(Rotation == Direction.Zero)
				return Rect.Contains( r );
			RotRect rr = r.RotateAround( Location, -(float)Rotation );
			rr.GetCorners( out Vector2D p1, out Vector2D p2, out Vector2D p3, out Vector2D p4 );
			Rect rect = Rect;
			return rect.Contains( p1 ) && rect.Contains( p2 ) && rect.Contains( p3 ) && rect.Contains( p4 );
		}

		/// <summary>
		/// Determines whether the specified <see cref="RotRect"/> is contained entirely by this instance.
		/// </summary>
		public bool Contains( RotRect rr ) {
			if(Rotation == Direction.Zero)
				return Rect.Contains( rr );
			return Rect.Contains( rr.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Determines whether the specified <see cref="Segment"/> is contained entirely by this instance.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool Contains( Segment segment ) {
			if(Rotation == Direction.Zero)
				return Rect.Contains( segment );
			return Rect.Contains( segment.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Determines whether the specified <see cref="Circle"/> is contained entirely by this instance.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool Contains( Circle circle ) {
			if(Rotation == Direction.Zero)
				return Rect.Contains( circle );
			return Rect.Contains( circle.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Determines whether the specified <see cref="Sector"/> is contained entirely by this instance.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool Contains( Sector sector ) {
			if(Rotation == Direction.Zero)
				return Rect.Contains( sector );
			return Rect.Contains( sector.RotateAround( Location, -(float)Rotation ) );
		}

		bool IShapeMethods<Line>.Contains( Line line ) {
			return false;
		}

		bool IShapeMethods<Ray>.Contains( Ray ray ) {
			return false;
		}

		bool IShapeMethods<IShape>.ContainedBy( IShape s ) {
			return GeometryHelpers.ContainedBy( this, s );
		}


		bool IShapeMethods<Circle>.ContainedBy( Circle circle ) {
			return circle.Contains( this );
		}

		bool IShapeMethods<Line>.ContainedBy( Line line ) {
			return line.Contains( this );
		}

		bool IShapeMethods<Ray>.ContainedBy( Ray ray ) {
			return ray.Contains( this );
		}

		bool IShapeMethods<Rect>.ContainedBy( Rect rect ) {
			return rect.Contains( this );
		}

		/// <summary>
		/// Determines whether this instance is contained entirely by the specified <see cref="RotRect"/>.
		/// </summary>
		public bool ContainedBy( RotRect rr ) {
			return rr.Contains( this );
		}

		bool IShapeMethods<Sector>.ContainedBy( Sector sector ) {
			return sector.Contains( this );
		}

		bool IShapeMethods<Segment>.ContainedBy( Segment segment ) {
			return segment.Contains( this );
		}

		bool IShapeMethods<Vector2D>.ContainedBy( Vector2D point ) {
			return Width == 0 && Height == 0 && point == Location;
		}

		/// <summary>
		/// Determines whether the specified <see cref="IShape"/> intersects this instance.
		/// </summary>
		public bool IntersectsWith( IShape s ) {
			return GeometryHelpers.IntersectsWith( this, s );
		}

		/// <summary>
		/// Determines whether the specified <see cref="Rect"/> intersects this instance.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool IntersectsWith( Rect rect ) {
			if(Rotation == Direction.Zero)
				return Rect.IntersectsWith( rect );
			if(Contains( rect ))
				return true;
			GetCorners( out Vector2D tl, out Vector2D tr, out Vector2D bl, out Vector2D br );
			if(rect.Contains( tl ) || rect.Contains( tr ) || rect.Contains( bl ) || rect.Contains( br ))
				return true;
			if(rect.IntersectsWith( new Segment( tl, tr ) ) || rect.IntersectsWith( new Segment( tl, bl ) ) || rect.IntersectsWith( new Segment( tr, br ) ) || rect.IntersectsWith( new Segment( bl, br ) ))
				return true;
			return false;
		}

		/// <summary>
		/// Determines whether the specified <see cref="RotRect"/> intersects this instance.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool IntersectsWith( RotRect rr ) {
			if(Rotation == Direction.Zero)
				return rr.IntersectsWith( Rect );
			return Rect.IntersectsWith( rr.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Determines whether the specified <see cref="Segment"/> intersects this instance.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool IntersectsWith( Segment segment ) {
			if(Rotation == Direction.Zero)
				return Rect.IntersectsWith( segment );
			return Rect.IntersectsWith( segment.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Determines whether the specified <see cref="Ray"/> intersects this instance.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool IntersectsWith( Ray ray ) {
			if(Rotation == Direction.Zero)
				return Rect.IntersectsWith( ray );
			return Rect.IntersectsWith( ray.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Determines whether the specified <see cref="Line"/> intersects this instance.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool IntersectsWith( Line line ) {
			if(Rotation == Direction.Zero)
				return Rect.IntersectsWith( line );
			return Rect.IntersectsWith( line.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Determines whether the specified <see cref="Circle"/> intersects this instance.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool IntersectsWith( Circle circle ) {
			if(Rotation == Direction.Zero)
				return Rect.IntersectsWith( circle );
			return Rect.IntersectsWith( circle.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Determines whether the specified <see cref="Sector"/> intersects this instance.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool IntersectsWith( Sector sector ) {
			if(Rotation == Direction.Zero)
				return Rect.IntersectsWith( sector );
			return Rect.IntersectsWith( sector.RotateAround( Location, -(float)Rotation ) );
		}

		bool IShapeMethods<Vector2D>.IntersectsWith( Vector2D point ) {
			return Contains( point );
		}

		/// <summary>
		/// Finds what is common in the specified <see cref="IShape"/> and this instance.
		/// Returns null if there is no intersection.
		/// </summary>
		public IShape FindIntersection( IShape s ) {
			return GeometryHelpers.FindIntersection( this, s );
		}

		/// <summary>
		/// Finds what is common to both the specified <see cref="Segment"/> and this instance.
		/// Returns null or empty if there is no intersection.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Segment? FindIntersection( Segment segment ) {
			if(Rotation == Direction.Zero)
				return Rect.FindIntersection( segment );
			return Rect.FindIntersection( segment.RotateAround( Location, -(float)Rotation ) )
				?.RotateAround( Location, (float)Rotation );
		}

		IShape IShapeMethods<Segment>.FindIntersection( Segment s ) {
			return FindIntersection( s );
		}

		/// <summary>
		/// Finds what is common to both the specified <see cref="Ray"/> and this instance.
		/// Returns null or empty if there is no intersection.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Segment? FindIntersection( Ray ray ) {
			if(Rotation == Direction.Zero)
				return Rect.FindIntersection( ray );
			return Rect.FindIntersection( ray.RotateAround( Location, -(float)Rotation ) )
				?.RotateAround( Location, (float)Rotation );
		}

		IShape IShapeMethods<Ray>.FindIntersection( Ray s ) {
			return FindIntersection( s );
		}

		/// <summary>
		/// Finds what is common to both the specified <see cref="Line"/> and this instance.
		/// Returns null or empty if there is no intersection.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Segment? FindIntersection( Line line ) {
			if(Rotation == Direction.Zero)
				return Rect.FindIntersection( line );
			return Rect.FindIntersection( line.RotateAround( Location, -(float)Rotation ) )
				?.RotateAround( Location, (float)Rotation );
		}

		IShape IShapeMethods<Line>.FindIntersection( Line s ) {
			return FindIntersection( s );
		}

		IShape IShapeMethods<Vector2D>.FindIntersection( Vector2D point ) {
			return Contains( point ) ? (IShape)point : null;
		}

		/// <summary>
		/// Calculates the shortest pixel distance between the specified <see cref="IShape"/> and this instance.
		/// Returns 0 if there is an intersection.
		/// </summary>
		public float DistanceTo( IShape s ) {
			return GeometryHelpers.DistanceTo( this, s );
		}

		/// <summary>
		/// A faster version of <see cref="DistanceTo(IShape)" /> when only relative distances are important.
		/// </summary>
		public float DistanceSquaredTo( IShape s ) {
			return GeometryHelpers.DistanceSquaredTo( this, s );
		}

		/// <summary>
		/// Calculates the shortest pixel distance between the specified <see cref="Vector2D"/> and this instance.
		/// Returns 0 if there is an intersection.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public float DistanceTo( Vector2D point ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceTo( point );
			return Rect.DistanceTo( point.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// A faster version of <see cref="DistanceTo(Vector2D)" /> when only relative distances are important.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public float DistanceSquaredTo( Vector2D point ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceSquaredTo( point );
			return Rect.DistanceSquaredTo( point.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Calculates the shortest pixel distance between the specified <see cref="Segment"/> and this instance.
		/// Returns 0 if there is an intersection.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public float DistanceTo( Segment seg ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceTo( seg );
			return Rect.DistanceTo( seg.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// A faster version of <see cref="DistanceTo(Segment)" /> when only relative distances are important.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public float DistanceSquaredTo( Segment seg ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceSquaredTo( seg );
			return Rect.DistanceSquaredTo( seg.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Calculates the shortest pixel distance between the specified <see cref="Ray"/> and this instance.
		/// Returns 0 if there is an intersection.
		/// </summary>
		public float DistanceTo( Ray ray ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceTo( ray );
			return Rect.DistanceTo( ray.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// A faster version of <see cref="DistanceTo(Ray)"/> when only relative distances are important.
		/// </summary>
		public float DistanceSquaredTo( Ray ray ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceSquaredTo( ray );
			return Rect.DistanceSquaredTo( ray.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Calculates the shortest pixel distance between the specified <see cref="Line"/> and this instance.
		/// Returns 0 if there is an intersection.
		/// </summary>
		public float DistanceTo( Line line ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceTo( line );
			return Rect.DistanceTo( line.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// A faster version of <see cref="DistanceTo(Line)"/> when only relative distances are important.
		/// </summary>
		public float DistanceSquaredTo( Line line ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceSquaredTo( line );
			return Rect.DistanceSquaredTo( line.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Calculates the shortest pixel distance between the specified <see cref="Circle"/> and this instance.
		/// Returns 0 if there is an intersection.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public float DistanceTo( Circle circle ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceTo( circle );
			return Rect.DistanceTo( circle.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// A faster version of <see cref="DistanceTo(Circle)"/> when only relative distances are important.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public float DistanceSquaredTo( Circle circle ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceSquaredTo( circle );
			return Rect.DistanceSquaredTo( circle.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Calculates the shortest pixel distance between the specified <see cref="Sector"/> and this instance.
		/// Returns 0 if there is an intersection.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public float DistanceTo( Sector sector ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceTo( sector );
			return Rect.DistanceTo( sector.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// A faster version of <see cref="DistanceTo(Sector)"/> when only relative distances are important.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public float DistanceSquaredTo( Sector sector ) {
			if(Rotation == Direction.Zero)
				return Rect.DistanceSquaredTo( sector );
			return Rect.DistanceSquaredTo( sector.RotateAround( Location, -(float)Rotation ) );
		}

		/// <summary>
		/// Calculates the shortest pixel distance between the specified <see cref="Rect"/> and this instance.
		/// Returns 0 if there is an intersection.
		/// </summary>
		public float DistanceTo( Rect rect ) {
			if(IntersectsWith( rect ))
				return 0;
			GetEdges( out Segment s1, out Segment s2, out Segment s3, out Segment s4 );
			return Mathx.Min( Mathx.Min( rect.DistanceTo( s1 ), rect.DistanceTo( s2 ) ), Mathx.Min( rect.DistanceTo( s3 ), rect.DistanceTo( s4 ) ) );
		}

		/// <summary>
		/// A faster version of <see cref="DistanceTo(Rect)"/> when only relative distances are important.
		/// </summary>
		public float DistanceSquaredTo( Rect rect ) {
			if(IntersectsWith( rect ))
				return 0;
			GetEdges( out Segment s1, out Segment s2, out Segment s3, out Segment s4 );
			return Mathx.Min( Mathx.Min( rect.DistanceSquaredTo( s1 ), rect.DistanceSquaredTo( s2 ) ), Mathx.Min( rect.DistanceSquaredTo( s3 ), rect.DistanceSquaredTo( s4 ) ) );
		}

		/// <summary>
		/// Calculates the shortest pixel distance between the specified <see cref="RotRect"/> and this instance.
		/// Returns 0 if there is an intersection.
		/// </summary>
		public float DistanceTo( RotRect rr ) {
			if(IntersectsWith( rr ))
				return 0;
			if(CompareTo( rr ) <= 0) { // if this instance comes first
				GetEdges( out Segment s1, out Segment s2, out Segment s3, out Segment s4 );
				return Mathx.Min( Mathx.Min( rr.DistanceTo( s1 ), rr.DistanceTo( s2 ) ), Mathx.Min( rr.DistanceTo( s3 ), rr.DistanceTo( s4 ) ) );
			} else {
				rr.GetEdges( out Segment s1, out Segment s2, out Segment s3, out Segment s4 );
				return Mathx.Min( Mathx.Min( DistanceTo( s1 ), DistanceTo( s2 ) ), Mathx.Min( DistanceTo( s3 ), DistanceTo( s4 ) ) );
			}
		}

		/// <summary>
		/// A faster version of <see cref="DistanceTo(RotRect)"/> when only relative distances are important.
		/// </summary>
		public float DistanceSquaredTo( RotRect rr ) {
			if(IntersectsWith( rr ))
				return 0;
			if(CompareTo( rr ) <= 0) { // if this instance comes first
				GetEdges( out Segment s1, out Segment s2, out Segment s3, out Segment s4 );
				return Mathx.Min( Mathx.Min( rr.DistanceSquaredTo( s1 ), rr.DistanceSquaredTo( s2 ) ), Mathx.Min( rr.DistanceSquaredTo( s3 ), rr.DistanceSquaredTo( s4 ) ) );
			} else {
				rr.GetEdges( out Segment s1, out Segment s2, out Segment s3, out Segment s4 );
				return Mathx.Min( Mathx.Min( DistanceSquaredTo( s1 ), DistanceSquaredTo( s2 ) ), Mathx.Min( DistanceSquaredTo( s3 ), DistanceSquaredTo( s4 ) ) );
			}
		}

		/// <summary>
		/// Determines whether all four corners of this <see cref="RotRect"/> are left of the specified X coordinate.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool IsLeftOf( float x ) {
			GetCorners( out Vector2D p1, out Vector2D p2, out Vector2D p3, out Vector2D p4 );
			return p1.IsLeftOf( x ) && p2.IsLeftOf( x ) && p3.IsLeftOf( x ) && p4.IsLeftOf( x );
		}

		/// <summary>
		/// Determines whether all four corners of this <see cref="RotRect"/> are right of the specified X coordinate.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool IsRightOf( float x ) {
			GetCorners( out Vector2D p1, out Vector2D p2, out Vector2D p3, out Vector2D p4 );
			return p1.IsRightOf( x ) && p2.IsRightOf( x ) && p3.IsRightOf( x ) && p4.IsRightOf( x );
		}

		/// <summary>
		/// Determines whether all four corners of this <see cref="RotRect"/> are above the specified Y coordinate.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool IsAbove( float y ) {
			GetCorners( out Vector2D p1, out Vector2D p2, out Vector2D p3, out Vector2D p4 );
			return p1.IsAbove( y ) && p2.IsAbove( y ) && p3.IsAbove( y ) && p4.IsAbove( y );
		}

		/// <summary>
		/// Determines whether all four corners of this <see cref="RotRect"/> are below the specified Y coordinate.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool IsBelow( float y ) {
			GetCorners( out Vector2D p1, out Vector2D p2, out Vector2D p3, out Vector2D p4 );
			return p1.IsBelow( y ) && p2.IsBelow( y ) && p3.IsBelow( y ) && p4.IsBelow( y );
		}

		/// <summary>
		/// Increases or decreases the height and width of this instance by the specified amount, while keeping the position arround the center the same.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public RotRect Inflate( float x, float y ) {
			RotRect result = this;
			result.Left -= x;
			result.Right += x;
			result.Top -= y;
			result.Bottom += y;
			return result;
		}

		/// <summary>
		/// Increases or decreases the height and width of this instance by the specified amount, while keeping the position arround the center the same.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public RotRect Inflate( Vector2D s ) {
			return Inflate( s.X, s.Y );
		}

		/// <summary>
		/// Makes it so the width and height are always positive by swapping the edges if this is not already the case.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public RotRect Regularize() {
			RotRect result = this;
			if(result.Width < 0) {
				var temp = -result.Width;
				result.Left = result.Right;
				result.Width = temp;
			}
			if(result.Height < 0) {
				var temp = -result.Height;
				result.Top = result.Bottom;
				result.Height = temp;
			}
			return result;
		}

		/// <summary>
		/// Returns the nearest point to the point specified that is inside this rectangle.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Vector2D ClampPoint( Vector2D point ) {
			point = point.RotateAround( Location, -(float)Rotation );
			point = Rect.ClampPoint( point );
			point = point.RotateAround( Location, (float)Rotation );
			return point;
		}

		/// <summary>
		/// Returns the position of each of the four corners of this <see cref="RotRect"/> and their relative positions as determined by the <see cref="Rotation"/>.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void GetCorners( out Vector2D corner1, out Vector2D corner2, out Vector2D corner3, out Vector2D corner4 ) {
			corner1 = Location;
			float cos = Mathx.Cos( (float)Rotation );
			float sin = Mathx.Sin( (float)Rotation );
			Vector2D temp;
			temp = new Vector2D( Right, Top ) - corner1;
			corner2 = new Vector2D( temp.X * cos - temp.Y * sin, temp.X * sin + temp.Y * cos ) + corner1;
			temp = new Vector2D( Left, Bottom ) - corner1;
			corner3 = new Vector2D( temp.X * cos - temp.Y * sin, temp.X * sin + temp.Y * cos ) + corner1;
			temp = new Vector2D( Right, Bottom ) - corner1;
			corner4 = new Vector2D( temp.X * cos - temp.Y * sin, temp.X * sin + temp.Y * cos ) + corner1;
		}

		/// <summary>
		/// Returns the position of each of the four edges of this <see cref="RotRect"/> and their relative positions as determined by the <see cref="Rotation"/>.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void GetEdges( out Segment edge1, out Segment edge2, out Segment edge3, out Segment edge4 ) {
			GetCorners( out Vector2D c1, out Vector2D c2, out Vector2D c3, out Vector2D c4 );
			edge1 = new Segment( c1, c2 );
			edge2 = new Segment( c1, c3 );
			edge3 = new Segment( c2, c4 );
			edge4 = new Segment( c3, c4 );
		}

		/// <summary>
		/// Returns the value of these properties in the form "{X=...,Y=...,Width=...,Height=...,Rotation=...}".
		/// Uses the standard formatting for floats.
		/// </summary>
		public override string ToString() {
			return $"{{X={X}, Y={Y}, Width={Width}, Height={Height}, Rotation={Rotation}}}";
		}

		/// <summary>
		/// Returns the value of these properties in the form "{X=...,Y=...,Width=...,Height=...,Rotation=...}".
		/// </summary>
		/// <param name="format">The format to use when printing each float.</param>
		public string ToString( string format ) {
			return "{X=" + X.ToString( format ) + ", Y=" + Y.ToString( format ) + ", Width=" + Width.ToString( format ) + ", Height=" + Height.ToString( format ) + ", Rotation=" + Rotation.ToString( format ) + "}";
		}

		/// <summary>
		/// Returns the value of these properties in the form "{X=...,Y=...,Width=...,Height=...,Rotation=...}".
		/// </summary>
		/// <param name="provider">The provider to use when printing each float.</param>
		public string ToString( IFormatProvider provider ) {
			return "{X=" + X.ToString( provider ) + ", Y=" + Y.ToString( provider ) + ", Width=" + Width.ToString( provider ) + ", Height=" + Height.ToString( provider ) + ", Rotation=" + Rotation.ToString( provider ) + "}";
		}
		/// <summary>
		/// Returns the value of these properties in the form "{X=...,Y=...,Width=...,Height=...,Rotation=...}".
		/// </summary>
		/// <param name="format">The format to use when printing each float.</param>
		/// <param name="provider">The provider to use when printing each float.</param>
		public string ToString( string format, IFormatProvider provider ) {
			return "{X=" + X.ToString( format, provider ) + ", Y=" + Y.ToString( format, provider ) + ", Width=" + Width.ToString( format, provider ) + ", Height=" + Height.ToString( format, provider ) + ", Rotation=" + Rotation.ToString( format, provider ) + "}";
		}

		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo( ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker ) {
			if(node is OTListNode) {
				s.WriteToPath( node, "0", X );
				s.WriteToPath( node, "1", Y );
				s.WriteToPath( node, "2", Width );
				s.WriteToPath( node, "3", Height );
				s.WriteToPath( node, "4", Rotation );
			} else {
				s.Write( node, Rect );
				if(!Rotation.Equals( Direction.Zero ) || node.ExistsAtPath( "Rotation", true ))
					s.WriteToPath( node, "Rotation", Rotation );
			}
		}

		void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo( BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker ) {
			writer.Write( X );
			writer.Write( Y );
			writer.Write( Width );
			writer.Write( Height );
			writer.Write( (float)Rotation );
		}

		void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo( ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker ) {
			using(var writer = node.GetDataWriter()) {
				writer.Write( X );
				writer.Write( Y );
				writer.Write( Width );
				writer.Write( Height );
				writer.Write( (float)Rotation );
			}
		}

		void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom( ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker ) {
			var r = s.Read<Rect>( source );
			X = r.X;
			Y = r.Y;
			Width = r.Width;
			Height = r.Height;
			if(source is OTGroupNode && source.ExistsAtPath( "Rotation", true ))
				Rotation = s.ReadFromPath<Direction>( source, "Rotation" );
			else if(source is OTListNode && source.ExistsAtPath( "4", true ))
				Rotation = s.ReadFromPath<Direction>( source, "4" );
			else Rotation = Direction.Zero;
		}

		void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom( BinarySerializer s, BinaryReader source, ProgressTracker progressTracker ) {
			X = source.ReadSingle();
			Y = source.ReadSingle();
			Width = source.ReadSingle();
			Height = source.ReadSingle();
			Rotation = new Direction( source.ReadSingle() );
		}

		void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom( ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker ) {
			using(var reader = source.GetDataReader()) {
				X = reader.ReadSingle();
				Y = reader.ReadSingle();
				Width = reader.ReadSingle();
				Height = reader.ReadSingle();
				Rotation = new Direction( reader.ReadSingle() );
			}
		}

		IShape IShapeMethods<Circle>.FindIntersection( Circle s ) {
			throw new NotSupportedException();
		}

		IShape IShapeMethods<Rect>.FindIntersection( Rect s ) {
			throw new NotSupportedException();
		}

		IShape IShapeMethods<RotRect>.FindIntersection( RotRect s ) {
			throw new NotSupportedException();
		}

		IShape IShapeMethods<Sector>.FindIntersection( Sector s ) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="RotRect"/> struct centered at the specified point with the specified rotation.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static RotRect CenteredOn( Vector2D point, Vector2D size, Direction rot ) {
			var location = point - (size / 2).RotateAroundOrigin( (float)rot );
			return new RotRect( location, size, rot );
		}

		/// <summary>
		/// Creates a new instance of the <see cref="RotRect"/> struct from the specified edge positions.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static RotRect FromEdges( float left, float top, float right, float bottom, Direction rot ) {
			return new RotRect( left, top, right - left, bottom - top, rot );
		}

		/// <summary>
		/// Creates a new instance of the <see cref="RotRect"/> struct the surrounds the <see cref="Segment"/> and optionally inflates it.
		/// </summary>
		public static RotRect FromSegment( Segment segment, float inflateTips, float inflateSides ) {
			Rect result = new Rect( segment.Point1, new Vector2D( segment.Length, 0 ) );
			result = result.Inflate( inflateTips, inflateSides );

			return result.RotateAround( segment.Point1, (float)segment.Point1.DirectionTo( segment.Point2 ) );
		}

		/// <summary>
		/// Creates a new <see cref="RotRect"/> that is a copy of <paramref name="from"/> interpolated with <paramref name="to"/> by the given amount.
		/// </summary>
		/// <param name="t">Values from 0 to 1 are interpolated. Values outside this range are clamped.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static RotRect Lerp( RotRect from, RotRect to, float t ) {
			t = Mathx.Min( Mathx.Max( t, 0 ), 1 );
			return new RotRect(
				from.X + (to.X - from.X) * t,
				from.Y + (to.Y - from.Y) * t,
				from.Width + (to.Width - from.Width) * t,
				from.Height + (to.Height - from.Height) * t,
				Direction.Lerp( from.Rotation, to.Rotation, t )
			);
		}

		/// <summary>
		/// Creates a new <see cref="RotRect"/> that is a copy of <paramref name="from"/> interpolated with <paramref name="to"/> by the given amount.
		/// </summary>
		/// <param name="from">The return value when <paramref name="t"/> is 0.</param>
		/// <param name="to">The return value when <paramref name="t"/> is 1.</param>
		/// <param name="t">A value from 0 to 1 to interpolate by.</param>
		public static RotRect EaseIn( RotRect from, RotRect to, float t ) {
			return new RotRect(
				Mathx.EaseIn( from.X, to.X, t ),
				Mathx.EaseIn( from.Y, to.Y, t ),
				Mathx.EaseIn( from.Width, to.Width, t ),
				Mathx.EaseIn( from.Height, to.Height, t ),
				Direction.EaseIn( from.Rotation, to.Rotation, t )
			);
		}

		/// <summary>
		/// Creates a new <see cref="RotRect"/> that is a copy of <paramref name="from"/> interpolated with <paramref name="to"/> by the given amount.
		/// </summary>
		/// <param name="from">The return value when <paramref name="t"/> is 0.</param>
		/// <param name="to">The return value when <paramref name="t"/> is 1.</param>
		/// <param name="t">An interpolant between 0.0 and 1.0.</param>
		public static RotRect EaseOut( RotRect from, RotRect to, float t ) {
			return new RotRect(
				Mathx.EaseOut( from.X, to.X, t ),
				Mathx.EaseOut( from.Y, to.Y, t ),
				Mathx.EaseOut( from.Width, to.Width, t ),
				Mathx.EaseOut( from.Height, to.Height, t ),
				Direction.EaseOut( from.Rotation, to.Rotation, t )
			);
		}

		/// <summary>
		/// Creates a new <see cref="RotRect"/> that is a copy of <paramref name="from"/> interpolated with <paramref name="to"/> by the given amount.
		/// </summary>
		/// <param name="from">The return value when <paramref name="t"/> is 0.</param>
		/// <param name="to">The return value when <paramref name="t"/> is 1.</param>
		/// <param name="t">An interpolant between 0.0 and 1.0.</param>
		public static RotRect EaseInOut( RotRect from, RotRect to, float t ) {
			return new RotRect(
				Mathx.EaseInOut( from.X, to.X, t ),
				Mathx.EaseInOut( from.Y, to.Y, t ),
				Mathx.EaseInOut( from.Width, to.Width, t ),
				Mathx.EaseInOut( from.Height, to.Height, t ),
				Direction.EaseInOut( from.Rotation, to.Rotation, t )
			);
		}

		/// <summary>
		/// Compares whether the values of two objects are the same.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator ==( RotRect a, RotRect b ) {
			return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height && a.Rotation == b.Rotation;
		}

		/// <summary>
		/// Compares whether the values of two objects are not the same.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator !=( RotRect a, RotRect b ) {
			return a.X != b.X || a.Y != b.Y || a.Width != b.Width || a.Height != b.Height || a.Rotation != b.Rotation;
		}

		/// <summary>
		/// Compares whether the values of two objects are the same.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator ==( RotRect a, Rect b ) {
			return a.Rotation == Direction.Zero && a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		}

		/// <summary>
		/// Compares whether the values of two objects are not the same.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator !=( RotRect a, Rect b ) {
			return a.Rotation != Direction.Zero || a.X != b.X || a.Y != b.Y || a.Width != b.Width || a.Height != b.Height;
		}

		/// <summary>
		/// Compares whether the values of two objects are the same.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator ==( Rect a, RotRect b ) {
			return a.Equals( b );
		}

		/// <summary>
		/// Compares whether the values of two objects are not the same.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator !=( Rect a, RotRect b ) {
			return !a.Equals( b );
		}

		/// <summary>
		/// Creates a new <see cref="RotRect"/> with the same values as the specified <see cref="Rect"/> and a rotation of 0.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static implicit operator RotRect( Rect rect ) {
			return new RotRect( rect, Direction.Zero );
		}

		/// <summary>
		/// Creates a new <see cref="RotRect"/> with the same values as the specified <see cref="IntRect"/> and a rotation of 0.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static implicit operator RotRect( IntRect rect ) {
			return new RotRect( (Rect)rect, Direction.Zero );
		}

		/// <summary>
		/// Creates a new <see cref="Rect"/> with the same values as the specified <see cref="RotRect"/>.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static explicit operator Rect( RotRect rr ) {
			return rr.Rect;
		}

		/// <summary>
		/// Creates a new <see cref="IntRect"/> with the same values as the specified <see cref="RotRect"/>.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static explicit operator IntRect( RotRect rr ) {
			return (IntRect)rr.Rect;
		}

		/// <summary>
		/// Converts the specified value from a <see cref="RotRect"/> to a <see cref="Rectangle"/>.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static explicit operator Rectangle( RotRect r ) {
			return new Rectangle( (int)r.X, (int)r.Y, (int)r.Width, (int)r.Height );
		}

		/// <summary>
		/// Converts the specified value from a <see cref="RotRect"/> to a <see cref="RectangleF"/>.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static explicit operator RectangleF( RotRect r ) {
			return new RectangleF( r.X, r.Y, r.Width, r.Height );
		}

		/// <summary>
		/// Converts the specified value from a <see cref="Rectangle"/> to a <see cref="RotRect"/>.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static implicit operator RotRect( Rectangle r ) {
			return new RotRect( r.X, r.Y, r.Width, r.Height, Direction.Zero );
		}

		/// <summary>
		/// Converts the specified value from a <see cref="RectangleF"/> to a <see cref="RotRect"/>.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static implicit operator RotRect( RectangleF r ) {
			return new RotRect( r.X, r.Y, r.Width, r.Height, Direction.Zero );
		}
	}

	public partial struct RotRect {
		EditorFormFactor IEditable.GetEditorFormFactor( EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags ) {
			return EditorFormFactor.Inline;
		}

		object IEditable.OnEditorGui( QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags ) {
			QuickVar<bool> useLtrb = gui.GetVariable<bool>( curPath + ".useLtrb" );
			ContextMenuRef contextMenu;
			using(gui.ContextMenu( out contextMenu )) {
				bool ltrb = useLtrb;
				bool newLtrb = gui.MenuToggleItem( ToggleButton.Style.Radio, "XYWHR", !ltrb );
				if(newLtrb && ltrb)
					useLtrb.Value = false;

				newLtrb = gui.MenuToggleItem( ToggleButton.Style.Radio, "LTRBR", ltrb );
				if(newLtrb && !ltrb)
					useLtrb.Value = true;
			}

			using(gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, EditorHelpers.ReadOnly( flags ), contextMenu, EditorHelpers.ContextMenuTooltip )) {
				if(useLtrb) {
					using(gui.LayoutRegion( LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
						using(gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth( 50 ), QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
							gui.Label( "L:", QuickWidgetModifiers.Dock( DockMode.Left ), QuickWidgetModifiers.Width( 24 ) );
							Left = gui.SingleEditField( Left );
						}
						using(gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth( 50 ), QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
							gui.Label( "T:", QuickWidgetModifiers.Dock( DockMode.Left ), QuickWidgetModifiers.Width( 24 ) );
							Top = gui.SingleEditField( Top );
						}
					}
					using(gui.LayoutRegion( LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
						using(gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth( 50 ), QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
							gui.Label( "R:", QuickWidgetModifiers.Dock( DockMode.Left ), QuickWidgetModifiers.Width( 24 ) );
							Right = gui.SingleEditField( Right );
						}
						using(gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth( 50 ), QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
							gui.Label( "B:", QuickWidgetModifiers.Dock( DockMode.Left ), QuickWidgetModifiers.Width( 24 ) );
							Bottom = gui.SingleEditField( Bottom );
						}
					}
				} else {
					using(gui.LayoutRegion( LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
						using(gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth( 50 ), QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
							gui.Label( "X:", QuickWidgetModifiers.Dock( DockMode.Left ), QuickWidgetModifiers.Width( 24 ) );
							gui.SingleEditField( ref X );
						}
						using(gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth( 50 ), QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
							gui.Label( "Y:", QuickWidgetModifiers.Dock( DockMode.Left ), QuickWidgetModifiers.Width( 24 ) );
							gui.SingleEditField( ref Y );
						}
					}
					using(gui.LayoutRegion( LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
						using(gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth( 50 ), QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
							gui.Label( "W:", QuickWidgetModifiers.Dock( DockMode.Left ), QuickWidgetModifiers.Width( 24 ) );
							gui.SingleEditField( ref Width );
						}
						using(gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth( 50 ), QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
							gui.Label( "H:", QuickWidgetModifiers.Dock( DockMode.Left ), QuickWidgetModifiers.Width( 24 ) );
							gui.SingleEditField( ref Height );
						}
					}
				}
				using(gui.LayoutRegion( LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth, QuickWidgetModifiers.PercentileWidth( 50 ), QuickWidgetModifiers.WidgetPadding( 0, 0 ) )) {
					gui.Label( "R:", QuickWidgetModifiers.Dock( DockMode.Left ), QuickWidgetModifiers.Width( 24 ) );
					Rotation = (Direction)ef.OnEditorGui( gui, typeof( Direction ), null, Rotation, curPath, EditorFlags.None );
				}
			}

			return this;
		}
	}
}
