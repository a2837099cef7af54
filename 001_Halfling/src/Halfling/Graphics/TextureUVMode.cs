namespace Halfling.Graphics
{
	/// <summary>
	/// What a texture returns for UVs outside 0..1.
	/// </summary>
	public enum TextureUVMode
	{
		Clamp,
		Wrap,

		Normal = Clamp,
	}
}
