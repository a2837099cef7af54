namespace Halfling.Gui.Components.Input
{
	/// <summary>
	/// When a click controller (or a scroll bar pager) reacts to a click.
	/// </summary>
	public enum ClickMode
	{
		/// <summary>When the button goes down.</summary>
		OnPress,
		/// <summary>When the button comes up again.</summary>
		OnRelease,
	}
}
