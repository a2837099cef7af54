namespace Halfling.Gui
{
	/// <summary>
	/// A corner of a rect (e.g. where a tool tip is attached to its source).
	/// </summary>
	public enum Corner
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,

		BotLeft = BottomLeft,
		BotRight = BottomRight,
	}
}
