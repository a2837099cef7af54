using Halfling.Geometry;

namespace Halfling.Input
{
	/// <summary>
	/// A 2-dimensional integer input axis which combines N inputs using an AxisCombineMode.
	/// </summary>
	public class MultiInputInt2Axis : WrappingInputInt2Axis
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MultiInputInt2Axis"/> class.
		/// </summary>
		/// <param name="im">The input manager.</param>
		/// <param name="mode">The combination to used.</param>
		/// <param name="inputs">The axes to combine.</param>
		public MultiInputInt2Axis(InputManager im, AxisCombineMode mode, params IInput2Axis<int>[] inputs) :
			base(im, CreateXInputAxis(im, mode, inputs), CreateYInputAxis(im, mode, inputs))
		{ 
		}

		// Just help so we can wrap MultiInputIntAxis'
		private static InputIntAxis CreateXInputAxis(InputManager im, AxisCombineMode mode, IInput2Axis<int>[] inputs)
		{
			var inp = new IInputAxis<int>[inputs.Length];
			for (int i = 0; i < inputs.Length; i++) inp[i] = inputs[i].X;
			return new MultiInputIntAxis(im, mode, inp);
		}

		private static InputIntAxis CreateYInputAxis(InputManager im, AxisCombineMode mode, IInput2Axis<int>[] inputs)
		{
			var inp = new IInputAxis<int>[inputs.Length];
			for (int i = 0; i < inputs.Length; i++) inp[i] = inputs[i].Y;
			return new MultiInputIntAxis(im, mode, inp);
		}
	}
}
