using SharpDX.Direct3D9;

namespace Halfling.Graphics
{
	internal interface ID3DTexture
	{
		/// <summary>
		/// Gets the D3D9 texture representing this textured resource.
		/// </summary>
		/// <returns>The texture.</returns>
		Texture GetTexture();
	}
}
