namespace Halfling.Gui
{
	/// <summary>
	/// The side of its button a dropper opens on.
	/// </summary>
	public enum DropperPosition
	{
		Bottom,
		Top,
		Left,
		Right,
		/// <summary>Not attached to the button.</summary>
		Float,
	}
}
