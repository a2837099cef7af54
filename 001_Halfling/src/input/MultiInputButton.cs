/*
 * Button whose state comes from a copy of several buttons. IsDown and WasDown count how many
 * inputs are down now or were down before, and the combine mode turns that count into one state.
 */
using System;

namespace Halfling.Input
{
	public partial class MultiInputButton : InputButton
	{
		public override bool IsDown
		{
			get
			{
				int cntDown = 0;
				foreach( var input in _inputs )
					if( input.IsDown )
						cntDown++;
				return GetStateForCount( cntDown );
			}
		}

		public override bool WasDown
		{
			get
			{
				int cntDown = 0;
				foreach( var input in _inputs )
					if( input.WasDown )
						cntDown++;
				return GetStateForCount( cntDown );
			}
		}

		public MultiInputButton( InputManager im, ButtonCombineMode mode, params IInputButton[] inputs )
		{
			if( im == null )
				throw new ArgumentNullException( "im" );
			if( inputs == null )
				throw new ArgumentNullException( "inputs" );
			_im = im;
			_mode = mode;
			// Cloned so that later changes to the caller's array do not alter this set.
			_inputs = (IInputButton[])inputs.Clone();
		}

		/// <summary>
		/// With no inputs the count is zero, so All and None report down while Any and One report
		/// up.
		/// </summary>
		private bool GetStateForCount( int countDown )
		{
			switch( _mode )
			{
				case ButtonCombineMode.All:
					return countDown == _inputs.Length;
				case ButtonCombineMode.Any:
					return countDown >= 1;
				case ButtonCombineMode.One:
					return countDown == 1;
				case ButtonCombineMode.None:
					return countDown == 0;
				default:
					throw new NotSupportedException( string.Format( "Unknown ButtonCombineMode '{0}'.", _mode ) );
			}
		}

		protected sealed override InputManager GetInputManager() { return _im; }
	}
}
