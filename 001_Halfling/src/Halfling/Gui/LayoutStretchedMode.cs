namespace Halfling.Gui
{
	/// <summary>
	/// How a layout box stretches its children.
	/// </summary>
	public enum LayoutStretchedMode
	{
		None,
		TopToBottom,
		Horizontal,
		Fill,

		#region Alternate names
		AutoHeight = TopToBottom,
		Height = TopToBottom,
		ParentWidth = TopToBottom,
		ExpandToParentWidth = TopToBottom,
		FillEvenRows = Fill,
		CenterOrCenter = Fill,
		All = Fill,
		#endregion
	}
}
