/*
 * Builds D3D11Textures for the engine's texture factory. Each of the three overloads (from a
 * bitmap, from a pixel array, or blank at a given size) maps the requested performance mode
 * through ToTexturePerformanceMode, constructs the texture, and then sets its sample and UV modes
 * through Configure, which returns it as a Texture.
 */
using System;
using System.Drawing;
using Halfling.Geometry;
using Halfling.IO;
using Halfling.Performance;

namespace Halfling.Graphics.D3D11
{
	/// <summary>
	/// Creates <see cref="D3D11Texture"/>s for a <see cref="D3D11GraphicsManager"/>.
	/// </summary>
	internal class D3D11TextureFactory : TextureFactory
	{
		private readonly D3D11GraphicsManager _gfx;

		public D3D11TextureFactory(D3D11GraphicsManager gfx)
		{
			// A null manager is rejected here rather than when the first texture is created.
			_gfx = gfx ?? throw new ArgumentNullException(nameof(gfx));
		}

		#region TextureFactory Members

		protected override Texture CreateTexture(Bitmap bmp, AbsolutePath filepath, TextureSampleMode sampleMode, TextureUVMode uvMode,
			int mipLevels, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha, PerformanceMode perfMode)
		{
			var tex = new D3D11Texture(_gfx, bmp, mipLevels, filepath, colorKey, fixTransparentColors, preMultiplyByAlpha, ToTexturePerformanceMode(perfMode));
			return Configure(tex, sampleMode, uvMode);
		}

		protected override Texture CreateTexture(Fast2DArray<IntColor> array, AbsolutePath filepath, TextureSampleMode sampleMode, TextureUVMode uvMode,
			int mipLevels, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha, PerformanceMode perfMode)
		{
			var tex = new D3D11Texture(_gfx, array, mipLevels, filepath, colorKey, fixTransparentColors, preMultiplyByAlpha, ToTexturePerformanceMode(perfMode));
			return Configure(tex, sampleMode, uvMode);
		}

		protected override Texture CreateTexture(IntVector2D size, TextureSampleMode sampleMode, TextureUVMode uvMode, int mipLevels,
			PerformanceMode perfMode)
		{
			var tex = new D3D11Texture(_gfx, size, mipLevels, ToTexturePerformanceMode(perfMode));
			return Configure(tex, sampleMode, uvMode);
		}

		#endregion

		/// <summary>
		/// A D3D11 texture is either immutable, updated with UpdateSubresource (static) or mapped with write-discard (dynamic).
		/// The array-only modes map onto the texture mode that updates the same way.
		/// </summary>
		internal static PerformanceMode ToTexturePerformanceMode(PerformanceMode perfMode)
		{
			// Immutable, Static and Dynamic pass through unchanged, while DynamicDiscard and
			// DynamicStreaming both become Dynamic; for example, a DynamicStreaming request yields
			// a Dynamic texture. Any other value throws. D3D11RenderTarget.Clone uses this mapping
			// as well.
			switch (perfMode)
			{
				case PerformanceMode.Immutable:
				case PerformanceMode.Static:
				case PerformanceMode.Dynamic:
					return perfMode;
				case PerformanceMode.DynamicDiscard:
				case PerformanceMode.DynamicStreaming:
					return PerformanceMode.Dynamic;
				default:
					throw new ArgumentOutOfRangeException(nameof(perfMode), perfMode, null);
			}
		}

		/// <summary>
		/// The modes are applied after construction because the texture constructors shown here
		/// take no sample or UV mode.
		/// </summary>
		private static Texture Configure(D3D11Texture tex, TextureSampleMode sampleMode, TextureUVMode uvMode)
		{
			tex.SampleMode = sampleMode;
			tex.UVMode = uvMode;
			return tex;
		}
	}
}
