/*
 * Wraps a GDI+ bitmap whose pixels are locked as 32-bit ARGB, whatever the bitmap's own format,
 * and gives raw pointer and indexer access to them. Callers get an instance from LockBitmap, read
 * or write pixels, copy regions into another lock with CopyTo, and must call Unlock or Dispose to
 * write the pixels back. After Unlock both fields are null, so any further member call fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	public class BitmapLock : IDisposable
	{
		private Bitmap _bmp;
		private BitmapData _data;

		private BitmapLock(Bitmap bmp, ImageLockMode flags)
		{
			_bmp = bmp;
			_data = _bmp.LockBits(new Rectangle(0, 0, _bmp.Width, _bmp.Height), flags, PixelFormat.Format32bppArgb);
		}

		public int Width => _bmp.Width;
		public int Height => _bmp.Height;

		public unsafe IntColor this[int x, int y]
		{
			get { return *GetPointer(x, y); }
			set { *GetPointer(x, y) = value; }
		}

		public unsafe IntColor this[IntVector2D pixel]
		{
			get { return *GetPointer(pixel); }
			set { *GetPointer(pixel) = value; }
		}

		public IntPtr Pointer => _data.Scan0;
		public int Stride => _data.Stride;

		public unsafe IntColor* GetPointer(int x, int y)
		{
			// Row y starts Stride bytes apart from Scan0, then x steps by whole pixels. No bounds
			// check is made, so x and y must lie inside the bitmap.
			return ((IntColor*) (_data.Scan0 + _data.Stride*y)) + x;
		}

		public unsafe IntColor* GetPointer(IntVector2D pixel)
		{
			return ((IntColor*) (_data.Scan0 + _data.Stride*pixel.Y)) + pixel.X;
		}

		public void CopyTo(BitmapLock dest, IntVector2D destLocation = new IntVector2D())
		{
			CopyTo(new IntRect(0, 0, Width, Height), dest, destLocation);
		}

		public unsafe void CopyTo(IntRect sourceRect, BitmapLock dest, IntVector2D destLocation)
		{
			if(dest == null)
				throw new ArgumentNullException(nameof(dest));

			// Both rectangles are checked before any copy, so an out-of-range request throws and
			// leaves dest unchanged.
			if (!new IntRect(0, 0, Width, Height).Contains(sourceRect))
				throw new ArgumentOutOfRangeException(nameof(sourceRect));
			if (!new IntRect(0, 0, dest.Width, dest.Height).Contains(new IntRect(destLocation.X, destLocation.Y, sourceRect.Width, sourceRect.Height)))
				throw new ArgumentOutOfRangeException(nameof(destLocation));
			
			// When full-width rows are copied between buffers of equal stride, the rows are
			// contiguous, so one copy is enough. For example, Width 100, Stride 400 and Height 10
			// copy 4000 bytes in one call.
			if(sourceRect.X == 0 && sourceRect.Width == Width && destLocation.X == 0 && Width == dest.Width && Stride == dest.Stride)
			{
				MemoryTools.MemCpy(dest.GetPointer(destLocation), GetPointer(sourceRect.Location),
					Stride * sourceRect.Height);
			}
			else
			{
				// Otherwise each row is copied on its own, moving Width pixels from the source row
				// to the matching destination row.
				for (int y = 0; y < sourceRect.Height; y++)
				{
					int sy = y + sourceRect.Y;
					int dy = y + destLocation.Y;
					MemoryTools.MemCpy(dest.GetPointer(destLocation.X, dy), GetPointer(sourceRect.X, sy),
						sourceRect.Width*sizeof (IntColor));
				}
			}
		}

		public void Unlock()
		{
			_bmp.UnlockBits(_data);
			_bmp = null;
			_data = null;
		}

		void IDisposable.Dispose()
		{
			Unlock();
		}

		public static BitmapLock LockBitmap(Bitmap bmp, ImageLockMode flags)
		{
			if(bmp == null)
				throw new ArgumentNullException(nameof(bmp));
			return new BitmapLock(bmp, flags);
		}
	}
}
