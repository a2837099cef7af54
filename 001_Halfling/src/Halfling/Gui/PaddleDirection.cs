namespace Halfling.Gui
{
	/// <summary>
	/// The way a scroll bar paddle moves as its value grows.
	/// </summary>
	public enum PaddleDirection
	{
		LeftToRight,
		RightToLeft,
		TopToBottom,
		BottomToTop,
	}
}
