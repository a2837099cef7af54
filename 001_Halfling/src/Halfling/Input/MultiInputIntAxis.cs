using System;
using Halfling.Geometry;

namespace Halfling.Input
{
	/// <summary>
	/// A 1-dimensional integer input axis which combines N inputs using an AxisCombineMode.
	/// </summary>
	public partial class MultiInputIntAxis : InputIntAxis
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MultiInputIntAxis"/> class.
		/// </summary>
		/// <param name="im">The input manager.</param>
		/// <param name="mode">The combination to used.</param>
		/// <param name="inputs">The axes to combine.</param>
		public MultiInputIntAxis(InputManager im, AxisCombineMode mode, params IInputAxis<int>[] inputs)
		{
			if (im == null) throw new ArgumentNullException("im");
			if (inputs == null) throw new ArgumentNullException("inputs");
			_im = im;
			_mode = mode;
            _inputs = (IInputAxis<int>[])inputs.Clone();
		}

        /// <summary>
        /// Gets the value of the input axis.
        /// </summary> 
        public override int Value
        {
            get
            {
				var val = (_inputs.Length == 0 ? 0 : _inputs[0].Value);
				for (int i = 1; i < _inputs.Length; i++)
				{
					bool stop; UpdateValue(ref val, _inputs[i].Value, out stop);
					if (stop) break;
				}
				return val;
            }
        }

        /// <summary>
        /// Gets the previous value of the input axis.
        /// </summary> 
        public override int PrevValue
        {
            get
            {
				var val = (_inputs.Length == 0 ? 0 : _inputs[0].PrevValue);
				for (int i = 1; i < _inputs.Length; i++)
				{
					bool stop; UpdateValue(ref val, _inputs[i].PrevValue, out stop);
					if (stop) break;
				}
				return val;
            }
        }

		private void UpdateValue(ref int curValue, int nextValue, out bool stop)
		{
			switch(_mode)
			{
				case AxisCombineMode.Add: 			curValue = curValue + nextValue; break;
				case AxisCombineMode.Multiply: 		curValue = curValue * nextValue; break;
				case AxisCombineMode.Min: 			curValue = Mathx.Min(curValue, nextValue); break;
				case AxisCombineMode.Max: 			curValue = Mathx.Max(curValue, nextValue); break;
				case AxisCombineMode.FirstNonZero:  if (curValue == 0) curValue = nextValue; if (curValue != 0) { stop = true; return; } break;
				default:							throw new NotSupportedException(String.Format("Unknown AxisCombineMode '{0}'.", _mode));
			}
			stop = false;
		}

		/// <summary>
		/// Gets a value indicating the InputManager that produced this axis.
		/// </summary>
		protected sealed override InputManager GetInputManager() { return _im; }
	}
}
