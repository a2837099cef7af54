namespace Halfling.Graphics.Text
{
	/// <summary>
	/// A side of a character (e.g. where a caret is placed).
	/// </summary>
	public enum CharSide
	{
		Left,
		Right,
	}
}
