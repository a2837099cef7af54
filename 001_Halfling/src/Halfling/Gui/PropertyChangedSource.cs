namespace Halfling.Gui
{
	/// <summary>
	/// What changed a widget property, passed with its change notification.
	/// </summary>
	public enum PropertyChangedSource
	{
		/// <summary>Unknown or not reported.</summary>
		None,
		/// <summary>Code set it through the widget's API.</summary>
		API,
		/// <summary>The user changed it (e.g. by dragging).</summary>
		User,
		/// <summary>The widget changed it itself (e.g. automatic scroll bars).</summary>
		Auto,
		/// <summary>Input handling changed it.</summary>
		Input,
	}
}
