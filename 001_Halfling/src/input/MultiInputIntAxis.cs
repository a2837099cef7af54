/*
 * Integer axis that folds the readings of several axes into one. The first input seeds the result,
 * and each later input is merged in by the combine mode. The current and previous readings are
 * folded the same way.
 */
using System;

namespace Halfling.Input
{
	public partial class MultiInputIntAxis : InputIntAxis
	{
		public override int Value
		{
			get
			{
				// No inputs gives 0. For example, Add over 2, -1 and 3 yields 4.
				int retVal = _inputs.Length > 0 ? _inputs[0].Value : 0;
				bool dummy;
				for( int ind = 1; ind < _inputs.Length; ind++ )
				{
					UpdateValue( ref retVal, _inputs[ind].Value, out dummy );
					// Only FirstNonZero sets the stop flag, which ends the fold once a nonzero
					// value is held.
					if( dummy )
						break;
				}
				return retVal;
			}
		}

		public override int PrevValue
		{
			get
			{
				int retVal = _inputs.Length > 0 ? _inputs[0].PrevValue : 0;
				bool dummy;
				for( int ind = 1; ind < _inputs.Length; ind++ )
				{
					UpdateValue( ref retVal, _inputs[ind].PrevValue, out dummy );
					if( dummy )
						break;
				}
				return retVal;
			}
		}

		public MultiInputIntAxis( InputManager im, AxisCombineMode mode, params IInputAxis<int>[] inputs )
		{
			if( im == null )
				throw new ArgumentNullException( "im" );
			if( inputs == null )
				throw new ArgumentNullException( "inputs" );
			_im = im;
			_mode = mode;
			_inputs = (IInputAxis<int>[])inputs.Clone();
		}

		private void UpdateValue( ref int curValue, int nextValue, out bool stop )
		{
			switch( _mode )
			{
				case AxisCombineMode.Add:
					curValue += nextValue;
					break;
				case AxisCombineMode.Multiply:
					curValue *= nextValue;
					break;
				case AxisCombineMode.Min:
					curValue = Mathx.Min( curValue, nextValue );
					break;
				case AxisCombineMode.Max:
					curValue = Mathx.Max( curValue, nextValue );
					break;
				case AxisCombineMode.FirstNonZero:
					// Example: readings 0, 0, 5, 7 take 5 at the third input and stop there. A
					// nonzero first reading stops the loop at the second input without changing
					// the value.
					if( curValue == 0 )
						curValue = nextValue;
					if( curValue != 0 )
					{
						stop = true;
						return;
					}
					break;
				default:
					throw new NotSupportedException( string.Format( "Unknown AxisCombineMode '{0}'.", _mode ) );
			}
			stop = false;
		}

		protected sealed override InputManager GetInputManager() { return _im; }
	}
}
