/*
 * Declares the factory's list of textures and three creation hooks for a concrete graphics
 * backend: from a Bitmap, from a pixel array, or blank at a given size. The first two take a file
 * path, colour key and alpha options.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Halfling.Geometry;
using Halfling.IO;
using Halfling.Performance;

namespace Halfling.Graphics
{
	public abstract partial class TextureFactory
	{
		/// <summary>The textures this factory made, for finding one that was already loaded.</summary>
		private readonly List<WeakReference<Texture>> _textures;

		protected abstract Texture CreateTexture(Bitmap bmp, AbsolutePath filepath, TextureSampleMode sampleMode, TextureUVMode uvMode,
			int mipLevels, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha, PerformanceMode perfMode);

		protected abstract Texture CreateTexture(Fast2DArray<IntColor> array, AbsolutePath filepath, TextureSampleMode sampleMode,
			TextureUVMode uvMode, int mipLevels, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha,
			PerformanceMode perfMode);

		/// <summary>
		/// A blank texture takes no file path or colour key, only its size, sampling, UV handling,
		/// mip count and performance mode.
		/// </summary>
		protected abstract Texture CreateTexture(IntVector2D size, TextureSampleMode sampleMode, TextureUVMode uvMode, int mipLevels,
			PerformanceMode perfMode);
	}
}
