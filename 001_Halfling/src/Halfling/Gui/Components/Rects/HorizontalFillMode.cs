namespace Halfling.Gui.Components.Rects
{
	/// <summary>
	/// How a rect that shows a fraction (e.g. a progress bar) fills horizontally.
	/// </summary>
	public enum HorizontalFillMode
	{
		/// <summary>Always the full width.</summary>
		AlwaysFull,
		LeftToRight,
		RightToLeft,
		/// <summary>From the center out to both sides.</summary>
		CenterOut,
	}
}
