using System.Runtime.CompilerServices;

namespace Halfling.Geometry {
	public partial struct Matrix {
		/// <summary>
		/// A default, zero-filled matrix.
		/// </summary>
		public static readonly Matrix Zero = new Matrix();

		/// <summary>
		/// An identitiy matrix that has no transformation.
		/// Note that some transformations require it to be right-handed.
		/// </summary>
		public static readonly Matrix Identity = new Matrix(
			1, 0, 0, 0,
			0, 1, 0, 0,
			0, 0, 1, 0,
			0, 0, 0, 1
		);

		/// <summary>
		/// A identity matrix that flips along the Y access, so some transformations still work.
		/// </summary>
		public static readonly Matrix YFlip = Scaling( 1, -1, 1 );

		/// <summary>
		/// Linear interpolates from one matrix to another. Method results not guarenteed to be in any particular range.
		/// Value of t is clamped between 0 and 1.
		/// </summary>
		/// <param name="from">Matrix to lerp from.</param>
		/// <param name="to">Matrix to lerp to.</param>
		/// <param name="t">Position between matrices to lerp to, from 0 to 1.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix Lerp( Matrix from, Matrix to, float t ) {
			t = Mathx.Min( Mathx.Max( t, 0f ), 1f ); //clamp value between 0 and 1
			return new Matrix(
				from.XX + ( to.XX - from.XX ) * t,
				from.XY + ( to.XY - from.XY ) * t,
				from.XZ + ( to.XZ - from.XZ ) * t,
				from.XW + ( to.XW - from.XW ) * t,

				from.YX + ( to.YX - from.YX ) * t,
				from.YY + ( to.YY - from.YY ) * t,
				from.YZ + ( to.YZ - from.YZ ) * t,
				from.YW + ( to.YW - from.YW ) * t,

				from.ZX + ( to.ZX - from.ZX ) * t,
				from.ZY + ( to.ZY - from.ZY ) * t,
				from.ZZ + ( to.ZZ - from.ZZ ) * t,
				from.ZW + ( to.ZW - from.ZW ) * t,

				from.WX + ( to.WX - from.WX ) * t,
				from.WY + ( to.WY - from.WY ) * t,
				from.WZ + ( to.WZ - from.WZ ) * t,
				from.WW + ( to.WW - from.WW ) * t
			);
		}

		/// <summary>
		/// Quadratic eases in from one matrix to another.
		/// </summary>
		/// <param name="from">Space to ease from.</param>
		/// <param name="to">Space to ease to.</param>
		/// <param name="t">Position between matrices to ease in, from 0 to 1.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix EaseIn( Matrix from, Matrix to, float t ) {
			return new Matrix(
				Mathx.EaseIn( from.XX, to.XX, t ),
				Mathx.EaseIn( from.XY, to.XY, t ),
				Mathx.EaseIn( from.XZ, to.XZ, t ),
				Mathx.EaseIn( from.XW, to.XW, t ),

				Mathx.EaseIn( from.YX, to.YX, t ),
				Mathx.EaseIn( from.YY, to.YY, t ),
				Mathx.EaseIn( from.YZ, to.YZ, t ),
				Mathx.EaseIn( from.YW, to.YW, t ),

				Mathx.EaseIn( from.ZX, to.ZX, t ),
				Mathx.EaseIn( from.ZY, to.ZY, t ),
				Mathx.EaseIn( from.ZZ, to.ZZ, t ),
				Mathx.EaseIn( from.ZW, to.ZW, t ),

				Mathx.EaseIn( from.WX, to.WX, t ),
				Mathx.EaseIn( from.WY, to.WY, t ),
				Mathx.EaseIn( from.WZ, to.WZ, t ),
				Mathx.EaseIn( from.WW, to.WW, t )
			);
		}

		/// <summary>
		/// Quadratic eases out from one matrix to another.
		/// </summary>
		/// <param name="from">Space to ease from.</param>
		/// <param name="to">Space to ease to.</param>
		/// <param name="t">Position between matrices to ease out, from 0 to 1.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix EaseOut( Matrix from, Matrix to, float t ) {
			return new Matrix(
				Mathx.EaseOut( from.XX, to.XX, t ),
				Mathx.EaseOut( from.XY, to.XY, t ),
				Mathx.EaseOut( from.XZ, to.XZ, t ),
				Mathx.EaseOut( from.XW, to.XW, t ),

				Mathx.EaseOut( from.YX, to.YX, t ),
				Mathx.EaseOut( from.YY, to.YY, t ),
				Mathx.EaseOut( from.YZ, to.YZ, t ),
				Mathx.EaseOut( from.YW, to.YW, t ),

				Mathx.EaseOut( from.ZX, to.ZX, t ),
				Mathx.EaseOut( from.ZY, to.ZY, t ),
				Mathx.EaseOut( from.ZZ, to.ZZ, t ),
				Mathx.EaseOut( from.ZW, to.ZW, t ),

				Mathx.EaseOut( from.WX, to.WX, t ),
				Mathx.EaseOut( from.WY, to.WY, t ),
				Mathx.EaseOut( from.WZ, to.WZ, t ),
				Mathx.EaseOut( from.WW, to.WW, t )
			);
		}

		/// <summary>
		/// Quadratic eases in and out from one matrix to another.
		/// </summary>
		/// <param name="from">Space to ease from.</param>
		/// <param name="to">Space to ease to.</param>
		/// <param name="t">Position between matrices to ease in and out, from 0 to 1.</param>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Matrix EaseInOut( Matrix from, Matrix to, float t ) {
			return new Matrix(
				Mathx.EaseInOut( from.XX, to.XX, t ),
				Mathx.EaseInOut( from.XY, to.XY, t ),
				Mathx.EaseInOut( from.XZ, to.XZ, t ),
				Mathx.EaseInOut( from.XW, to.XW, t ),

				Mathx.EaseInOut( from.YX, to.YX, t ),
				Mathx.EaseInOut( from.YY, to.YY, t ),
				Mathx.EaseInOut( from.YZ, to.YZ, t ),
				Mathx.EaseInOut( from.YW, to.YW, t ),

				Mathx.EaseInOut( from.ZX, to.ZX, t ),
				Mathx.EaseInOut( from.ZY, to.ZY, t ),
				Mathx.EaseInOut( from.ZZ, to.ZZ, t ),
				Mathx.EaseInOut( from.ZW, to.ZW, t ),

				Mathx.EaseInOut( from.WX, to.WX, t ),
				Mathx.EaseInOut( from.WY, to.WY, t ),
				Mathx.EaseInOut( from.WZ, to.WZ, t ),
				Mathx.EaseInOut( from.WW, to.WW, t )
			);
		}
	}
}
