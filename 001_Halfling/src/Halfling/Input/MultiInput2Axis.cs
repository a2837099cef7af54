using Halfling.Geometry;

namespace Halfling.Input
{
	/// <summary>
	/// A 2-dimensional input axis which combines N inputs using an AxisCombineMode.
	/// </summary>
	public class MultiInput2Axis : WrappingInput2Axis
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MultiInput2Axis"/> class.
		/// </summary>
		/// <param name="im">The input manager.</param>
		/// <param name="mode">The combination to used.</param>
		/// <param name="inputs">The axes to combine.</param>
		public MultiInput2Axis(InputManager im, AxisCombineMode mode, params IInput2Axis<float>[] inputs) :
			base(im, CreateXInputAxis(im, mode, inputs), CreateYInputAxis(im, mode, inputs))
		{
		}

		// Just help so we can wrap MultiInputAxis'
		private static InputAxis CreateXInputAxis(InputManager im, AxisCombineMode mode, IInput2Axis<float>[] inputs)
		{
			var inp = new IInputAxis<float>[inputs.Length];
			for (int i = 0; i < inputs.Length; i++)
				inp[i] = inputs[i].X;
			return new MultiInputAxis(im, mode, inp);
		}

		private static InputAxis CreateYInputAxis(InputManager im, AxisCombineMode mode, IInput2Axis<float>[] inputs)
		{
			var inp = new IInputAxis<float>[inputs.Length];
			for (int i = 0; i < inputs.Length; i++)
				inp[i] = inputs[i].Y;
			return new MultiInputAxis(im, mode, inp);
		}
	}
}
