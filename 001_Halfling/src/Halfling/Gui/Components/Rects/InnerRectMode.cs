namespace Halfling.Gui.Components.Rects
{
	/// <summary>
	/// Where an inner rect of a given size sits inside an outer rect.
	/// </summary>
	public enum InnerRectMode
	{
		Fill,
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
		LeftStretch,
		RightStretch,
		TopStretch,
		BottomStretch,

		#region Alternate names
		Stretch = Fill,
		FillInner = Fill,
		Match = Fill,
		LeaveOuterAsIs = Fill,
		Fit = Center,
		FixedSize = Center,
		Cropped = Center,
		ContainAspect = Center,
		#endregion
	}
}
