/*
 * A render target backed by a single-level NullTexture of the requested size. Pixel access, sizes,
 * pointers and cloning all forward to that texture. CalculateMipmaps does nothing, since there is
 * only one level.
 */
using System;
using Halfling.Geometry;
using Halfling.IO;

namespace Halfling.Graphics.Null
{
	/// <summary>
	/// A render target of <see cref="NullGraphicsManager"/>: a texture of the given size with one mip level.
	/// </summary>
	public class NullRenderTarget : RenderTarget
	{
		private readonly NullGraphicsManager _gfx;
		private readonly NullTexture _pixels;

		public override IntColor this[int x, int y, int mipLevel = 0]
		{
			get { return _pixels[x, y, mipLevel]; }
			set { _pixels[x, y, mipLevel] = value; }
		}

		public override IntVector2D ActualSize => _pixels.ActualSize;

		public override IntVector2D SourceSize => _pixels.SourceSize;

		public override int MipLevels => 1;

		public override TextureSampleMode SampleMode { get; set; }

		public override TextureUVMode UVMode { get; set; }

		internal NullRenderTarget(NullGraphicsManager gfx, IntVector2D size)
			: base(new CreationParameters((AbsolutePath)null, IntColor.Zero, false, false), PerformanceMode.Static)
		{
			// Zero or negative sizes throw before any pixel memory is allocated.
			if (size.X <= 0 || size.Y <= 0)
				throw new ArgumentOutOfRangeException(nameof(size), "A render target must have a positive size.");
			_gfx = gfx ?? throw new ArgumentNullException(nameof(gfx));
			// Passing 1 as the mip count stops NullTexture from computing a full chain, which it
			// does when given 0.
			_pixels = new NullTexture(gfx, size, 1, PerformanceMode.Static);
		}

		public override void CalculateMipmaps(bool fixTransparentColors, bool preMultipliedByAlpha)
		{
		}

		public override Texture Clone(PerformanceMode perfMode)
		{
			// The clone is a plain NullTexture, not a render target.
			return _pixels.Clone(perfMode);
		}

		public override IntPtr GetUnsafeTempPointer(int mipLevel, out int strideBytes, bool readOnly)
		{
			return _pixels.GetUnsafeTempPointer(mipLevel, out strideBytes, readOnly);
		}

		protected override GraphicsManager GetGraphicsManager()
		{
			return _gfx;
		}

		protected override MipLevelData GetInitializationData(int mipLevel)
		{
			IntPtr ptr = _pixels.GetUnsafeTempPointer(mipLevel, out int stride, true);
			return new MipLevelData(ptr, stride, GetActualMipLevelSize(mipLevel));
		}

		protected override void Dispose(bool disposing)
		{
			// The inner texture is disposed only on explicit disposal, not on the finalizer path.
			if (disposing)
				_pixels.Dispose();
			base.Dispose(disposing);
		}
	}
}
