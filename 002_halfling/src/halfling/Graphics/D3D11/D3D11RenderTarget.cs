/*
 * Wraps a GPU color texture that can be drawn into and sampled, plus a depth/stencil texture of
 * the same size, and gives CPU access to its pixels through a copy held in aligned unmanaged
 * memory. While _cpuDataDirty is false, the copy is refreshed from the GPU through a staging
 * texture before each access. Once a write sets the flag, accesses use the copy as it is until
 * UpdateDirtyData uploads it and clears the flag. _bindCount, which the graphics manager keeps
 * through ID3D11Texture, decides whether a change must also raise the manager's dirty flags.
 */
using System;
using System.ComponentModel;
using Halfling.Geometry;
using Halfling.Performance;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using MapFlags = SharpDX.Direct3D11.MapFlags;

namespace Halfling.Graphics.D3D11
{
	/// <summary>
	/// A render target with a color texture (that shaders can also sample) and a depth/stencil buffer.
	/// Pixel access goes through a CPU copy that is read back from the GPU when asked for and written back when changed.
	/// </summary>
	internal class D3D11RenderTarget : RenderTarget, ID3D11Texture
	{
		/// <summary>
		/// This is the format PrimitiveInfo gives IntColor, so each pixel of the CPU copy reads as
		/// one IntColor.
		/// </summary>
		internal const Format RGBA_FORMAT = Format.B8G8R8A8_UNorm;
		internal const Format DEPTH_STENCIL_FORMAT = Format.D24_UNorm_S8_UInt;

		private readonly D3D11GraphicsManager _gfx;
		private ShaderResourceView _resourceView;
		/// <summary>
		/// The aligned pointer used for pixel access; _cpuDataDealloc is the block that gets freed.
		/// Both stay zero until the first read-back.
		/// </summary>
		private IntPtr _cpuData;
		private IntPtr _cpuDataDealloc;
		private readonly int _cpuStride;
		private bool _cpuDataDirty;
		private int _bindCount;
		private bool _disposed;

		#region Properties

		internal Texture2D RgbaTexture { get; private set; }

		internal Texture2D DepthStencilTexture { get; private set; }

		internal RenderTargetView RenderTargetView { get; private set; }

		internal DepthStencilView DepthStencilView { get; private set; }

		public override IntVector2D ActualSize { get; }

		public override IntVector2D SourceSize { get; }

		public override int MipLevels => 1;

		public override unsafe IntColor this[int x, int y, int mipLevel = 0]
		{
			get
			{
				CheckMipLevel(mipLevel);
				// A read-back while the copy is dirty would overwrite writes not yet uploaded, so
				// it happens only while the copy is clean. Row y starts y * _cpuStride bytes into
				// the copy.
				if (!_cpuDataDirty)
				{
					ReadBack();
				}
				return ((IntColor*)(_cpuData + _cpuStride * y))[x];
			}
			set
			{
				CheckMipLevel(mipLevel);
				if (!_cpuDataDirty)
				{
					ReadBack();
				}
				((IntColor*)(_cpuData + _cpuStride * y))[x] = value;
				MarkCpuDataDirty();
			}
		}

		private TextureSampleMode p_sampleMode = TextureSampleMode.Linear;
		public override TextureSampleMode SampleMode
		{
			get { return p_sampleMode; }
			set
			{
				if (!Enum.IsDefined(typeof(TextureSampleMode), value)) throw new InvalidEnumArgumentException("value", (int)value, typeof(TextureSampleMode));
				p_sampleMode = value;
				// Sampler states need rebuilding only while the target is bound.
				if (_bindCount > 0)
				{
					_gfx._dirty |= D3D11GraphicsManager.DirtyFlags.TextureSamplerStates;
				}
			}
		}

		private TextureUVMode p_uvMode = TextureUVMode.Clamp;
		public override TextureUVMode UVMode
		{
			get { return p_uvMode; }
			set
			{
				if (!Enum.IsDefined(typeof(TextureUVMode), value)) throw new InvalidEnumArgumentException("value", (int)value, typeof(TextureUVMode));
				p_uvMode = value;
				if (_bindCount > 0)
				{
					_gfx._dirty |= D3D11GraphicsManager.DirtyFlags.TextureSamplerStates;
				}
			}
		}

		ShaderResourceView ID3D11Texture.ResourceView => _resourceView;

		#endregion

		internal unsafe D3D11RenderTarget(D3D11GraphicsManager gfx, IntVector2D size)
			: base(new CreationParameters((IO.AbsolutePath)null, IntColor.Zero, false, false), PerformanceMode.Static)
		{
			if (gfx == null) throw new ArgumentNullException(nameof(gfx));
			if (size.X < 1 || size.Y < 1) throw new ArgumentException("Size must be at least 1x1.", nameof(size));

			_gfx = gfx;
			SourceSize = size;
			ActualSize = size;
			_cpuStride = size.X * sizeof(IntColor);

			// One mip level, no multisampling and default usage. The texture is bound as both a
			// render target and a shader resource, so it can be drawn into and sampled.
			var rgbaDesc = new Texture2DDescription
			{
				ArraySize = 1,
				BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
				CpuAccessFlags = CpuAccessFlags.None,
				Format = RGBA_FORMAT,
				Width = size.X,
				Height = size.Y,
				MipLevels = 1,
				OptionFlags = ResourceOptionFlags.None,
				SampleDescription = new SampleDescription(1, 0),
				Usage = ResourceUsage.Default
			};
			RgbaTexture = new Texture2D(gfx._dev, rgbaDesc);
			RenderTargetView = new RenderTargetView(gfx._dev, RgbaTexture);
			_resourceView = new ShaderResourceView(gfx._dev, RgbaTexture);

			// A struct copy of the color description, so the size and sampling match; only the
			// format and the bind flags change.
			var depthDesc = rgbaDesc;
			depthDesc.BindFlags = BindFlags.DepthStencil;
			depthDesc.Format = DEPTH_STENCIL_FORMAT;
			DepthStencilTexture = new Texture2D(gfx._dev, depthDesc);
			DepthStencilView = new DepthStencilView(gfx._dev, DepthStencilTexture);
		}

		~D3D11RenderTarget()
		{
			Dispose(false);
		}

		/// <summary>
		/// The D3D objects are released only on an explicit Dispose. The unmanaged CPU copy is
		/// freed on both paths, including the finalizer, and _disposed stops a second call from
		/// freeing anything twice.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (!_disposed)
			{
				if (disposing)
				{
					GC.SuppressFinalize(this);
					_resourceView?.Dispose();
					_resourceView = null;
					RenderTargetView?.Dispose();
					RenderTargetView = null;
					DepthStencilView?.Dispose();
					DepthStencilView = null;
					RgbaTexture?.Dispose();
					RgbaTexture = null;
					DepthStencilTexture?.Dispose();
					DepthStencilTexture = null;
				}
				if (_cpuDataDealloc != IntPtr.Zero)
				{
					MemoryTools.DeallocAligned(_cpuDataDealloc);
					_cpuDataDealloc = IntPtr.Zero;
					_cpuData = IntPtr.Zero;
				}
				_disposed = true;
			}
		}

		#region Texture Members

		public override void CalculateMipmaps(bool fixTransparentColors, bool preMultipliedByAlpha)
		{
			// A render target has one mip level only.
		}

		public override Texture Clone(PerformanceMode perfMode)
		{
			if (!_cpuDataDirty)
			{
				ReadBack();
			}
			var pixels = new Fast2DArray<IntColor>(SourceSize.X, SourceSize.Y);
			for (int y = 0; y < SourceSize.Y; y++)
			{
				for (int x = 0; x < SourceSize.X; x++)
				{
					pixels[x, y] = this[x, y];
				}
			}
			var clone = new D3D11Texture(_gfx, pixels, 1, null, IntColor.Zero, false, false, D3D11TextureFactory.ToTexturePerformanceMode(perfMode));
			clone.SampleMode = SampleMode;
			clone.UVMode = UVMode;
			return clone;
		}

		/// <summary>
		/// Buffered primitives are flushed first, so they are submitted before the texture's
		/// contents change.
		/// </summary>
		public override void UploadHint()
		{
			if (_cpuDataDirty)
			{
				_gfx.FlushBufferedDynamicPrimitives(false);
				((ID3D11Texture)this).UpdateDirtyData();
			}
		}

		public override IntPtr GetUnsafeTempPointer(int mipLevel, out int strideBytes, bool readOnly)
		{
			CheckMipLevel(mipLevel);
			if (!_cpuDataDirty)
			{
				ReadBack();
			}
			// A writable pointer counts as a write at once, because changes made through it are
			// not seen any other way.
			if (!readOnly)
			{
				MarkCpuDataDirty();
			}
			strideBytes = _cpuStride;
			return _cpuData;
		}

		protected override GraphicsManager GetGraphicsManager()
		{
			return _gfx;
		}

		protected override MipLevelData GetInitializationData(int mipLevel)
		{
			CheckMipLevel(mipLevel);
			if (!_cpuDataDirty)
			{
				ReadBack();
			}
			return new MipLevelData(_cpuData, _cpuStride, ActualSize);
		}

		#endregion

		#region ID3D11Texture Members

		void ID3D11Texture.IncrementBindCount()
		{
			_bindCount++;
		}

		void ID3D11Texture.DecrementBindCount()
		{
			_bindCount--;
		}

		void ID3D11Texture.UpdateDirtyData()
		{
			if (_cpuDataDirty)
			{
				// Uploads the whole copy to subresource 0, with a row pitch of _cpuStride and a
				// slice pitch of one full image.
				_gfx._dc.UpdateSubresource(new SharpDX.DataBox(_cpuData, _cpuStride, _cpuStride * ActualSize.Y), RgbaTexture, 0);
				_cpuDataDirty = false;
			}
		}

		SamplerState ID3D11Texture.GetSamplerState()
		{
			// There is one sampler state for each combination, indexed by the two enum values.
			return _gfx._samplerStates[(int)SampleMode, (int)UVMode];
		}

		#endregion

		private void MarkCpuDataDirty()
		{
			_cpuDataDirty = true;
			// The manager needs to learn of the changed data only while the texture is bound.
			if (_bindCount > 0)
			{
				_gfx._dirty |= D3D11GraphicsManager.DirtyFlags.TextureData;
			}
		}

		/// <summary>
		/// Copies what the GPU has drawn into the color texture to the CPU copy, through a staging texture.
		/// </summary>
		private unsafe void ReadBack()
		{
			if (_cpuData == IntPtr.Zero)
			{
				// Allocated once, 16-byte aligned, on the first read-back, and kept until
				// disposal.
				MemoryTools.AllocAligned(_cpuStride * ActualSize.Y, 16, out _cpuData, out _cpuDataDealloc);
			}

			_gfx.FlushBufferedDynamicPrimitives(false);

			// A default-usage texture cannot be mapped for reading, so it is copied into a staging
			// texture that has CPU read access and no bind flags.
			var desc = RgbaTexture.Description;
			desc.BindFlags = BindFlags.None;
			desc.CpuAccessFlags = CpuAccessFlags.Read;
			desc.Usage = ResourceUsage.Staging;
			using (var staging = new Texture2D(_gfx._dev, desc))
			{
				_gfx._dc.CopyResource(RgbaTexture, staging);
				var mapped = _gfx._dc.MapSubresource(staging, 0, MapMode.Read, MapFlags.None);
				try
				{
					// Copied row by row because the mapped RowPitch can be larger than _cpuStride
					// when the driver pads rows.
					for (int y = 0; y < ActualSize.Y; y++)
					{
						System.Runtime.CompilerServices.Unsafe.CopyBlock(
							(byte*)_cpuData + y * _cpuStride,
							(byte*)mapped.DataPointer + y * mapped.RowPitch,
							(uint)_cpuStride);
					}
				}
				finally
				{
					// Unmapped in finally, so an exception cannot leave the staging texture
					// mapped.
					_gfx._dc.UnmapSubresource(staging, 0);
				}
			}
		}

		private void CheckMipLevel(int mipLevel)
		{
			if (mipLevel != 0)
			{
				throw new ArgumentOutOfRangeException(nameof(mipLevel), "A render target has only mip level 0.");
			}
		}
	}
}
