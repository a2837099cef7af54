namespace Halfling.Gui.Components.Graphics
{
	/// <summary>
	/// How a sprite's UVs follow the size of the rect it is drawn in.
	/// </summary>
	public enum SpriteUVMode
	{
		/// <summary>The whole UV rect is stretched over the rect.</summary>
		Stretch,
		/// <summary>The texture repeats at its natural size.</summary>
		Repeat,
		/// <summary>The UV rect is cut to the part that fits at natural size.</summary>
		Crop,
	}
}
