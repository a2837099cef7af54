namespace Halfling.Developer.Editing
{
	/// <summary>
	/// The shape an editor gui takes.
	/// </summary>
	public enum GuiFormFactor
	{
		None,
		Tiny,
		Inline,
		SmallRectangle,
		LargeRectangle,
		ExpandableBelow,
		ExpandableBelowIndented,
		ExpandableBelowOrPopout,
		ExpandableBelowIndentedOrPopout,
	}
}
