/*
 * Combines several 2D float axes into one. The X and Y sub-axes are split into separate lists,
 * each list is combined by a MultiInputAxis under the same mode, and both results go to the
 * wrapping base.
 */
namespace Halfling.Input
{
	public class MultiInput2Axis : WrappingInput2Axis
	{
		public MultiInput2Axis( InputManager im, AxisCombineMode mode, params IInput2Axis<float>[] inputs )
			: base( im, CreateXInputAxis( im, mode, inputs ), CreateYInputAxis( im, mode, inputs ) )
		{}

		/// <summary>
		/// Static, because it runs in the base constructor call before this instance exists.
		/// </summary>
		private static InputAxis CreateXInputAxis( InputManager im, AxisCombineMode mode, IInput2Axis<float>[] inputs )
		{
			IInputAxis<float>[] xArr = new IInputAxis<float>[inputs.Length];
			for( int ind = 0; ind < inputs.Length; ind++ )
				xArr[ind] = inputs[ind].X;
			return new MultiInputAxis( im, mode, xArr );
		}

		private static InputAxis CreateYInputAxis( InputManager im, AxisCombineMode mode, IInput2Axis<float>[] inputs )
		{
			IInputAxis<float>[] yArr = new IInputAxis<float>[inputs.Length];
			for( int ind = 0; ind < inputs.Length; ind++ )
				yArr[ind] = inputs[ind].Y;
			return new MultiInputAxis( im, mode, yArr );
		}
	}
}
