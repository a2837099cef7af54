namespace Halfling.Gui
{
	/// <summary>
	/// What a selection manager does when a widget is selected while the maximum number is already selected.
	/// </summary>
	public enum MaxSelectedMode
	{
		/// <summary>The new widget is not selected.</summary>
		DontSelect,
		/// <summary>The most recently selected widget is deselected.</summary>
		DeselectPrevious,
		/// <summary>The widget selected longest ago is deselected.</summary>
		DeselectOldest,
	}
}
