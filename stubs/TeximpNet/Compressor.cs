// Stand-in for TeximpNet.Compression (Nvidia Texture Tools), which no registry serves.
// Compresses BGRA mip levels to BC1 (DXT1, DXT1a) or BC3 (DXT5) blocks with a managed encoder: each 4x4 block takes
// the darkest and brightest colors as end points; the quality setting is accepted but does not change the result.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TeximpNet
{
	/// <summary>Describes the layout of image data in memory.</summary>
	public struct ImageInfo
	{
		public int Width;
		public int Height;
		public int Depth;
		public int ArrayCount;
		public int MipCount;
		public int RowPitch;
		public int SlicePitch;

		public ImageInfo(int width, int height, int depth, int arrayCount, int mipCount, int rowPitch, int slicePitch)
		{
			Width = width;
			Height = height;
			Depth = depth;
			ArrayCount = arrayCount;
			MipCount = mipCount;
			RowPitch = rowPitch;
			SlicePitch = slicePitch;
		}
	}
}

namespace TeximpNet.Compression
{
	public enum CompressionFormat
	{
		BGRA,
		DXT1,
		DXT1a,
		DXT3,
		DXT5,
	}

	public enum CompressionQuality
	{
		Fastest,
		Normal,
		Production,
		Highest,
	}

	public enum TextureType
	{
		Texture2D,
	}

	/// <summary>One compressed mip level.</summary>
	public sealed class CompressedImageData : IDisposable
	{
		private byte[] _data;
		private GCHandle _handle;

		public int Width { get; }

		public int Height { get; }

		public CompressionFormat Format { get; }

		public int SizeInBytes => _data.Length;

		public IntPtr DataPtr => _handle.AddrOfPinnedObject();

		internal CompressedImageData(int width, int height, CompressionFormat format, byte[] data)
		{
			Width = width;
			Height = height;
			Format = format;
			_data = data;
			_handle = GCHandle.Alloc(_data, GCHandleType.Pinned);
		}

		public void Dispose()
		{
			if (_handle.IsAllocated)
				_handle.Free();
		}
	}

	public sealed class Compressor : IDisposable
	{
		public InputOptions Input { get; } = new InputOptions();

		public OutputOptions Output { get; } = new OutputOptions();

		public CompressionOptions Compression { get; } = new CompressionOptions();

		public sealed class InputOptions
		{
			internal IntPtr Data;
			internal ImageInfo Info;
			internal int Width, Height;

			/// <summary>
			/// Ignored here: Process adds only the level given to SetMipmapData, whereas Nvidia
			/// Texture Tools also builds the smaller mip levels when this is set.
			/// </summary>
			public bool GenerateMipmaps { get; set; }

			public void SetTextureLayout(TextureType type, int width, int height, int depth, int arrayCount)
			{
				// These sizes are stored but never read. Process takes its width, height and pitch
				// from the ImageInfo passed to SetMipmapData instead.
				Width = width;
				Height = height;
			}

			public bool SetMipmapData(IntPtr data, bool isBGRA, ImageInfo info)
			{
				if (!isBGRA)
					throw new NotSupportedException("Only BGRA input is supported.");
				Data = data;
				Info = info;
				return true;
			}
		}

		public sealed class OutputOptions
		{
			/// <summary>
			/// Ignored; no DDS header is ever written into the output data.
			/// </summary>
			public bool OutputHeader { get; set; }
		}

		public sealed class CompressionOptions
		{
			public CompressionFormat Format { get; set; } = CompressionFormat.DXT1;

			public CompressionQuality Quality { get; set; } = CompressionQuality.Normal;
		}

		/// <summary>Compresses the input level and adds it to the given list.</summary>
		public bool Process(List<CompressedImageData> mipChain)
		{
			if (mipChain == null) throw new ArgumentNullException(nameof(mipChain));
			if (Input.Data == IntPtr.Zero) return false;

			int width = Input.Info.Width, height = Input.Info.Height, pitch = Input.Info.RowPitch;
			var pixels = new byte[pitch * height];
			Marshal.Copy(Input.Data, pixels, 0, pixels.Length);

			CompressionFormat format = Compression.Format;
			// DXT3 gets the same interpolated alpha block as DXT5 here, not DXT3's explicit 4-bit
			// alpha values. A BGRA format is encoded as 8-byte color blocks rather than left
			// uncompressed.
			bool alphaBlock = format == CompressionFormat.DXT5 || format == CompressionFormat.DXT3;
			int blockBytes = alphaBlock ? 16 : 8;
			int blocksX = (width + 3) / 4, blocksY = (height + 3) / 4;
			var output = new byte[blocksX * blocksY * blockBytes];
			var block = new byte[16 * 4];

			for (int by = 0; by < blocksY; by++)
			{
				for (int bx = 0; bx < blocksX; bx++)
				{
					for (int i = 0; i < 16; i++)
					{
						int x = Math.Min(bx * 4 + (i & 3), width - 1), y = Math.Min(by * 4 + (i >> 2), height - 1);
						Buffer.BlockCopy(pixels, y * pitch + x * 4, block, i * 4, 4);
					}

					int offset = (by * blocksX + bx) * blockBytes;
					if (alphaBlock)
					{
						EncodeAlpha(block, output, offset);
						offset += 8;
					}
					EncodeColor(block, output, offset, format == CompressionFormat.DXT1a);
				}
			}

			mipChain.Add(new CompressedImageData(width, height, format, output));
			return true;
		}

		private static void EncodeAlpha(byte[] block, byte[] output, int offset)
		{
			byte min = 255, max = 0;
			for (int i = 0; i < 16; i++)
			{
				byte a = block[i * 4 + 3];
				if (a < min) min = a;
				if (a > max) max = a;
			}

			output[offset] = max;
			output[offset + 1] = min;
			ulong indices = 0;
			for (int i = 0; i < 16; i++)
			{
				int a = block[i * 4 + 3];
				int index;
				if (max == min)
					index = 0;
				else
				{
					// Palette: 0 = max, 1 = min, 2..7 = (6 - k) / 7 * max + (k + 1) / 7 * min.
					int step = (int)Math.Round((max - a) * 7.0 / (max - min));
					index = step == 0 ? 0 : step == 7 ? 1 : step + 1;
				}
				indices |= (ulong)index << (3 * i);
			}
			for (int i = 0; i < 6; i++)
				output[offset + 2 + i] = (byte)(indices >> (8 * i));
		}

		private static void EncodeColor(byte[] block, byte[] output, int offset, bool alphaCutout)
		{
			int minLum = int.MaxValue, maxLum = -1, minI = 0, maxI = 0;
			bool anyTransparent = false;
			for (int i = 0; i < 16; i++)
			{
				if (alphaCutout && block[i * 4 + 3] < 128)
				{
					anyTransparent = true;
					continue;
				}
				int lum = block[i * 4 + 2] * 299 + block[i * 4 + 1] * 587 + block[i * 4] * 114;
				if (lum < minLum) { minLum = lum; minI = i; }
				if (lum > maxLum) { maxLum = lum; maxI = i; }
			}

			ushort c0 = To565(block, maxI), c1 = To565(block, minI);
			bool threeColor = anyTransparent;
			if (threeColor ? c0 > c1 : c0 < c1)
			{
				ushort t = c0; c0 = c1; c1 = t;
			}

			var palette = new int[4, 3];
			SetEndPoint(palette, 0, c0);
			SetEndPoint(palette, 1, c1);
			for (int c = 0; c < 3; c++)
			{
				if (!threeColor && c0 > c1)
				{
					palette[2, c] = (2 * palette[0, c] + palette[1, c]) / 3;
					palette[3, c] = (palette[0, c] + 2 * palette[1, c]) / 3;
				}
				else
				{
					palette[2, c] = (palette[0, c] + palette[1, c]) / 2;
					palette[3, c] = 0;
				}
			}

			uint indices = 0;
			for (int i = 0; i < 16; i++)
			{
				int index;
				if (threeColor && alphaCutout && block[i * 4 + 3] < 128)
					index = 3;
				else
				{
					int best = int.MaxValue;
					index = 0;
					int candidates = (threeColor || c0 <= c1) ? 3 : 4;
					for (int p = 0; p < candidates; p++)
					{
						int db = block[i * 4] - palette[p, 0], dg = block[i * 4 + 1] - palette[p, 1], dr = block[i * 4 + 2] - palette[p, 2];
						int d = dr * dr + dg * dg + db * db;
						if (d < best) { best = d; index = p; }
					}
				}
				indices |= (uint)index << (2 * i);
			}

			output[offset] = (byte)c0;
			output[offset + 1] = (byte)(c0 >> 8);
			output[offset + 2] = (byte)c1;
			output[offset + 3] = (byte)(c1 >> 8);
			for (int i = 0; i < 4; i++)
				output[offset + 4 + i] = (byte)(indices >> (8 * i));
		}

		private static ushort To565(byte[] block, int i)
		{
			int b = block[i * 4], g = block[i * 4 + 1], r = block[i * 4 + 2];
			return (ushort)(((r >> 3) << 11) | ((g >> 2) << 5) | (b >> 3));
		}

		private static void SetEndPoint(int[,] palette, int index, ushort c)
		{
			int r = (c >> 11) & 31, g = (c >> 5) & 63, b = c & 31;
			palette[index, 0] = (b << 3) | (b >> 2);
			palette[index, 1] = (g << 2) | (g >> 4);
			palette[index, 2] = (r << 3) | (r >> 2);
		}

		public void Dispose()
		{
		}
	}
}
