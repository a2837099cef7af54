/*
 * Builds NullTexture objects for the three kinds of source: a bitmap, a 2D color array, or a bare
 * size. Each overload calls the matching NullTexture constructor and then applies the sample and
 * UV modes through Configure, since those constructors do not take them.
 */
using System;
using System.Drawing;
using Halfling.Geometry;
using Halfling.IO;
using Halfling.Performance;

namespace Halfling.Graphics.Null
{
	/// <summary>
	/// The texture factory of <see cref="NullGraphicsManager"/>: textures keep their pixels in memory.
	/// </summary>
	public class NullTextureFactory : TextureFactory
	{
		private readonly NullGraphicsManager _gfx;

		internal NullTextureFactory(NullGraphicsManager gfx)
		{
			_gfx = gfx ?? throw new ArgumentNullException(nameof(gfx));
		}

		protected override Texture CreateTexture(Bitmap bmp, AbsolutePath filepath, TextureSampleMode sampleMode, TextureUVMode uvMode,
			int mipLevels, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha, PerformanceMode perfMode)
		{
			var tex = new NullTexture(_gfx, bmp, mipLevels, filepath, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode);
			// The modes are set after construction, so any post-processing inside the constructor
			// has already run by then.
			return Configure(tex, sampleMode, uvMode);
		}

		protected override Texture CreateTexture(Fast2DArray<IntColor> array, AbsolutePath filepath, TextureSampleMode sampleMode,
			TextureUVMode uvMode, int mipLevels, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha,
			PerformanceMode perfMode)
		{
			var tex = new NullTexture(_gfx, array, mipLevels, filepath, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode);
			return Configure(tex, sampleMode, uvMode);
		}

		protected override Texture CreateTexture(IntVector2D size, TextureSampleMode sampleMode, TextureUVMode uvMode, int mipLevels,
			PerformanceMode perfMode)
		{
			// A texture created from a size alone keeps default pixel values and gets no
			// post-processing.
			var tex = new NullTexture(_gfx, size, mipLevels, perfMode);
			return Configure(tex, sampleMode, uvMode);
		}

		/// <summary>
		/// Shared by all three overloads; it sets the two modes and returns the texture it was
		/// given.
		/// </summary>
		private static Texture Configure(Texture tex, TextureSampleMode sampleMode, TextureUVMode uvMode)
		{
			tex.SampleMode = sampleMode;
			tex.UVMode = uvMode;
			return tex;
		}
	}
}
