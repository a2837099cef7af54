using System;
using System.IO;
using System.Runtime.CompilerServices;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Performance;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Geometry {
	/// <summary>
	/// Represents a 4x4 matrix, which is used for affine transformations such as 4x4 3-dimensional translation-rotation-scale or
	/// 3x3 2-dimensional transformations.
	/// Row order.
	/// </summary>
	[SerializeContent(Explicit = true)]
		public partial struct Matrix : IBinarySerializable, IBinaryContentDeserializable {

		public Vector4D RowX => new Vector4D( XX, XY, XZ, XW );
		public Vector4D RowY => new Vector4D( YX, YY, YZ, YW );
		public Vector4D RowZ => new Vector4D( ZX, ZY, ZZ, ZW );
		public Vector4D RowW => new Vector4D( WX, WY, WZ, WW );
		public Vector4D ColumnX => new Vector4D( XX, YX, ZX, WX );
		public Vector4D ColumnY => new Vector4D( XY, YY, ZY, WY );
		public Vector4D ColumnZ => new Vector4D( XZ, YZ, ZZ, WZ );
		public Vector4D ColumnW => new Vector4D( XW, YW, ZW, WW );

		public float this[ int i, int j ] {
			get {
				switch( i ) {
					case 0:
						switch( j ) {
							case 0:
								return XX;
							case 1:
								return XY;
							case 2:
								return XZ;
							case 3:
								return XW;
							default:
								throw new ArgumentOutOfRangeException( "j" );
						}
						break;
					case 1:
						switch( j ) {
							case 0:
								return YX;
							case 1:
								return YY;
							case 2:
								return YZ;
							case 3:
								return YW;
							default:
								throw new ArgumentOutOfRangeException( "j" );
						}
						break;
					case 2:
						switch( j ) {
							case 0:
								return ZX;
							case 1:
								return ZY;
							case 2:
								return ZZ;
							case 3:
								return ZW;
							default:
								throw new ArgumentOutOfRangeException( "j" );
						}
						break;
					case 3:
						switch( j ) {
							case 0:
								return WX;
							case 1:
								return WY;
							case 2:
								return WZ;
							case 3:
								return WW;
							default:
								throw new ArgumentOutOfRangeException( "j" );
						}
						break;
					default:
						throw new ArgumentOutOfRangeException( "i" );
				}
			}
			set {
				switch( i ) {
					case 0:
						switch( j ) {
							case 0:
								XX = value;
								return;
							case 1:
								XY = value;
								return;
							case 2:
								XZ = value;
								return;
							case 3:
								XW = value;
								return;
							default:
								throw new ArgumentOutOfRangeException( "j" );
						}
						break;
					case 1:
						switch( j ) {
							case 0:
								YX = value;
								return;
							case 1:
								YY = value;
								return;
							case 2:
								YZ = value;
								return;
							case 3:
								YW = value;
								return;
							default:
								throw new ArgumentOutOfRangeException( "j" );
						}
						break;
					case 2:
						switch( j ) {
							case 0:
								ZX = value;
								return;
							case 1:
								ZY = value;
								return;
							case 2:
								ZZ = value;
								return;
							case 3:
								ZW = value;
								return;
							default:
								throw new ArgumentOutOfRangeException( "j" );
						}
						break;
					case 3:
						switch( j ) {
							case 0:
								WX = value;
								return;
							case 1:
								WY = value;
								return;
							case 2:
								WZ = value;
								return;
							case 3:
								WW = value;
								return;
							default:
								throw new ArgumentOutOfRangeException( "j" );
						}
						break;
					default:
						throw new ArgumentOutOfRangeException( "i" );
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the Matrix struct.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Matrix( float xx, float xy, float xz, float xw,
			float yx, float yy, float yz, float yw,
			float zx, float zy, float zz, float zw,
			float wx, float wy, float wz, float ww ) {
			XX = xx;
			XY = xy;
			XZ = xz;
			XW = xw;
			YX = yx;
			YY = yy;
			YZ = yz;
			YW = yw;
			ZX = zx;
			ZY = zy;
			ZZ = zz;
			ZW = zw;
			WX = wx;
			WY = wy;
			WZ = wz;
			WW = ww;
		}

		/// <summary>
		/// Initializes a new instance of the Matrix struct.
		/// </summary>
		/// <param name="array">Width and height of array must both be 4.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Matrix( float[,] array ) {
			if( array == null ) {
				throw new ArgumentNullException( "array" );
			}
			if( array.GetLength( 0 ) != 4 ||
				array.GetLength( 1 ) != 4 ) {
				throw new ArgumentException( "Width and height of array must both be 4.", "array" );
			}
			XX = array[ 0, 0 ];
			XY = array[ 0, 1 ];
			XZ = array[ 0, 2 ];
			XW = array[ 0, 3 ];
			YX = array[ 1, 0 ];
			YY = array[ 1, 1 ];
			YZ = array[ 1, 2 ];
			YW = array[ 1, 3 ];
			ZX = array[ 2, 0 ];
			ZY = array[ 2, 1 ];
			ZZ = array[ 2, 2 ];
			ZW = array[ 2, 3 ];
			WX = array[ 3, 0 ];
			WY = array[ 3, 1 ];
			WZ = array[ 3, 2 ];
			WW = array[ 3, 3 ];
		}

		/// <summary>
		/// Initializes a new instance of the Matrix struct.
		/// </summary>
		/// <param name="array">Width and height of array must both be 4.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Matrix( Fast2DArray<float> array ) {
			if( array == null ) {
				throw new ArgumentNullException( "array" );
			}
			if( array.Width != 4 ||
				array.Height != 4 ) {
				throw new ArgumentException( "Width and height of array must both be 4.", "array" );
			}
			XX = array[ 0, 0 ];
			XY = array[ 0, 1 ];
			XZ = array[ 0, 2 ];
			XW = array[ 0, 3 ];
			YX = array[ 1, 0 ];
			YY = array[ 1, 1 ];
			YZ = array[ 1, 2 ];
			YW = array[ 1, 3 ];
			ZX = array[ 2, 0 ];
			ZY = array[ 2, 1 ];
			ZZ = array[ 2, 2 ];
			ZW = array[ 2, 3 ];
			WX = array[ 3, 0 ];
			WY = array[ 3, 1 ];
			WZ = array[ 3, 2 ];
			WW = array[ 3, 3 ];
		}

		/// <summary>
		/// Allows the value to be deconstructed to multiple values.
		/// </summary>
		public void Deconstruct( out float xx, out float xy, out float xz, out float xw, out float yx, out float yy, out float yz, out float yw, out float zx, out float zy, out float zz, out float zw, out float wx, out float wy, out float wz, out float ww ) {
			xx = XX;
			xy = XY;
			xz = XZ;
			xw = XW;
			yx = YX;
			yy = YY;
			yz = YZ;
			yw = YW;
			zx = ZX;
			zy = ZY;
			zz = ZZ;
			zw = ZW;
			wx = WX;
			wy = WY;
			wz = WZ;
			ww = WW;
		}

		/// <summary>
		/// Allows the value to be deconstructed to multiple values.
		/// </summary>
		public void Deconstruct( out Vector4D rowX, out Vector4D rowY, out Vector4D rowZ, out Vector4D rowW ) {
			rowX = RowX;
			rowY = RowY;
			rowZ = RowZ;
			rowW = RowW;
		}

		/// <summary>
		/// Returns whether this instance is equal to a specified object.
		/// </summary>
		/// <param name="obj">Object to compare with this instance.</param>
		/// <returns>True if <paramref name="obj"/> is a Matrix struct equal to this instance; otherwise, false.</returns>
		public override bool Equals( object obj ) {
			return obj is Matrix m &&
				Equals( m );
		}

		/// <summary>
		/// Returns whether this instance is equal to a specified Matrix.
		/// </summary>
		/// <param name="m">Matrix to compare with this instance.</param>
		/// <returns>True if <paramref name="m"/> is equal to this instance; otherwise, false.</returns>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool Equals( Matrix m ) {
			return XX.Equals( m.XX )
				&& XY.Equals( m.XY )
				&& XZ.Equals( m.XZ )
				&& XW.Equals( m.XW )
				&& YX.Equals( m.YX )
				&& YY.Equals( m.YY )
				&& YZ.Equals( m.YZ )
				&& YW.Equals( m.YW )
				&& ZX.Equals( m.ZX )
				&& ZY.Equals( m.ZY )
				&& ZZ.Equals( m.ZZ )
				&& ZW.Equals( m.ZW )
				&& WX.Equals( m.WX )
				&& WY.Equals( m.WY )
				&& WZ.Equals( m.WZ )
				&& WW.Equals( m.WW );
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		public override int GetHashCode() {
			int hash = 17;
			hash = hash * 23 + XX.GetHashCode();
			hash = hash * 23 + XY.GetHashCode();
			hash = hash * 23 + XZ.GetHashCode();
			hash = hash * 23 + XW.GetHashCode();
			hash = hash * 23 + YX.GetHashCode();
			hash = hash * 23 + YY.GetHashCode();
			hash = hash * 23 + YZ.GetHashCode();
			hash = hash * 23 + YW.GetHashCode();
			hash = hash * 23 + ZX.GetHashCode();
			hash = hash * 23 + ZY.GetHashCode();
			hash = hash * 23 + ZZ.GetHashCode();
			hash = hash * 23 + ZW.GetHashCode();
			hash = hash * 23 + WX.GetHashCode();
			hash = hash * 23 + WY.GetHashCode();
			hash = hash * 23 + WZ.GetHashCode();
			hash = hash * 23 + WW.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Transforms a point, line, ray, segment, circle, sector, rectangle or rotated rectangle geometry by this matrix.
		/// Other geometry structures are not supported, and will cause an exception.
		/// </summary>
		public IShape Transform( IShape shape ) {
			switch( shape ) {
				case Vector2D point:
					return Transform( point );
				case Vector3D point:
					return Transform( point );
				case Vector4D point:
					return Transform( point );
				case Segment geom:
					return Transform( geom );
				case Ray geom:
					return Transform( geom );
				case Line geom:
					return Transform( geom );
				case Circle geom:
					return Transform( geom );
				case Sector geom:
					return Transform( geom );
				case Rect geom:
					return Transform( geom );
				case RotRect geom:
					return Transform( geom );
				default:
					throw new NotSupportedException( "Transform type not supported." );
			}
		}

		/// <summary>
		/// Transforms a point-like geometry structure by what this matrix represents, also performing perspective division
		/// by default if <paramref name="perspectiveDivide"/> is set to true. The result has the same type as the input.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Vector4D Transform( Vector4D point, bool perspectiveDivide = true ) {
			var r = new Vector4D(
				( XX * point.X + XY * point.Y + XZ * point.Z + XW * point.W ),
				( YX * point.X + YY * point.Y + YZ * point.Z + YW * point.W ),
				( ZX * point.X + ZY * point.Y + ZZ * point.Z + ZW * point.W ),
				( WX * point.X + WY * point.Y + WZ * point.Z + WW * point.W )
			);

			if( perspectiveDivide ) {
				r /= r.W;
			}

			return r;
		}

		/// <summary>
		/// Transforms a point-like geometry structure by what this matrix represents, also performing perspective division
		/// by default if <paramref name="perspectiveDivide"/> is set to true. The result has the same type as the input.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Vector3D Transform( Vector3D point, bool perspectiveDivide = true ) {
			var r = new Vector3D(
				( XX * point.X + XY * point.Y + XZ * point.Z + XW ),
				( YX * point.X + YY * point.Y + YZ * point.Z + YW ),
				( ZX * point.X + ZY * point.Y + ZZ * point.Z + ZW )
			);

			if( perspectiveDivide ) {
				float w = WX * point.X + WY * point.Y + WZ * point.Z + WW;
				r /= w;
			}

			return r;
		}

		/// <summary>
		/// Transforms a point-like geometry structure by what this matrix represents, also performing perspective division
		/// by default if <paramref name="perspectiveDivide"/> is set to true. The result has the same type as the input.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Vector2D Transform( Vector2D point, bool perspectiveDivide = true ) {
			var r = new Vector2D(
				( XX * point.X + XY * point.Y + XW ),
				( YX * point.X + YY * point.Y + YW )
			);

			if( perspectiveDivide ) {
				float w = WX * point.X + WY * point.Y + WW;
				r /= w;
			}

			return r;
		}
		
		/// <summary>
		/// Transforms a <see cref="Segment"/> geometry structure by what this matrix represents.
		/// </summary>
		public Segment Transform( Segment seg ) {
			return new Segment(
				Transform( seg.Point1 ),
				Transform( seg.Point2 )
			);
		}

		/// <summary>
		/// Transforms a point-like geometry structure by what this matrix represents.
		/// </summary>
		public Ray Transform( Ray ray ) {
			return new Ray(
				Transform( ray.Point1 ),
				Transform( ray.Point2 )
			);
		}

		/// <summary>
		/// Transforms a <see cref="Line"/> geometry structure by what this matrix represents.
		/// </summary>
		public Line Transform( Line line ) {
			return new Line(
				Transform( line.Point1 ),
				Transform( line.Point2 )
			);
		}

		/// <summary>
		/// Transforms a <see cref="Circle"/> geometry structure by what this matrix represents based on scaling.
		/// </summary>
		public Circle Transform( Circle circle ) {
			var t1 = Transform( circle.Center ); //find new circle center
			var t2 = Transform( circle.Center + new Vector2D( circle.Radius, 0 ) ); //find new point along the radius
			float length = t2.DistanceTo( t1 ); //get new (scaled) radius

			return new Circle( t1, length );
		}

		/// <summary>
		/// Transforms a <see cref="Sector"/> geometry structure by what this matrix represents based on scaling.
		/// </summary>
		public Sector Transform( Sector sector ) {
			return new Sector( Transform( sector.Circle ), Transform( sector.Arc ) );
		}

		/// <summary>
		/// Transforms a <see cref="Rect"/> geometry structure by what this matrix represents, resulting in a <see cref="Rect"/>
		/// that is the bounds of the transformed rectangle.
		/// </summary>
		public Rect Transform( Rect rect ) {
			//Transform corners, re-bounding them as it bumps them
			var tl = Transform( rect.TopLeftCorner );
			var tr = Transform( rect.TopRightCorner );
			var bl = Transform( rect.BottomLeftCorner );
			var br = Transform( rect.BottomRightCorner );

			return Rect.BoundPoints( tl, tr, bl, br );
		}

		/// <summary>
		/// Transforms a <see cref="RotRect"/> geometry structure by what this matrix represents, resulting in a <see cref="RotRect"/>
		/// that is the bounds of the transformed rectangle.
		/// </summary>
		public RotRect Transform( RotRect rr ) {
			//Transform corners, re-bounding them as it bumps them
			var tl = Transform( rr.Corner1 );
			var tr = Transform( rr.Corner2 );
			var bl = Transform( rr.Corner3 );

			float width = tl.DistanceTo( tr );
			float height = tl.DistanceTo( bl );

			var dir = tl.DirectionTo( tr );

			return new RotRect( tl.X, tl.Y, width, height, dir );
		}

		/// <summary>
		/// Transform a <see cref="Direction"/> by this matrix.
		/// </summary>
		public Direction Transform( Direction dir ) {
			//Transform perpendicular ray of the direction, re-bounding them as it bumps them
			var t1 = Transform( Vector2D.Zero ); //find initial center
			var t2 = Transform( Vector2D.FromAngle( dir ) ); //find new perpendicular point

			return t1.DirectionTo( t2 );
		}
		
		/// <summary>
		/// Transform an <see cref="Arc"/> by this matrix.
		/// </summary>
		public Arc Transform( Arc arc ) {
			return new Arc( Transform( arc.NearEdge ), arc.Width );
		}

		/// <summary>
		/// Converts this matrix to a 2-dimensional array.
		/// </summary>
		public float[,] ToArray() {
			return new[,] {
				{ XX, XY, XZ, XW },
				{ YX, YY, YZ, YW },
				{ ZX, ZY, ZZ, ZW },
				{ WX, WY, WZ, WW }
			};
		}

		/// <summary>
		/// Converts this matrix to a 2-dimensional array.
		/// </summary>
		public Fast2DArray<float> ToFast2DArray() {
			var array = new Fast2DArray<float>( 4, 4 );
			array[ 0, 0 ] = XX;
			array[ 0, 1 ] = XY;
			array[ 0, 2 ] = XZ;
			array[ 0, 3 ] = XW;
			array[ 1, 0 ] = YX;
			array[ 1, 1 ] = YY;
			array[ 1, 2 ] = YZ;
			array[ 1, 3 ] = YW;
			array[ 2, 0 ] = ZX;
			array[ 2, 1 ] = ZY;
			array[ 2, 2 ] = ZZ;
			array[ 2, 3 ] = ZW;
			array[ 3, 0 ] = WX;
			array[ 3, 1 ] = WY;
			array[ 3, 2 ] = WZ;
			array[ 3, 3 ] = WW;
			return array;
		}

		/// <summary>
		/// Returns a transposed version of this matrix.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Matrix Transpose() {
			return new Matrix(
				XX, YX, ZX, WX,
				XY, YY, ZY, WY,
				XZ, YZ, ZZ, WZ,
				XW, YW, ZW, WW
			);
		}

		/// <summary>
		/// Returns an inverted version of this matrix.
		/// </summary>
		public Matrix Invert() {
			//Optimized input bounding for good speed
			float c1 = XX * YY - XY * YX,
				c2 = XX * YZ - XZ * YX,
				c3 = XX * YW - XW * YX,
				c4 = XY * YZ - XZ * YY,
				c5 = XY * YW - XW * YY,
				c6 = XZ * YW - XW * YZ,
				c7 = ZX * WY - ZY * WX,
				c8 = ZX * WZ - ZZ * WX,
				c9 = ZX * WW - ZW * WX,
				c10 = ZY * WZ - ZZ * WY,
				c11 = ZY * WW - ZW * WY,
				c12 = ZZ * WW - ZW * WZ;

			float determinant = c1 * c12 - c2 * c11 + c3 * c10
				+ c4 * c9 - c5 * c8 + c6 * c7;

			float invDet = 1 / determinant;
			return new Matrix(
				( YY * c12 - YZ * c11 + YW * c10 ) * invDet,
				( -XY * c12 + XZ * c11 - XW * c10 ) * invDet,
				( WY * c6 - WZ * c5 + WW * c4 ) * invDet,
				( -ZY * c6 + ZZ * c5 - ZW * c4 ) * invDet,
				( -YX * c12 + YZ * c9 - YW * c8 ) * invDet,
				( XX * c12 - XZ * c9 + XW * c8 ) * invDet,
				( -WX * c6 + WZ * c3 - WW * c2 ) * invDet,
				( ZX * c6 - ZZ * c3 + ZW * c2 ) * invDet,
				( YX * c11 - YY * c9 + YW * c7 ) * invDet,
				( -XX * c11 + XY * c9 - XW * c7 ) * invDet,
				( WX * c5 - WY * c3 + WW * c1 ) * invDet,
				( -ZX * c5 + ZY * c3 - ZW * c1 ) * invDet,
				( -YX * c10 + YY * c8 - YZ * c7 ) * invDet,
				( XX * c10 - XY * c8 + XZ * c7 ) * invDet,
				( -WX * c4 + WY * c2 - WZ * c1 ) * invDet,
				( ZX * c4 - ZY * c2 + ZZ * c1 ) * invDet
			);
		}

		/// <summary>
		/// Returns the determinant of this matrix.
		/// </summary>
		public float GetDeterminant() {
			//Optimized input bounding for good speed
			float c7 = ZX * WY - ZY * WX,
				c8 = ZX * WZ - ZZ * WX,
				c9 = ZX * WW - ZW * WX,
				c10 = ZY * WZ - ZZ * WY,
				c11 = ZY * WW - ZW * WY,
				c12 = ZZ * WW - ZW * WZ;

			return XX * ( YY * c12 - YZ * c11 + YW * c10 )
				- XY * ( YX * c12 - YZ * c9 + YW * c8 )
				+ XZ * ( YX * c11 - YY * c9 + YW * c7 )
				- XW * ( YX * c10 - YY * c8 + YZ * c7 );
		}

		public override string ToString() {
			return $"{XX},{XY},{XZ},{XW},\n" +
				$"{YX},{YY},{YZ},{YW},\n" +
				$"{ZX},{ZY},{ZZ},{ZW},\n" +
				$"{WX},{WY},{WZ},{WW}";
		}
		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo( ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker ) {
			if( node is OTListNode ) {
				s.Write( node, this.ToArray() );
			}
			else {
				s.Write( node, this, WriteFlags.SkipSelfSerializer );
			}
		}
		void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo( BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker ) {
			writer.Write( XX );
			writer.Write( XY );
			writer.Write( XZ );
			writer.Write( XW );
			writer.Write( YX );
			writer.Write( YY );
			writer.Write( YZ );
			writer.Write( YW );
			writer.Write( ZX );
			writer.Write( ZY );
			writer.Write( ZZ );
			writer.Write( ZW );
			writer.Write( WX );
			writer.Write( WY );
			writer.Write( WZ );
			writer.Write( WW );
		}
		void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo( ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker ) {
			using( var writer = node.GetDataWriter() ) {
				writer.Write( XX );
				writer.Write( XY );
				writer.Write( XZ );
				writer.Write( XW );
				writer.Write( YX );
				writer.Write( YY );
				writer.Write( YZ );
				writer.Write( YW );
				writer.Write( ZX );
				writer.Write( ZY );
				writer.Write( ZZ );
				writer.Write( ZW );
				writer.Write( WX );
				writer.Write( WY );
				writer.Write( WZ );
				writer.Write( WW );
			}
		}
		
		void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom( ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker ) {
			if( source is OTListNode ) {
				float[,] array = s.Read<float[,]>( source );
				if( array.GetLength( 0 ) != 4 ||
					array.GetLength( 1 ) != 4 ) {
					throw new DeserializeException( $"Cannot deserialize a Matrix from node at path '{source.PathWithFile}' because its width or height is not length 4." );
				}
				XX = array[ 0, 0 ];
				XY = array[ 0, 1 ];
				XZ = array[ 0, 2 ];
				XW = array[ 0, 3 ];
				YX = array[ 1, 0 ];
				YY = array[ 1, 1 ];
				YZ = array[ 1, 2 ];
				YW = array[ 1, 3 ];
				ZX = array[ 2, 0 ];
				ZY = array[ 2, 1 ];
				ZZ = array[ 2, 2 ];
				ZW = array[ 2, 3 ];
				WX = array[ 3, 0 ];
				WY = array[ 3, 1 ];
				WZ = array[ 3, 2 ];
				WW = array[ 3, 3 ];
			}
			else {
				s.ReflectiveRead( source, this );
			}
		}
		void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom( BinarySerializer s, BinaryReader source, ProgressTracker progressTracker ) {
			this.XX = source.ReadSingle();
			this.XY = source.ReadSingle();
			this.XZ = source.ReadSingle();
			this.XW = source.ReadSingle();
			this.YX = source.ReadSingle();
			this.YY = source.ReadSingle();
			this.YZ = source.ReadSingle();
			this.YW = source.ReadSingle();
			this.ZX = source.ReadSingle();
			this.ZY = source.ReadSingle();
			this.ZZ = source.ReadSingle();
			this.ZW = source.ReadSingle();
			this.WX = source.ReadSingle();
			this.WY = source.ReadSingle();
			this.WZ = source.ReadSingle();
			this.WW = source.ReadSingle();
		}
		void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom( ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker ) {
			using( var reader = source.GetDataReader() ) {
				this.XX = reader.ReadSingle();
				this.XY = reader.ReadSingle();
				this.XZ = reader.ReadSingle();
				this.XW = reader.ReadSingle();
				this.YX = reader.ReadSingle();
				this.YY = reader.ReadSingle();
				this.YZ = reader.ReadSingle();
				this.YW = reader.ReadSingle();
				this.ZX = reader.ReadSingle();
				this.ZY = reader.ReadSingle();
				this.ZZ = reader.ReadSingle();
				this.ZW = reader.ReadSingle();
				this.WX = reader.ReadSingle();
				this.WY = reader.ReadSingle();
				this.WZ = reader.ReadSingle();
				this.WW = reader.ReadSingle();
			}
		}
	}
}
