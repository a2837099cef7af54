namespace Halfling.Developer.Editing
{
	/// <summary>
	/// The appearance and behaviour of how an object should be edited in the editing environment.
	/// </summary>
	public enum EditorFormFactor
	{
		/// <summary>
		/// The object should be edited inline with all other properties.
		/// </summary>
		Inline,

		/// <summary>
		/// The object should be edited inline with all other properties but the label should be assigned smaller space than its value.
		/// </summary>
		InlineSmallLabel,

		/// <summary>
		/// The object should be edited immediately below all other properties.
		/// </summary>
		Below,

		/// <summary>
		/// The object should be edited immediately below all other properties and is placed in an expander widget that is open by default.
		/// </summary>
		ExpandableBelow,

		/// <summary>
		/// The object should be edited immediately below all other properties and is placed in an expander widget that is open by default.
		/// If the object has been moved from its original position, a button is provided to move it back.
		/// </summary>
		ExpandableBelowOrPopout,

		/// <summary>
		/// There is no editor for the object.
		/// </summary>
		None
	}
}
