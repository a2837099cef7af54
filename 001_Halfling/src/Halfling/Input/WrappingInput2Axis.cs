/*
 * Presents two existing single-axis inputs as the X and Y of a two-axis input. The axes are stored
 * as given, and all three arguments must be non-null.
 */
using System;

namespace Halfling.Input
{
	public partial class WrappingInput2Axis : Input2Axis
	{
		public WrappingInput2Axis( InputManager im, InputAxis x, InputAxis y )
		{
			if( im == null )
				throw new ArgumentNullException( "im" );
			if( x == null )
				throw new ArgumentNullException( "x" );
			if( y == null )
				throw new ArgumentNullException( "y" );
			_im = im;
			X = x;
			Y = y;
		}

		protected sealed override InputManager GetInputManager() { return _im; }
	}
}
