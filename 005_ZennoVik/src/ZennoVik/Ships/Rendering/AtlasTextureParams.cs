using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;

namespace ZennoVik.Ships.Rendering
{
	/// <summary>
	/// How a texture atlas of ship sprites is built (read from the rules: render layers, blueprints, crew ...).
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	internal class AtlasTextureParams
	{
		[Serial(Optional = true)]
		public TextureSampleMode SampleMode = TextureSampleMode.Linear;

		[Serial(Optional = true)]
		public TextureUVMode UVMode = TextureUVMode.Clamp;

		/// <summary>Mip levels of the texture; 0 for a full chain.</summary>
		[Serial(Optional = true)]
		public int MipLevels;

		/// <summary>Pixels left between sprites.</summary>
		[Serial(Optional = true)]
		public int Padding = 2;

		/// <summary>Largest atlas size in pixels.</summary>
		[Serial(Optional = true)]
		public IntVector2D MaxSize = new IntVector2D(4096, 4096);

		[Serial(Optional = true)]
		public bool PreMultiplyByAlpha;

		[Serial(Optional = true)]
		public bool FixTransparentColors;
	}
}
