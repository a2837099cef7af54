namespace Halfling.Graphics.Text
{
	/// <summary>
	/// Vertical alignment of text in its rect.
	/// </summary>
	public enum VAlignment
	{
		Top,
		Center,
		Bottom,

		Middle = Center,
	}
}
