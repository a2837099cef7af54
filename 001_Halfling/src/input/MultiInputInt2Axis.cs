/*
 * Integer version of the 2D combiner. Each input's X and Y sub-axes are gathered into separate
 * lists and combined by a MultiInputIntAxis under one mode, then wrapped as a 2D axis.
 */
namespace Halfling.Input
{
	public class MultiInputInt2Axis : WrappingInputInt2Axis
	{
		public MultiInputInt2Axis( InputManager im, AxisCombineMode mode, params IInput2Axis<int>[] inputs )
			: base( im, CreateXInputAxis( im, mode, inputs ), CreateYInputAxis( im, mode, inputs ) )
		{}

		/// <summary>
		/// Static, because it is evaluated in the base constructor argument list.
		/// </summary>
		private static InputIntAxis CreateXInputAxis( InputManager im, AxisCombineMode mode, IInput2Axis<int>[] inputs )
		{
			IInputAxis<int>[] xArr = new IInputAxis<int>[inputs.Length];
			for( int ind = 0; ind < inputs.Length; ind++ )
				xArr[ind] = inputs[ind].X;
			return new MultiInputIntAxis( im, mode, xArr );
		}

		private static InputIntAxis CreateYInputAxis( InputManager im, AxisCombineMode mode, IInput2Axis<int>[] inputs )
		{
			IInputAxis<int>[] yArr = new IInputAxis<int>[inputs.Length];
			for( int ind = 0; ind < inputs.Length; ind++ )
				yArr[ind] = inputs[ind].Y;
			return new MultiInputIntAxis( im, mode, yArr );
		}
	}
}
