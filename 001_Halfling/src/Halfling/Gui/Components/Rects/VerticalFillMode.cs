namespace Halfling.Gui.Components.Rects
{
	/// <summary>
	/// How a rect that shows a fraction (e.g. a progress bar) fills vertically.
	/// </summary>
	public enum VerticalFillMode
	{
		/// <summary>Always the full height.</summary>
		AlwaysFull,
		TopToBottom,
		BottomToTop,
		/// <summary>From the center out to both sides.</summary>
		CenterOut,
	}
}
