using System;
using System.Drawing.Imaging;
using Bitmap = System.Drawing.Bitmap;

using Halfling.Geometry;

namespace Halfling.Graphics
{
    /// <summary>
    /// Provides direct access to the pixels in a GDI+ <see cref="Bitmap"/> instance.
    /// </summary>
    public partial class BitmapLock : IDisposable
    {
        public int Width { get { return _bmp.Width; } }
        public int Height { get { return _bmp.Height; } }

        /// <summary>
        /// Gets or sets a pixel by its X/Y position in the bitmap.
        /// This may be slow; to use direct access to the pixel data consider using <see cref="GetPointer(int, int)"/>.
        /// </summary>
        /// <param name="x">The X component of the pixel coordinate.</param>
        /// <param name="y">The Y component of the pixel coordinate.</param>
        /// <returns>The associated pixel in the bitmap.</returns>
        public unsafe IntColor this[int x, int y]
        {
            get { return *GetPointer(x, y); }
            set { *GetPointer(x, y) = value; }
        }

        /// <summary>
        /// Gets or sets a pixel by its X/Y position in the bitmap.
        /// This may be slow; to use direct access to the pixel data consider using <see cref="GetPointer(Geometry.IntVector2D)"/>.
        /// </summary>
        /// <param name="pixel">The <see cref="IntVector2D"/> coordinate of the pixel.</param>
        /// <returns>The associated pixel in the bitmap.</returns>
        public unsafe IntColor this[IntVector2D pixel]
        {
            get { return *GetPointer(pixel); }
            set { *GetPointer(pixel) = value; }
        }

        /// <summary>
        /// Gets the pointer to the pixel at the specified coordinate.
        /// </summary>
        /// <param name="x">The X component of the pixel coordinate.</param>
        /// <param name="y">The Y component of the pixel coordinate.</param>
        /// <returns>The pointer to the associated pixel in the bitmap.</returns>
        public unsafe IntColor* GetPointer(int x, int y)
        {
            return ((IntColor*)(_data.Scan0 + _data.Stride * y)) + x;
        }

        /// <summary>
        /// Gets the pointer to the pixel at the specified coordinate.
        /// </summary>
        /// <param name="pixel">The <see cref="IntVector2D"/> coordinate of the pixel.</param>
        /// <returns>The pointer to the associated pixel in the bitmap.</returns>
        public unsafe IntColor* GetPointer(IntVector2D pixel)
        {
            return ((IntColor*)(_data.Scan0 + _data.Stride * pixel.Y)) + pixel.X;
        }

        /// <summary>
        /// Gets the pointer to the start of the bitmap in memory.
        /// </summary>
        public IntPtr Pointer { get { return _data.Scan0; } }
        /// <summary>
        /// Gets the stride of each row of the bitmap, which is the width in bytes of each full row of the bitmap.
        /// </summary>
        public int Stride { get { return _data.Stride; } }

        private BitmapLock(Bitmap bmp, ImageLockMode flags)
        {
            _bmp = bmp; _data = _bmp.LockBits(new System.Drawing.Rectangle(0, 0, _bmp.Width, _bmp.Height), flags, PixelFormat.Format32bppArgb);
        }

        /// <summary>
        /// Copies pixels from this <see cref="BitmapLock"/> to the target <see cref="BitmapLock"/>.
        /// If the destination is too small, an <see cref="ArgumentOutOfRangeException"/> is thrown.
        /// </summary>
        /// <param name="dest">The lock to copy pixels to.</param>
        public void CopyTo(BitmapLock dest, IntVector2D destLocation = default)
        {
            CopyTo(new IntRect(0, 0, Width, Height), dest, destLocation);
        }
        /// <summary>
        /// Copies pixels from this <see cref="BitmapLock"/> to the target <see cref="BitmapLock"/>.
        /// If the destination is too small, an <see cref="ArgumentOutOfRangeException"/> is thrown.
        /// </summary>
        /// <param name="sourceRect">The rectangle in this image to copy.</param>
        /// <param name="dest">The lock to copy pixels to.</param>
        public void CopyTo(IntRect sourceRect, BitmapLock dest, IntVector2D destLocation)
        {
            if (dest == null)
                throw new ArgumentNullException(nameof(dest));
            if (!new IntRect(0, 0, Width, Height).Contains(sourceRect))
                throw new ArgumentOutOfRangeException(nameof(sourceRect));
            if (!new IntRect(0, 0, dest.Width, dest.Height).Contains(new IntRect(destLocation.X, destLocation.Y, sourceRect.Width, sourceRect.Height)))
                throw new ArgumentOutOfRangeException(nameof(destLocation));

            TextureData.CopyRect(Pointer, Stride, sourceRect, dest.Pointer, dest.Stride, destLocation);
        }
        public void CopyTo(IntRect sourceRect, TextureData dest,
                            IntVector2D destLocation, int destMipLevel = 0)
        {
            if (dest == null)
                throw new ArgumentNullException(nameof(dest));

            IntRect rectToCheck = new IntRect(0, 0, Width, Height);
            if (!rectToCheck.Contains(sourceRect))
                throw new ArgumentOutOfRangeException(nameof(sourceRect));
            rectToCheck = new IntRect(0, 0, dest.PixelSize.X, dest.PixelSize.Y);
            if (!rectToCheck.Contains(new IntRect(destLocation.X, destLocation.Y,
                                                  sourceRect.Width, sourceRect.Height)))
                throw new ArgumentOutOfRangeException(nameof(destLocation));

            dest.GetMipLevelData(destMipLevel, out IntPtr destPtr, out IntVector2D size,
                                 out int nPixelsPerRow, out int stride);
            TextureData.CopyRect(Pointer, Stride, sourceRect, destPtr, stride, destLocation);
        }
        public void CopyFrom(TextureData source, IntRect sourceRect,
                             IntVector2D destLocation, int sourceMipLevel = 0)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            IntRect rectToCheck = new IntRect(0, 0, source.PixelSize.X, source.PixelSize.Y);
            if (!rectToCheck.Contains(sourceRect))
                throw new ArgumentOutOfRangeException(nameof(sourceRect));
            rectToCheck = new IntRect(0, 0, Width, Height);
            if (!rectToCheck.Contains(new IntRect(destLocation.X, destLocation.Y,
                                                  sourceRect.Width, sourceRect.Height)))
                throw new ArgumentOutOfRangeException(nameof(destLocation));

            source.GetMipLevelData(sourceMipLevel, out IntPtr srcPtr, out IntVector2D size,
                                   out int nPixelsPerRow, out int stride);
            TextureData.CopyRect(srcPtr, stride, sourceRect, Pointer, Stride, destLocation);
        }

        /// <summary>
        /// Unlocks the bitmap data contained in this BitmapLock, so it can once again be accessed manually.
        /// </summary>
        public void Unlock()
        {
            _bmp.UnlockBits(_data);
            _bmp = null; _data = null;
        }
        void IDisposable.Dispose() => Unlock();

        /// <summary>
        /// Creates a <see cref="BitmapLock"/> for the given bitmap with the given lock mode.
        /// Remember to call <see cref="Unlock"/> after you're done, or use a using block, so you don't leave the bitmap locked.
        /// </summary>
        /// <param name="bmp">The bitmap to lock.</param>
        /// <param name="flags">The access mode for the lock.</param>
        public static BitmapLock LockBitmap(Bitmap bmp, ImageLockMode flags)
        {
            if (bmp == null)
                throw new ArgumentNullException(nameof(bmp));

            return new BitmapLock(bmp, flags);
        }
    }
}
