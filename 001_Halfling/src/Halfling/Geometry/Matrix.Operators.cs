using System.Numerics;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry {
	public partial struct Matrix {
		/// <summary>
		/// Combines two transformation matrices in matrix addition.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix operator +( Matrix m1, Matrix m2 ) {
			return new Matrix(
				m1.XX + m2.XX, m1.XY + m2.XY, m1.XZ + m2.XZ, m1.XW + m2.XW,
				m1.YX + m2.YX, m1.YY + m2.YY, m1.YZ + m2.YZ, m1.YW + m2.YW,
				m1.ZX + m2.ZX, m1.ZY + m2.ZY, m1.ZZ + m2.ZZ, m1.ZW + m2.ZW,
				m1.WX + m2.WX, m1.WY + m2.WY, m1.WZ + m2.WZ, m1.WW + m2.WW
			);
		}

		/// <summary>
		/// Combines two transformation matrices in matrix subtraction.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix operator -( Matrix m1, Matrix m2 ) {
			return new Matrix(
				m1.XX - m2.XX, m1.XY - m2.XY, m1.XZ - m2.XZ, m1.XW - m2.XW,
				m1.YX - m2.YX, m1.YY - m2.YY, m1.YZ - m2.YZ, m1.YW - m2.YW,
				m1.ZX - m2.ZX, m1.ZY - m2.ZY, m1.ZZ - m2.ZZ, m1.ZW - m2.ZW,
				m1.WX - m2.WX, m1.WY - m2.WY, m1.WZ - m2.WZ, m1.WW - m2.WW
			);
		}

		/// <summary>
		/// Combines two transformation matrices in matrix multiplication.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix operator *( Matrix m1, Matrix m2 ) {
			return new Matrix(
				( m1.XX * m2.XX ) + ( m1.XY * m2.YX ) + ( m1.XZ * m2.ZX ) + ( m1.XW * m2.WX ),
				( m1.XX * m2.XY ) + ( m1.XY * m2.YY ) + ( m1.XZ * m2.ZY ) + ( m1.XW * m2.WY ),
				( m1.XX * m2.XZ ) + ( m1.XY * m2.YZ ) + ( m1.XZ * m2.ZZ ) + ( m1.XW * m2.WZ ),
				( m1.XX * m2.XW ) + ( m1.XY * m2.YW ) + ( m1.XZ * m2.ZW ) + ( m1.XW * m2.WW ),

				( m1.YX * m2.XX ) + ( m1.YY * m2.YX ) + ( m1.YZ * m2.ZX ) + ( m1.YW * m2.WX ),
				( m1.YX * m2.XY ) + ( m1.YY * m2.YY ) + ( m1.YZ * m2.ZY ) + ( m1.YW * m2.WY ),
				( m1.YX * m2.XZ ) + ( m1.YY * m2.YZ ) + ( m1.YZ * m2.ZZ ) + ( m1.YW * m2.WZ ),
				( m1.YX * m2.XW ) + ( m1.YY * m2.YW ) + ( m1.YZ * m2.ZW ) + ( m1.YW * m2.WW ),

				( m1.ZX * m2.XX ) + ( m1.ZY * m2.YX ) + ( m1.ZZ * m2.ZX ) + ( m1.ZW * m2.WX ),
				( m1.ZX * m2.XY ) + ( m1.ZY * m2.YY ) + ( m1.ZZ * m2.ZY ) + ( m1.ZW * m2.WY ),
				( m1.ZX * m2.XZ ) + ( m1.ZY * m2.YZ ) + ( m1.ZZ * m2.ZZ ) + ( m1.ZW * m2.WZ ),
				( m1.ZX * m2.XW ) + ( m1.ZY * m2.YW ) + ( m1.ZZ * m2.ZW ) + ( m1.ZW * m2.WW ),

				( m1.WX * m2.XX ) + ( m1.WY * m2.YX ) + ( m1.WZ * m2.ZX ) + ( m1.WW * m2.WX ),
				( m1.WX * m2.XY ) + ( m1.WY * m2.YY ) + ( m1.WZ * m2.ZY ) + ( m1.WW * m2.WY ),
				( m1.WX * m2.XZ ) + ( m1.WY * m2.YZ ) + ( m1.WZ * m2.ZZ ) + ( m1.WW * m2.WZ ),
				( m1.WX * m2.XW ) + ( m1.WY * m2.YW ) + ( m1.WZ * m2.ZW ) + ( m1.WW * m2.WW )
			);
		}

		/// <summary>
		/// Scales a matrix using scalar multiplication.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix operator *( Matrix m1, float scalar ) {
			return new Matrix(
				m1.XX * scalar, m1.XY * scalar, m1.XZ * scalar, m1.XW * scalar,
				m1.YX * scalar, m1.YY * scalar, m1.YZ * scalar, m1.YW * scalar,
				m1.ZX * scalar, m1.ZY * scalar, m1.ZZ * scalar, m1.ZW * scalar,
				m1.WX * scalar, m1.WY * scalar, m1.WZ * scalar, m1.WW * scalar
			);
		}

		/// <summary>
		/// Scales a matrix using scalar multiplication.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix operator *( float scalar, Matrix m1 ) {
			return new Matrix(
				m1.XX * scalar, m1.XY * scalar, m1.XZ * scalar, m1.XW * scalar,
				m1.YX * scalar, m1.YY * scalar, m1.YZ * scalar, m1.YW * scalar,
				m1.ZX * scalar, m1.ZY * scalar, m1.ZZ * scalar, m1.ZW * scalar,
				m1.WX * scalar, m1.WY * scalar, m1.WZ * scalar, m1.WW * scalar
			);
		}

		/// <summary>
		/// Divides a matrix from a scalar divisor.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix operator /( Matrix m1, float divisor ) {
			float scalar = 1f / divisor;
			return new Matrix(
				m1.XX * scalar, m1.XY * scalar, m1.XZ * scalar, m1.XW * scalar,
				m1.YX * scalar, m1.YY * scalar, m1.YZ * scalar, m1.YW * scalar,
				m1.ZX * scalar, m1.ZY * scalar, m1.ZZ * scalar, m1.ZW * scalar,
				m1.WX * scalar, m1.WY * scalar, m1.WZ * scalar, m1.WW * scalar
			);
		}

		/// <summary>
		/// Gets whether the two matrices are equivilant in value.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator ==( Matrix m1, Matrix m2 ) {
			return m1.XX == m2.XX
				&& m1.XY == m2.XY
				&& m1.XZ == m2.XZ
				&& m1.XW == m2.XW

				&& m1.YX == m2.YX
				&& m1.YY == m2.YY
				&& m1.YZ == m2.YZ
				&& m1.YW == m2.YW

				&& m1.ZX == m2.ZX
				&& m1.ZY == m2.ZY
				&& m1.ZZ == m2.ZZ
				&& m1.ZW == m2.ZW

				&& m1.WX == m2.WX
				&& m1.WY == m2.WY
				&& m1.WZ == m2.WZ
				&& m1.WW == m2.WW;
		}

		/// <summary>
		/// Gets whether the two matrices are different in value.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator !=( Matrix m1, Matrix m2 ) {
			return m1.XX != m2.XX
				|| m1.XY != m2.XY
				|| m1.XZ != m2.XZ
				|| m1.XW != m2.XW

				|| m1.YX != m2.YX
				|| m1.YY != m2.YY
				|| m1.YZ != m2.YZ
				|| m1.YW != m2.YW

				|| m1.ZX != m2.ZX
				|| m1.ZY != m2.ZY
				|| m1.ZZ != m2.ZZ
				|| m1.ZW != m2.ZW

				|| m1.WX != m2.WX
				|| m1.WY != m2.WY
				|| m1.WZ != m2.WZ
				|| m1.WW != m2.WW;
		}

		/// <summary>
		/// Performs an implicit conversion from Halfling.Geometry.Matrix to System.Numerics.Matrix4x4.
		/// </summary>
		/// <param name="m">The value to convert.</param>
		/// <returns>The result of the conversion.</returns>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static unsafe implicit operator Matrix4x4( Matrix m ) {
			return *( ( Matrix4x4* )&m );
		}

		/// <summary>
		/// Performs an implicit conversion from System.Numerics.Matrix4x4 to Halfling.Geometry.Matrix.
		/// </summary>
		/// <param name="m">The value to convert.</param>
		/// <returns>The result of the conversion.</returns>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static unsafe implicit operator Matrix( Matrix4x4 m ) {
			return *( ( Matrix* )&m );
		}
	}
}
