namespace Halfling.Graphics
{
	/// <summary>
	/// How the pixels of a <see cref="TextureData"/> are stored.
	/// </summary>
	public enum TextureFormat : byte
	{
		/// <summary>32 bits per pixel, blue, green, red, alpha.</summary>
		B8G8R8A8,
		/// <summary>Block compression 1 (DXT1): 8 bytes per 4x4 block.</summary>
		BC1,
		/// <summary>Block compression 3 (DXT5): 16 bytes per 4x4 block.</summary>
		BC3,

		Uncompressed = B8G8R8A8,
	}

	/// <summary>
	/// The image file formats a <see cref="TextureData"/> can be saved in.
	/// </summary>
	public enum FileFormat
	{
		Bmp,
		Png,
		Jpeg,
	}

	/// <summary>
	/// How <see cref="TextureData.Resize(IntVector2D, ResizeMode)"/> changes the image.
	/// </summary>
	public enum ResizeMode
	{
		/// <summary>The canvas grows or shrinks; the pixels stay where they are.</summary>
		CanvasOnly,
		/// <summary>The image is scaled to the new size.</summary>
		Stretch,
	}
}
