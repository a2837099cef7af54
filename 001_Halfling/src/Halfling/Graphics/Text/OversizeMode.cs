namespace Halfling.Graphics.Text
{
	/// <summary>
	/// What happens to text wider than its rect.
	/// </summary>
	public enum OversizeMode
	{
		/// <summary>Lines run past the rect.</summary>
		None,
		/// <summary>Lines are broken at word boundaries to fit the rect width.</summary>
		Wrap,
		/// <summary>The font is scaled down until the text fits.</summary>
		Shrink,
	}
}
