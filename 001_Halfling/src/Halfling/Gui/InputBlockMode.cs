namespace Halfling.Gui
{
	/// <summary>
	/// When a widget takes the mouse, so that widgets behind it don't get it.
	/// </summary>
	public enum InputBlockMode
	{
		/// <summary>The widget takes the mouse only where one of its components (or children) takes it.</summary>
		Auto,

		/// <summary>The widget takes the mouse wherever the mouse is over it.</summary>
		Always
	}
}
