namespace Halfling.Graphics
{
	/// <summary>
	/// How a texture is sampled between texels.
	/// </summary>
	public enum TextureSampleMode
	{
		Linear,
		Point,

		Nearest = Point,
		Close = Point,
	}
}
