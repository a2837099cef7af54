/*
 * Holds a two-dimensional integer input as two single-axis integer inputs, one per vector
 * component. Every update is forwarded to both axes, so X and Y always change together.
 */
using System;

using Halfling.Geometry;

namespace Halfling.Input
{
	public partial class SimpleInputInt2Axis : InputInt2Axis
	{
		public override InputIntAxis X { get { return _x; } }
		public override InputIntAxis Y { get { return _y; } }


		public SimpleInputInt2Axis( InputManager im, IntVector2D value = default(IntVector2D), IntVector2D prevValue = default(IntVector2D) )
		{
			// The check runs before the axes are built, because both child axes are given the same
			// manager.
			if( im == null )
				throw new ArgumentNullException( "im" );

			_im = im;
			_x = new SimpleInputIntAxis( im, value.X, prevValue.X );
			_y = new SimpleInputIntAxis( im, value.Y, prevValue.Y );
		}


		public void Update( IntVector2D value )
		{
			_x.Update( value.X );
			_y.Update( value.Y );
		}

		/// <summary>
		/// Sets both the current and previous components explicitly, instead of passing only the
		/// new value.
		/// </summary>
		public void Update( IntVector2D value, IntVector2D prevValue )
		{
			_x.Update( value.X, prevValue.X );
			_y.Update( value.Y, prevValue.Y );
		}

		protected sealed override InputManager GetInputManager() { return _im; }
	}
}
