using System.Numerics;
using System.Runtime.CompilerServices;
using Halfling.Graphics;

namespace Halfling.Geometry {
	public partial struct Matrix {
		/// <summary>
		/// Creates a translation matrix.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Translation( float x, float y, float z ) {
			return new Matrix(
				1, 0, 0, x,
				0, 1, 0, y,
				0, 0, 1, z,
				0, 0, 0, 1
			);
		}

		/// <summary>
		/// Creates a translation matrix.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Translation( float x, float y ) {
			return Translation( x, y, 0 );
		}

		/// <summary>
		/// Creates a translation matrix.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Translation( Vector3D v ) {
			return Translation( v.X, v.Y, v.Z );
		}

		/// <summary>
		/// Creates a translation matrix.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Translation( Vector2D v ) {
			return Translation( v.X, v.Y, 0 );
		}

		/// <summary>
		/// Creates a scaling matrix.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Scaling( float x, float y, float z ) {
			return new Matrix(
				x, 0, 0, 0,
				0, y, 0, 0,
				0, 0, z, 0,
				0, 0, 0, 1
			);
		}

		/// <summary>
		/// Creates a scaling matrix.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Scaling( float x, float y ) {
			return Scaling( x, y, 1 );
		}

		/// <summary>
		/// Creates a scaling matrix.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Scaling( Vector3D v ) {
			return Scaling( v.X, v.Y, v.Z );
		}

		/// <summary>
		/// Creates a scaling matrix.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Scaling( Vector2D v ) {
			return Scaling( v.X, v.Y, 1 );
		}

		/// <summary>
		/// Creates a matrix representing rotation around the Z dimension for a affine transformation.
		/// </summary>
		/// <param name="radians">Amount to rotate by, in radians.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix RotationZ( float radians ) {
			float cosr = Mathx.Cos( radians ), //calculate these expensive ops just once
				sinr = Mathx.Sin( radians );

			return new Matrix(
				cosr, -sinr, 0, 0,
				sinr, cosr, 0, 0,
				0, 0, 1, 0,
				0, 0, 0, 1
			);
		}

		/// <summary>
		/// Creates a matrix representing rotation around the Y dimension for a affine transformation.
		/// </summary>
		/// <param name="radians">Amount to rotate by, in radians.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix RotationY( float radians ) {
			float cosr = Mathx.Cos( radians ), //calculate these expensive ops just once
				sinr = Mathx.Sin( radians );

			return new Matrix(
				cosr, 0, sinr, 0,
				0, 1, 0, 0,
				-sinr, 0, cosr, 0,
				0, 0, 0, 1
			);
		}

		/// <summary>
		/// Creates a matrix representing rotation around the X dimension for a affine transformation.
		/// </summary>
		/// <param name="radians">Amount to rotate by, in radians.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix RotationX( float radians ) {
			float cosr = Mathx.Cos( radians ), //calculate these expensive ops just once
				sinr = Mathx.Sin( radians );

			return new Matrix(
				1, 0, 0, 0,
				0, cosr, -sinr, 0,
				0, sinr, cosr, 0,
				0, 0, 0, 1
			);
		}

		/// <summary>
		/// Creates a compound rotation matrix for all three dimensions for 3 dimensional rotation.
		/// </summary>
		/// <param name="x">Amount to rotate in the X dimension, in radians.</param>
		/// <param name="y">Amount to rotate in the Y dimension, in radians.</param>
		/// <param name="z">Amount to rotate in the Z dimension, in radians.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Rotation( float x, float y, float z ) {
			return RotationZ( z ) * RotationY( y ) * RotationX( x );
		}
		
		/// <summary>
		/// Creates a compound rotation matrix for all three dimensions for 3 dimensional rotation.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Rotation( Vector3D v ) {
			return Rotation( v.X, v.Y, v.Z );
		}

		/// <summary>
		/// Creates a perspective matrix with forced field of view, which means more distance objects will appear smaller.
		/// </summary>
		/// <param name="d">Distance from camera to object.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Perspective( float d ) {
			float FOVScale = float.IsInfinity( d ) ? 0 : 1f / d;

			return new Matrix(
				1f, 0, 0, 0,
				0, 1f, 0, 0,
				0, 0, 0, 0,
				0, 0, FOVScale, 0
			);
		}

		/// <summary>
		/// Creates a transformation matrix for 3-dimensional scaling, rotation, and translation.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Transformation3D( Vector3D scaling, Vector3D rotationCenter, Vector3D rotation, Vector3D translation ) {
			return Translation( rotationCenter + translation ) *
				Rotation( rotation ) *
				Translation( -rotationCenter ) *
				Scaling( scaling );
		}

		/// <summary>
		/// Creates a transformation matrix for 3-dimensional scaling, rotation, and translation.
		/// Approximately 2x faster than Transformation3D().
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Transformation3D( Vector3D scaling, Vector3D rotation, Vector3D translation ) {
			return Translation( translation ) *
				Rotation( rotation ) *
				Scaling( scaling );
		}

		/// <summary>
		/// Creates a transformation matrix for 2-dimensional scaling, rotation, and translation.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Transformation2D( Vector2D scaling, Vector2D rotationCenter, float rotation, Vector2D translation ) {
			return Translation( rotationCenter + translation ) *
				RotationZ( rotation ) *
				Translation( -rotationCenter ) *
				Scaling( scaling );
		}

		/// <summary>
		/// Creates a transformation matrix for 2-dimensional scaling, rotation, and translation.
		/// Approximately 2x faster than Transformation2D().
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Transformation2D( Vector2D scaling, float rotation, Vector2D translation ) {
			return Translation( translation ) *
				RotationZ( rotation ) *
				Scaling( scaling );
		}

		/// <summary>
		/// Creates a view matrix for 3-dimensional rotation and translation.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix View3D( Vector3D rotation, Vector3D translation ) {
			return RotationX( -rotation.X ) * RotationY( -rotation.Y ) * RotationZ( -rotation.Z ) * Translation( -translation );
		}

		/// <summary>
		/// Creates a view matrix for 2-dimensional rotation and translation.
		/// </summary>
		public static Matrix View2D( float rotation, Vector2D translation ) {
			return RotationZ( -rotation ) * Translation( -translation );
		}

		/// <summary>
		/// Creates a perspective, left-handed, asymmetric perspective projection matrix. (aka, modern standard 3D viewing window)
		/// </summary>
		/// <param name="viewWidth">Width of the viewing stage for the 3d camera.</param>
		/// <param name="viewHeight">Height of the viewing stage for the 3d camera.</param>
		/// <param name="near">Minimum world distance required to be rendered.</param>
		/// <param name="far">Maximum world distance required to be rendered.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix ProjectionPerspective( float viewWidth, float viewHeight, float near, float far ) {
			float a = ( 2 * near ) / viewWidth;
			float b = ( 2 * near ) / viewHeight;
			float c = far / ( far - near );

			return new Matrix(
				 a,  0,  0,           0,
				 0,  b,  0,           0,
				 0,  0,  c,  -c * near,
				 0,  0,  1,           0
			);
		}

		/// <summary>
		/// Creates an orthographic, left-handed, luminosity projection matrix.
		/// </summary>
		/// <param name="width">Width of the viewing stage to use.</param>
		/// <param name="height">Height of the viewing stage to use.</param>
		/// <param name="depth">The depth of the points to use.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix ProjectionOrthographic( float width, float height, float depth = 1 ) {
			return
				Translation( -1, 1, 0 ) *
				Scaling( 2 / width, -2 / height, 1 / depth );
		}

		/// <summary>
		/// Creates an orthographic, left-handed, luminosity projection matrix, using the given graphics manager's
		/// current viewport size for width and height.
		/// </summary>
		/// <param name="gfx">GraphicsManager to use to determine width and height.</param>
		/// <param name="depth">The depth of the points to use.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix ProjectionOrthographic( GraphicsManager gfx, float depth = 1 ) {
			var dim = gfx.CurrentViewportSize;
			return ProjectionOrthographic( dim.X, dim.Y, depth );
		}

		/// <summary>
		/// Creates an orthographic, left-handed, luminosity scaled projection matrix. (aka, Mario Maker)
		/// </summary>
		/// <param name="screenWidth">Width of the screen, in pixels.</param>
		/// <param name="screenHeight">The height of the screen, in pixels.</param>
		/// <param name="scale">The ratio of pixels to view to physical pixels, which scales the image.</param>
		/// <param name="depth">The depth of the points to use.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix ProjectionScaledOrthographic( int screenWidth, int screenHeight, float scale, float depth = 1 ) {
			float w = screenWidth,
				h = screenHeight;

			if( w > h ) {
				return ProjectionOrthographic( scale, ( h / w ) * scale, depth );
			}
			else {
				return ProjectionOrthographic( ( w / h ) * scale, scale, depth );
			}
		}

		/// <summary>
		/// Creates an orthographic, left-handed, luminosity scaled projection matrix using the given graphics manager's
		/// current viewport size.
		/// </summary>
		/// <param name="gfx">GraphicsManager to use to determine width and height.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix ProjectionScaledOrthographic( GraphicsManager gfx, float scale, float depth = 1 ) {
			var dim = gfx.CurrentViewportSize;
			return ProjectionScaledOrthographic( dim.X, dim.Y, scale, depth );
		}
	}
}
