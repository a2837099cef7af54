namespace Halfling.Gui
{
	/// <summary>
	/// How the size of a scroll bar paddle is given.
	/// </summary>
	public enum PaddleSizeMode
	{
		/// <summary>In scroll bar value units (the paddle shows the page size).</summary>
		DynamicValue,
		/// <summary>In pixels, whatever the value range.</summary>
		FixedPixelSize,

		FixedPixel = FixedPixelSize,
		Pixels = FixedPixelSize,
		Size = FixedPixelSize,
		Value = DynamicValue,
	}
}
