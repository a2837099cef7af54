/*
 * A texture whose mip levels are managed IntColor arrays, stored row-major with each level's
 * actual width as the row stride. Every level is pinned from allocation until Dispose, so
 * GetUnsafeTempPointer returns a stable address. The constructors set the sizes, allocate the
 * levels, fill level 0 and then post-process it. Clone copies every level into newly pinned
 * arrays.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.IO;
using Halfling.Performance;

namespace Halfling.Graphics.Null
{
	/// <summary>
	/// A texture of <see cref="NullGraphicsManager"/>: its pixels are kept in memory, nothing is uploaded.
	/// </summary>
	public class NullTexture : Texture
	{
		#region Fields

		private readonly NullGraphicsManager _gfx;
		/// <summary>
		/// Level i holds width × height entries of GetActualMipLevelSize(i).
		/// </summary>
		private IntColor[][] _levels;
		/// <summary>
		/// One pinned handle per level, matching _levels index for index.
		/// </summary>
		private GCHandle[] _handles;
		private bool _disposed;

		#endregion

		#region Properties

		public override unsafe IntColor this[int x, int y, int mipLevel = 0]
		{
			get
			{
				CheckPixel(x, y, mipLevel);
				// Row-major indexing: on a level 8 wide, pixel (3, 2) is at 2 × 8 + 3 = 19.
				return _levels[mipLevel][y * GetActualMipLevelSize(mipLevel).X + x];
			}
			set
			{
				CheckPixel(x, y, mipLevel);
				_levels[mipLevel][y * GetActualMipLevelSize(mipLevel).X + x] = value;
			}
		}

		public override IntVector2D ActualSize { get; }

		public override IntVector2D SourceSize { get; }

		public override int MipLevels { get; }

		public override TextureSampleMode SampleMode { get; set; }

		public override TextureUVMode UVMode { get; set; }

		#endregion

		#region Constructors

		internal NullTexture(NullGraphicsManager gfx, IntVector2D size, int mipLevels, PerformanceMode perfMode)
			: base(new CreationParameters((AbsolutePath)null, IntColor.Zero, false, false), perfMode)
		{
			_gfx = gfx ?? throw new ArgumentNullException(nameof(gfx));
			SourceSize = size;
			ActualSize = size;
			// A mipLevels value of 0 asks for the full chain from GetMipLevelsForSize.
			MipLevels = mipLevels != 0 ? mipLevels : GetMipLevelsForSize(ActualSize);
			AllocMipLevels();
		}

		internal NullTexture(NullGraphicsManager gfx, Bitmap bmp, int mipLevels, AbsolutePath filepath, IntColor colorKey,
			bool fixTransparentColors, bool preMultiplyByAlpha, PerformanceMode perfMode)
			: base(new CreationParameters(filepath, colorKey, fixTransparentColors, preMultiplyByAlpha), perfMode)
		{
			if (bmp == null) throw new ArgumentNullException(nameof(bmp));
			_gfx = gfx ?? throw new ArgumentNullException(nameof(gfx));
			SourceSize = new IntVector2D(bmp.Width, bmp.Height);
			// ActualSize is Mathx.Pow2Ceiling of each source dimension. Rows use ActualSize.X as
			// their stride, so the source pixels sit in the top-left corner and any remainder
			// stays at default values.
			ActualSize = new IntVector2D(Mathx.Pow2Ceiling(SourceSize.X), Mathx.Pow2Ceiling(SourceSize.Y));
			MipLevels = mipLevels != 0 ? mipLevels : GetMipLevelsForSize(ActualSize);
			AllocMipLevels();
			// The pixels must be in level 0 before PostprocessData runs over them.
			LoadBitmap(bmp);
			PostprocessData(colorKey, fixTransparentColors, preMultiplyByAlpha);
		}

		internal NullTexture(NullGraphicsManager gfx, Fast2DArray<IntColor> data, int mipLevels, AbsolutePath filepath,
			IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha, PerformanceMode perfMode)
			: base(new CreationParameters(filepath, colorKey, fixTransparentColors, preMultiplyByAlpha), perfMode)
		{
			if (data == null) throw new ArgumentNullException(nameof(data));
			_gfx = gfx ?? throw new ArgumentNullException(nameof(gfx));
			SourceSize = new IntVector2D(data.Width, data.Height);
			ActualSize = new IntVector2D(Mathx.Pow2Ceiling(SourceSize.X), Mathx.Pow2Ceiling(SourceSize.Y));
			MipLevels = mipLevels != 0 ? mipLevels : GetMipLevelsForSize(ActualSize);
			AllocMipLevels();
			for (int y = 0; y < data.Height; y++)
			{
				for (int x = 0; x < data.Width; x++)
					_levels[0][y * ActualSize.X + x] = data[x, y];
			}
			PostprocessData(colorKey, fixTransparentColors, preMultiplyByAlpha);
		}

		/// <summary>
		/// The copy gets its own pinned arrays, so writes to either texture do not affect the
		/// other.
		/// </summary>
		private NullTexture(NullTexture other, PerformanceMode perfMode)
			: base(other.CreateParams, perfMode)
		{
			_gfx = other._gfx;
			SourceSize = other.SourceSize;
			ActualSize = other.ActualSize;
			MipLevels = other.MipLevels;
			SampleMode = other.SampleMode;
			UVMode = other.UVMode;
			AllocMipLevels();
			for (int i = 0; i < MipLevels; i++)
				Array.Copy(other._levels[i], _levels[i], _levels[i].Length);
		}

		#endregion

		#region Methods

		public override void CalculateMipmaps(bool fixTransparentColors, bool preMultipliedByAlpha)
		{
			ComputeMipmaps(fixTransparentColors, preMultipliedByAlpha);
		}

		public override Texture Clone(PerformanceMode perfMode)
		{
			return new NullTexture(this, perfMode);
		}

		public override IntPtr GetUnsafeTempPointer(int mipLevel, out int strideBytes, bool readOnly)
		{
			if (!readOnly && PerformanceMode == PerformanceMode.Immutable)
				throw new InvalidOperationException("Cannot get a writable temp pointer when PerformanceMode is Immutable.");
			if (mipLevel < 0 || mipLevel >= MipLevels)
				throw new ArgumentOutOfRangeException(nameof(mipLevel));

			// Four bytes per IntColor, so a level 64 wide has a stride of 256 bytes.
			strideBytes = GetActualMipLevelSize(mipLevel).X * 4;
			// The address stays valid until Dispose, because the level stays pinned.
			return _handles[mipLevel].AddrOfPinnedObject();
		}

		protected override GraphicsManager GetGraphicsManager()
		{
			return _gfx;
		}

		protected override MipLevelData GetInitializationData(int mipLevel)
		{
			IntPtr ptr = GetUnsafeTempPointer(mipLevel, out int stride, true);
			return new MipLevelData(ptr, stride, GetActualMipLevelSize(mipLevel));
		}

		protected override void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls do nothing. Handles are freed on both the
			// disposing and finalizer paths, but base.Dispose runs only when disposing is true.
			if (!_disposed)
			{
				if (disposing)
					base.Dispose(true);

				foreach (var handle in _handles)
				{
					if (handle.IsAllocated)
						handle.Free();
				}
				_levels = null;
				_disposed = true;
			}
		}

		private void AllocMipLevels()
		{
			_levels = new IntColor[MipLevels][];
			_handles = new GCHandle[MipLevels];
			for (int i = 0; i < MipLevels; i++)
			{
				IntVector2D size = GetActualMipLevelSize(i);
				_levels[i] = new IntColor[size.X * size.Y];
				// Pinned once at allocation and released only in Dispose.
				_handles[i] = GCHandle.Alloc(_levels[i], GCHandleType.Pinned);
			}
		}

		private void CheckPixel(int x, int y, int mipLevel)
		{
			if (mipLevel < 0 || mipLevel >= MipLevels)
				throw new ArgumentOutOfRangeException(nameof(mipLevel));
			IntVector2D size = GetActualMipLevelSize(mipLevel);
			if (x < 0 || y < 0 || x >= size.X || y >= size.Y)
				throw new ArgumentOutOfRangeException(x < 0 || x >= size.X ? nameof(x) : nameof(y));
		}

		#endregion
	}
}
