/*
 * Wraps a GDI+ bitmap locked as 32-bit ARGB and exposes its pixels through raw pointers, indexers
 * and block copies. LockBitmap locks the whole bitmap through the constructor, and every pixel
 * access computes an address from Scan0 and Stride. Unlock or Dispose releases the lock and clears
 * both fields, after which no other member may be used.
 */
using Halfling.Geometry;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Halfling.Performance;

namespace Halfling.Graphics
{
    public partial class BitmapLock : IDisposable
    {
        public int Width { get { return _bmp.Width; } }
        public int Height { get { return _bmp.Height; } }

        /// <summary>
        /// Neither indexer checks bounds; x and y must lie within Width and Height because they go
        /// straight into pointer arithmetic.
        /// </summary>
        public IntColor this[int x, int y]
        { get { unsafe { return *GetPointer(x, y); } } set { unsafe { *GetPointer(x, y) = value; } } }
        public IntColor this[IntVector2D pixel]
        { get { unsafe { return *GetPointer(pixel); } } set { unsafe { *GetPointer(pixel) = value; } } }

        private BitmapLock(Bitmap bmp, ImageLockMode flags)
        {
            _bmp = bmp;
            _data = _bmp.LockBits(new Rectangle(0, 0, _bmp.Width, _bmp.Height), flags, PixelFormat.Format32bppArgb);
        }

        public unsafe IntColor* GetPointer(int x, int y)
        {
            // Rows are Stride bytes apart, so the row start is found in bytes and x is then added
            // in IntColor units; with Stride 400, pixel (3, 2) is 800 bytes plus 3 pixels past
            // Scan0.
            return ((IntColor*)(_data.Scan0 + _data.Stride * y)) + x;
        }
        public unsafe IntColor* GetPointer(IntVector2D pixel)
        {
            return ((IntColor*)(_data.Scan0 + _data.Stride * pixel.Y)) + pixel.X;
        }

        public void CopyTo(BitmapLock dest, IntVector2D destLocation = default(IntVector2D))
        {
            CopyTo(new IntRect(0, 0, Width, Height), dest, destLocation);
        }
        public unsafe void CopyTo(IntRect sourceRect, BitmapLock dest, IntVector2D destLocation)
        {
            if (dest == null)
                throw new ArgumentNullException("dest");
            if (!new IntRect(0, 0, Width, Height).Contains(sourceRect))
                throw new ArgumentOutOfRangeException("sourceRect");
            if (!new IntRect(0, 0, dest.Width, dest.Height).Contains(new IntRect(destLocation.X, destLocation.Y, sourceRect.Width, sourceRect.Height)))
                throw new ArgumentOutOfRangeException("destLocation");

            // When whole rows are copied between bitmaps of equal width and stride, the region is
            // one contiguous block, so a single copy of Stride times the row count replaces the
            // per-row loop.
            if (sourceRect.X == 0 && sourceRect.Width == Width && destLocation.X == 0 && Width == dest.Width && Stride == dest.Stride)
                MemoryTools.MemCpy((void*) dest.GetPointer(destLocation), (void*) this.GetPointer(sourceRect.Location), this.Stride * sourceRect.Height);
            else
            {
                // Otherwise each row is copied on its own, Width times sizeof(IntColor) bytes,
                // because source and destination rows need not be adjacent.
                for (int i = 0; i < sourceRect.Height; ++i)
                {
                    int sourceY = i + sourceRect.Y;
                    int destY = i + destLocation.Y;
                    MemoryTools.MemCpy((void*)dest.GetPointer(destLocation.X, destY), (void*)this.GetPointer(sourceRect.X, sourceY), sourceRect.Width * sizeof(IntColor));
                }
            }
        }

        public IntPtr Pointer
        { get { return _data.Scan0; } }

        public int Stride
        { get { return _data.Stride; } }

        public void Unlock()
        {
            _bmp.UnlockBits(_data);
            _bmp = null;
            _data = null;
        }

        #region IDisposable Members

        /// <summary>
        /// Explicit, so disposal goes through a using block or an IDisposable cast; it has the same
        /// effect as Unlock.
        /// </summary>
        void IDisposable.Dispose()
        {
            Unlock();
        }

        #endregion 

        public static BitmapLock LockBitmap(Bitmap bmp, ImageLockMode flags)
        {
            if (bmp == null)
                throw new ArgumentNullException("bmp");
            return new BitmapLock(bmp, flags);
        }
    }
}
