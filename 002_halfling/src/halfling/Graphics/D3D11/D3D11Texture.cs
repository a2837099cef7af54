/*
 * Keeps a CPU copy of every mip level in 16-byte aligned unmanaged memory, sized to ActualSize,
 * which is SourceSize rounded up with Mathx.Pow2Ceiling. From that copy it creates a B8G8R8A8
 * Direct3D 11 texture whose usage follows the PerformanceMode. Each constructor allocates the
 * buffers, fills them and calls CreateFromData last, because the GPU texture is created from those
 * buffers. Writes through the indexer, GetUnsafeTempPointer or CalculateMipmaps mark the copy
 * dirty and, while the texture is bound, set a dirty flag on the manager. UpdateDirtyData later
 * sends the copy to the GPU.
 */
using System;
using System.ComponentModel;
using Halfling.Geometry;
using Halfling.Performance;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Resource = SharpDX.Direct3D11.Resource;
using MapFlags = SharpDX.Direct3D11.MapFlags;

namespace Halfling.Graphics.D3D11
{
	internal class D3D11Texture : Texture, ID3D11Texture
	{
		private readonly D3D11GraphicsManager _gfx;
		/// <summary>
		/// One DataBox per mip level points into memory this texture allocated; _mipLevelsDealloc
		/// holds the matching pointers to free.
		/// </summary>
		private DataBox[] _mipLevels;
		private IntPtr[] _mipLevelsDealloc;
		private bool _mipLevelsDirty;
		private Texture2D _tex2D;
		private ShaderResourceView _resourceView;
		/// <summary>
		/// Counts the bindings reported through ID3D11Texture; while it is above zero, changes also
		/// set dirty flags on the manager.
		/// </summary>
		private int _bindCount;
		private bool _disposed;

		public override unsafe IntColor this[int x, int y, int mipLevel = 0]
		{
			get
			{
				// There is no bounds check. The address is DataPointer + RowPitch*y +
				// x*sizeof(IntColor), so (3, 2) reads 2 rows and 3 pixels past the level's start.
				var db = _mipLevels[mipLevel];
				var colors = (IntColor*)(void*)(db.DataPointer + db.RowPitch * y);
				return colors[x];
			}
			set
			{
				var db = _mipLevels[mipLevel];
				var colors = (IntColor*)(void*)(db.DataPointer + db.RowPitch * y);
				colors[x] = value;
				_mipLevelsDirty = true;
				if (_bindCount > 0)
				{
					_gfx._dirty |= D3D11GraphicsManager.DirtyFlags.TextureData;
				}
			}
		}

		public override IntVector2D ActualSize { get; }
		public override IntVector2D SourceSize { get; }
		public override int MipLevels { get; }

		private TextureSampleMode p_sampleMode = TextureSampleMode.Linear;
		public override TextureSampleMode SampleMode
		{
			get { return p_sampleMode; }
			set
			{
				if (!Enum.IsDefined(typeof(TextureSampleMode), value)) throw new InvalidEnumArgumentException("value", (int)value, typeof(TextureSampleMode));
				p_sampleMode = value;
				if (_bindCount > 0)
				{
					_gfx._dirty |= D3D11GraphicsManager.DirtyFlags.TextureSamplerStates;
				}
			}
		}

		private TextureUVMode p_uvMode;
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

		ShaderResourceView ID3D11Texture.ResourceView { get { return _resourceView; } }

		internal D3D11Texture(D3D11GraphicsManager gfx, IntVector2D sourceSize, int mipLevels, PerformanceMode perfMode)
			: base(new CreationParameters((IO.AbsolutePath)null, IntColor.Zero, false, false), perfMode)
		{
			if (gfx == null) throw new ArgumentNullException("gfx");
			_gfx = gfx;
			SourceSize = sourceSize;
			ActualSize = new IntVector2D(Mathx.Pow2Ceiling(sourceSize.X), Mathx.Pow2Ceiling(sourceSize.Y));
			// A mipLevels of 0 asks for the level count that GetMipLevelsForSize gives for
			// ActualSize.
			MipLevels = mipLevels != 0 ? mipLevels : GetMipLevelsForSize(ActualSize);
			AllocMipLevels();
			CreateFromData();
		}

		internal D3D11Texture(D3D11GraphicsManager gfx, System.Drawing.Bitmap bmp, int mipLevels, IO.AbsolutePath filepath, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha, PerformanceMode perfMode)
			: base(new CreationParameters(filepath, colorKey, fixTransparentColors, preMultiplyByAlpha), perfMode)
		{
			if (gfx == null) throw new ArgumentNullException("gfx");
			if (bmp == null) throw new ArgumentNullException("bmp");
			_gfx = gfx;
			SourceSize = new IntVector2D(bmp.Width, bmp.Height);
			ActualSize = new IntVector2D(Mathx.Pow2Ceiling(SourceSize.X), Mathx.Pow2Ceiling(SourceSize.Y));
			MipLevels = mipLevels != 0 ? mipLevels : GetMipLevelsForSize(ActualSize);
			AllocMipLevels();
			// Loading happens before CreateFromData, so an immutable texture is created with the
			// final pixels.
			LoadBitmap(bmp);
			PostprocessData(colorKey, fixTransparentColors, preMultiplyByAlpha);
			CreateFromData();
		}

		internal D3D11Texture(D3D11GraphicsManager gfx, Performance.Fast2DArray<IntColor> data, int mipLevels, IO.AbsolutePath filepath, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha, PerformanceMode perfMode)
			: base(new CreationParameters(filepath, colorKey, fixTransparentColors, preMultiplyByAlpha), perfMode)
		{
			if (gfx == null) throw new ArgumentNullException("gfx");
			if (data == null) throw new ArgumentNullException("data");
			_gfx = gfx;
			SourceSize = new IntVector2D(data.Width, data.Height);
			ActualSize = new IntVector2D(Mathx.Pow2Ceiling(SourceSize.X), Mathx.Pow2Ceiling(SourceSize.Y));
			MipLevels = mipLevels != 0 ? mipLevels : GetMipLevelsForSize(ActualSize);
			AllocMipLevels();
			LoadArray(data);
			PostprocessData(colorKey, fixTransparentColors, preMultiplyByAlpha);
			CreateFromData();
		}

		internal unsafe D3D11Texture(D3D11Texture other, PerformanceMode perfMode)
			: base(other.CreateParams, perfMode)
		{
			_gfx = other._gfx;
			SourceSize = other.SourceSize;
			ActualSize = other.ActualSize;
			MipLevels = other.MipLevels;
			AllocMipLevels();
			// Both textures share ActualSize and MipLevels, so SlicePitch bytes fit each level in
			// both buffers. Only the performance mode can differ.
			for (int mip = 0; mip < MipLevels; mip++)
			{
				System.Runtime.CompilerServices.Unsafe.CopyBlock(
					(void*)_mipLevels[mip].DataPointer,
					(void*)other._mipLevels[mip].DataPointer,
					(uint)_mipLevels[mip].SlicePitch);
			}
			CreateFromData();
		}

		~D3D11Texture()
		{
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
			// _disposed makes repeated calls harmless. GPU objects are released only when
			// disposing, but unmanaged level memory is freed on both paths.
			base.Dispose(disposing);
			if (!_disposed)
			{
				if (disposing)
				{
					GC.SuppressFinalize(this);
					_resourceView?.Dispose();
					_resourceView = null;
					_tex2D?.Dispose();
					_tex2D = null;
				}
				if (_mipLevelsDealloc != null)
				{
					for (int i = 0; i < _mipLevelsDealloc.Length; i++)
					{
						IntPtr ptr = _mipLevelsDealloc[i];
						if (ptr != IntPtr.Zero)
						{
							MemoryTools.DeallocAligned(ptr);
						}
					}
				}
				// Clearing zeroes the stored pointers, so the freed addresses are no longer held.
				Array.Clear(_mipLevels, 0, _mipLevels.Length);
				Array.Clear(_mipLevelsDealloc, 0, _mipLevelsDealloc.Length);
				_disposed = true;
			}
		}

		public override void CalculateMipmaps(bool fixTransparentColors, bool preMultipliedByAlpha)
		{
			ComputeMipmaps(fixTransparentColors, preMultipliedByAlpha);
			_mipLevelsDirty = true;
			if (_bindCount > 0)
			{
				_gfx._dirty |= D3D11GraphicsManager.DirtyFlags.TextureData;
			}
		}

		public override Texture Clone(PerformanceMode perfMode)
		{
			return new D3D11Texture(this, perfMode);
		}

		public override void UploadHint()
		{
			if (PerformanceMode == PerformanceMode.Immutable)
			{
				throw new InvalidOperationException("Cannot call UploadHint() on immutable textures.");
			}
			else if (_mipLevelsDirty)
			{
				// Flush the buffer now to prevent corruption.
				_gfx.FlushBufferedDynamicPrimitives(false);
				((ID3D11Texture)this).UpdateDirtyData();
			}
		}

		public override IntPtr GetUnsafeTempPointer(int mipLevel, out int strideBytes, bool readOnly)
		{
			// A read-only pointer is also given for immutable textures. A writable one marks the
			// data dirty now, because the caller writes after this returns.
			if (!readOnly)
			{
				if (PerformanceMode == PerformanceMode.Immutable)
				{
					throw new InvalidOperationException("Cannot get a writable temp pointer when PerformanceMode is Immutable.");
				}
				_mipLevelsDirty = true;
				if (_bindCount > 0)
				{
					_gfx._dirty |= D3D11GraphicsManager.DirtyFlags.TextureData;
				}
			}
			DataBox db = _mipLevels[mipLevel];
			strideBytes = db.RowPitch;
			return db.DataPointer;
		}

		protected override GraphicsManager GetGraphicsManager()
		{
			return _gfx;
		}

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
			if (_mipLevelsDirty)
			{
				// Default usage accepts UpdateSubresource for each level. Every other mode reaches
				// the Map branch.
				if (PerformanceMode == PerformanceMode.Default)
				{
					for (int i = 0; i < MipLevels; i++)
					{
						_gfx._dc.UpdateSubresource(_mipLevels[i], _tex2D, i);
					}
				}
				else // Dynamic
				{
					for (int i = 0; i < MipLevels; i++)
					{
						// WriteDiscard drops the previous GPU contents, so each level is copied
						// whole. CopyRect uses both row pitches, because the mapped pitch can
						// differ from the packed CPU pitch.
						DataBox mip = _gfx._dc.MapSubresource(_tex2D, i, MapMode.WriteDiscard, MapFlags.None);
						CopyRect(_mipLevels[i].DataPointer, _mipLevels[i].RowPitch, new IntRect(IntVector2D.Zero, GetMipLevelSize(i, ActualSize)),
							mip.DataPointer, mip.RowPitch, IntVector2D.Zero);
						_gfx._dc.UnmapSubresource(_tex2D, i);
					}
				}
				_mipLevelsDirty = false;
			}
		}

		SamplerState ID3D11Texture.GetSamplerState()
		{
			// Indexes a table by both modes; their setters reject undefined enum values, so the
			// indices match defined members.
			return _gfx._samplerStates[(int)SampleMode, (int)UVMode];
		}

		private unsafe void AllocMipLevels()
		{
			_mipLevels = new DataBox[MipLevels];
			_mipLevelsDealloc = new IntPtr[MipLevels];
			for (int i = 0; i < MipLevels; i++)
			{
				IntVector2D msize = GetMipLevelSize(i, ActualSize);
				// Rows are tightly packed: RowPitch is width*sizeof(IntColor) and SlicePitch is
				// the full level, which the clone constructor relies on.
				int mlen = msize.X * msize.Y * sizeof(IntColor);
				// DataBox is a struct, so the out argument writes the array element in place.
				MemoryTools.AllocAligned(mlen, 16, out _mipLevels[i].DataPointer, out _mipLevelsDealloc[i]);
				_mipLevels[i].RowPitch = msize.X * sizeof(IntColor);
				_mipLevels[i].SlicePitch = mlen;

				// Zero out memory since we are required to specify an initial texture in immutable mode.
				System.Runtime.CompilerServices.Unsafe.InitBlock((void*)_mipLevels[i].DataPointer, 0, (uint)mlen);
			}
		}

		private void CreateFromData()
		{
			ResourceUsage resourceUsage;
			CpuAccessFlags cpuFlags;

			// Dynamic needs CPU write access for MapSubresource. Immutable and Default get no CPU
			// access and take their contents from the initial data below.
			switch (PerformanceMode)
			{
				case PerformanceMode.Immutable:
					resourceUsage = ResourceUsage.Immutable;
					cpuFlags = CpuAccessFlags.None;
					break;
				case PerformanceMode.Default:
					resourceUsage = ResourceUsage.Default;
					cpuFlags = CpuAccessFlags.None;
					break;
				case PerformanceMode.Dynamic:
					resourceUsage = ResourceUsage.Dynamic;
					cpuFlags = CpuAccessFlags.Write;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			Texture2DDescription descr = new Texture2DDescription
			{
				ArraySize = 1,
				BindFlags = BindFlags.ShaderResource,
				CpuAccessFlags = cpuFlags,
				Format = Format.B8G8R8A8_UNorm,
				Width = ActualSize.X,
				Height = ActualSize.Y,
				MipLevels = MipLevels,
				SampleDescription = new SampleDescription(1, 0),
				OptionFlags = ResourceOptionFlags.None,
				Usage = resourceUsage
			};
			// Passing _mipLevels supplies every level's initial contents, which an immutable
			// texture requires at creation.
			_tex2D = new Texture2D(_gfx._dev, descr, _mipLevels);
			_resourceView = new ShaderResourceView(_gfx._dev, _tex2D);
		}

		protected override MipLevelData GetInitializationData(int mipLevel)
		{
			return new MipLevelData(_mipLevels[mipLevel].DataPointer, _mipLevels[mipLevel].RowPitch,
				GetActualMipLevelSize(mipLevel));
		}
	}
}
