using System;
using Halfling.Geometry;

namespace Halfling.Input
{
	/// <summary>
	/// Defines the method used to combine a MultiInputAxis or MultiInput2Axis.
	/// </summary>
	public enum AxisCombineMode
	{
		/// <summary>
		/// The axes are added together (ex. value=val1+val2).
		/// </summary>
		Add,
		/// <summary>
		/// The axes are multiplied together (ex. value=val1*val2).
		/// </summary>
		Multiply,
		/// <summary>
		/// The first non-zero axis is used.
		/// </summary>
		FirstNonZero,
		/// <summary>
		/// The minimum axis value is used.
		/// </summary>
		Min,
		/// <summary>
		/// The maximum axis value is used.
		/// </summary>
		Max
	}

	/// <summary>
	/// A 1-dimensional input axis which combines N inputs using an AxisCombineMode.
	/// </summary>
	public partial class MultiInputAxis : InputAxis
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MultiInputAxis"/> class.
		/// </summary>
		/// <param name="im">The input manager.</param>
		/// <param name="mode">The combination to used.</param>
		/// <param name="inputs">The axes to combine.</param>
		public MultiInputAxis(InputManager im, AxisCombineMode mode, params IInputAxis<float>[] inputs)
		{
			if (im == null) throw new ArgumentNullException("im");
			if (inputs == null) throw new ArgumentNullException("inputs");
			_im = im;
			_mode = mode;
            _inputs = (IInputAxis<float>[])inputs.Clone();
		}

        /// <summary>
        /// Gets the value of the input axis.
        /// </summary> 
        public override float Value
        {
            get
            {
                var val = (_inputs.Length == 0 ? 0.0f : _inputs[0].Value);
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
        public override float PrevValue
        {
            get
            {
                var val = (_inputs.Length == 0 ? 0.0f : _inputs[0].PrevValue);
                for (int i = 1; i < _inputs.Length; i++)
                {
                    bool stop; UpdateValue(ref val, _inputs[i].PrevValue, out stop);
                    if (stop) break;
                }
                return val;
            }
        }

        private void UpdateValue(ref float curValue, float nextValue, out bool stop)
        {
            switch (_mode)
            {
                    case AxisCombineMode.Add:           curValue = curValue + nextValue; break;
                    case AxisCombineMode.Multiply:      curValue = curValue * nextValue; break;
                    case AxisCombineMode.Min:           curValue = Mathx.Min(curValue, nextValue); break;
                    case AxisCombineMode.Max:           curValue = Mathx.Max(curValue, nextValue); break;
                    case AxisCombineMode.FirstNonZero:  if (curValue.Equals(0.0f)) curValue = nextValue; stop = !curValue.Equals(0.0f); return;
                    default:                            throw new NotSupportedException(String.Format("Unknown AxisCombineMode '{0}'.", _mode));
            }
            stop = false;
        }

		/// <summary>
		/// Gets a value indicating the InputManager that produced this axis.
		/// </summary>
		protected sealed override InputManager GetInputManager() { return _im; }
	}
}
