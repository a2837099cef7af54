// Stand-in for TeximpNet (TeximpNet.Surface, a FreeImage bitmap), which no registry serves.
// Pixels are kept bottom-up like FreeImage's: row 0 of DataPtr is the bottom row. 32 bpp is BGRA, 24 bpp is BGR.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace TeximpNet
{
	public enum ImageType
	{
		Unknown,
		Bitmap,
	}

	public enum ImageFormat
	{
		Unknown = -1,
		BMP = 0,
		JPEG = 2,
		PNG = 13,
	}

	public enum ImageConversion
	{
		To24Bits,
		To32Bits,
	}

	public enum ImageFilter
	{
		Box,
		Bicubic,
		Bilinear,
		BSpline,
		CatmullRom,
		Lanczos3,
	}

	[Flags]
	public enum ImageLoadFlags
	{
		Default = 0,
	}

	public sealed class Surface : IDisposable
	{
		private byte[] _pixels;
		private GCHandle _handle;

		public int Width { get; private set; }

		public int Height { get; private set; }

		public int BitsPerPixel { get; private set; }

		public int Pitch { get; private set; }

		public ImageType ImageType => ImageType.Bitmap;

		public IntPtr DataPtr => _handle.AddrOfPinnedObject();

		public bool IsDisposed => _pixels == null;

		public Surface(int width, int height, bool hasAlpha)
			: this(ImageType.Bitmap, hasAlpha ? 32 : 24, width, height)
		{
		}

		public Surface(ImageType imageType, int bitsPerPixel, int width, int height)
		{
			if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
			if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));
			// Only 24 and 32 bpp surfaces exist in this stub. FreeImage also allows other depths,
			// such as 8 and 16 bpp.
			if (bitsPerPixel != 24 && bitsPerPixel != 32) throw new NotSupportedException($"{bitsPerPixel} bits per pixel is not supported.");
			Allocate(width, height, bitsPerPixel);
		}

		private void Allocate(int width, int height, int bitsPerPixel)
		{
			if (_handle.IsAllocated)
				_handle.Free();
			Width = width;
			Height = height;
			BitsPerPixel = bitsPerPixel;
			Pitch = ((width * bitsPerPixel / 8) + 3) & ~3;
			_pixels = new byte[Pitch * height];
			_handle = GCHandle.Alloc(_pixels, GCHandleType.Pinned);
		}

		/// <summary>Loads an image file (PNG, JPEG, BMP, GIF, TIFF) as a 32 bpp surface; null if the data is no image.</summary>
		public static Surface LoadFromStream(Stream stream, ImageLoadFlags flags = ImageLoadFlags.Default)
		{
			if (stream == null) throw new ArgumentNullException(nameof(stream));
			Bitmap bmp;
			try
			{
				bmp = new Bitmap(stream);
			}
			catch (ArgumentException)
			{
				return null;
			}

			using (bmp)
			{
				// Every image loads as a 32 bpp surface here, and the flags are ignored. FreeImage
				// keeps the file's own depth, so a JPEG loads as 24 bpp there.
				var surface = new Surface(ImageType.Bitmap, 32, bmp.Width, bmp.Height);
				surface.CopyFrom(bmp);
				return surface;
			}
		}

		public static Surface LoadFromFile(string filename, ImageLoadFlags flags = ImageLoadFlags.Default)
		{
			using (var stream = File.OpenRead(filename))
				return LoadFromStream(stream, flags);
		}

		public bool ConvertTo(ImageConversion conversion)
		{
			int bpp = conversion == ImageConversion.To32Bits ? 32 : 24;
			if (bpp == BitsPerPixel)
				return true;

			byte[] oldPixels = _pixels;
			int oldPitch = Pitch, oldBytes = BitsPerPixel / 8;
			Allocate(Width, Height, bpp);
			int newBytes = bpp / 8;
			for (int y = 0; y < Height; y++)
			{
				for (int x = 0; x < Width; x++)
				{
					int o = y * oldPitch + x * oldBytes, n = y * Pitch + x * newBytes;
					_pixels[n] = oldPixels[o];
					_pixels[n + 1] = oldPixels[o + 1];
					_pixels[n + 2] = oldPixels[o + 2];
					if (newBytes == 4)
						_pixels[n + 3] = oldBytes == 4 ? oldPixels[o + 3] : (byte)255;
				}
			}
			return true;
		}

		public bool Resize(int width, int height, ImageFilter filter)
		{
			using (Bitmap source = ToBitmap())
			using (var target = new Bitmap(width, height, PixelFormat.Format32bppArgb))
			{
				using (var g = Graphics.FromImage(target))
				{
					g.CompositingMode = CompositingMode.SourceCopy;
					// Only Box and Bilinear get their own GDI+ mode. Bicubic, BSpline, CatmullRom
					// and Lanczos3 all use HighQualityBicubic, unlike FreeImage's separate
					// filters.
					g.InterpolationMode = filter == ImageFilter.Box ? InterpolationMode.NearestNeighbor
						: filter == ImageFilter.Bilinear ? InterpolationMode.HighQualityBilinear
						: InterpolationMode.HighQualityBicubic;
					g.PixelOffsetMode = PixelOffsetMode.HighQuality;
					using (var attributes = new ImageAttributes())
					{
						attributes.SetWrapMode(WrapMode.TileFlipXY);
						g.DrawImage(source, new Rectangle(0, 0, width, height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
					}
				}

				int bpp = BitsPerPixel;
				Allocate(width, height, 32);
				CopyFrom(target);
				if (bpp != 32)
					ConvertTo(ImageConversion.To24Bits);
			}
			return true;
		}

		public bool SaveToStream(ImageFormat format, Stream stream)
		{
			if (stream == null) throw new ArgumentNullException(nameof(stream));
			System.Drawing.Imaging.ImageFormat gdiFormat;
			switch (format)
			{
				case ImageFormat.BMP: gdiFormat = System.Drawing.Imaging.ImageFormat.Bmp; break;
				case ImageFormat.JPEG: gdiFormat = System.Drawing.Imaging.ImageFormat.Jpeg; break;
				case ImageFormat.PNG: gdiFormat = System.Drawing.Imaging.ImageFormat.Png; break;
				// Formats other than BMP, JPEG and PNG give false here, although FreeImage can
				// write more formats.
				default: return false;
			}

			using (Bitmap bmp = ToBitmap())
				bmp.Save(stream, gdiFormat);
			return true;
		}

		private void CopyFrom(Bitmap bmp)
		{
			var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				for (int y = 0; y < Height; y++)
				{
					IntPtr row = data.Scan0 + y * data.Stride;
					Marshal.Copy(row, _pixels, (Height - 1 - y) * Pitch, Width * 4);
				}
			}
			finally
			{
				bmp.UnlockBits(data);
			}
		}

		private Bitmap ToBitmap()
		{
			var bmp = new Bitmap(Width, Height, BitsPerPixel == 32 ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
			var data = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
			try
			{
				int rowBytes = Width * BitsPerPixel / 8;
				for (int y = 0; y < Height; y++)
					Marshal.Copy(_pixels, (Height - 1 - y) * Pitch, data.Scan0 + y * data.Stride, rowBytes);
			}
			finally
			{
				bmp.UnlockBits(data);
			}
			return bmp;
		}

		public void Dispose()
		{
			if (_handle.IsAllocated)
				_handle.Free();
			_pixels = null;
		}
	}
}
