namespace Halfling.Gui.Components.ScrollBars
{
	public partial class ScrollBarPaddle
	{
		#region Fields

		private bool p_showValueText;
		private string p_valueTextFormat;

		#endregion

		#region Components

		/// <summary>Sizes and places the paddle along the bar from the value range.</summary>
		public PaddleRectController RectController { get; private set; }
		/// <summary>Moves the value while the paddle is dragged.</summary>
		public PaddleDragController DragController { get; private set; }

		#endregion
	}
}
