namespace Halfling.Graphics.Text
{
	/// <summary>
	/// Horizontal alignment of text in its rect.
	/// </summary>
	public enum HAlignment
	{
		Left,
		Center,
		Right,

		Centered = Center,
	}
}
