using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Halfling.Geometry;

namespace Halfling.Graphics
{
    /// <summary>
    /// A class that encapsulates a locked-for-read/write <see cref="System.Drawing.Bitmap"/>.
    /// </summary>
    public partial class BitmapLock : IDisposable
    {
        /// <summary>
        /// The width of the locked <see cref="System.Drawing.Bitmap"/> in pixels.
        /// </summary>
        public int Width => _bmp.Width;

        /// <summary>
        /// The height of the locked <see cref="System.Drawing.Bitmap"/> in pixels.
        /// </summary>
        public int Height => _bmp.Height;

        /// <summary>
        /// Gets and sets the color at the specified pixel location.
        /// </summary>
        public unsafe IntColor this[int x, int y]
        {
            get { return *GetPointer(x, y); }
            set { *GetPointer(x, y) = value; }
        }

        /// <summary>
        /// Gets and sets the color at the specified pixel location.
        /// </summary>
        public unsafe IntColor this[IntVector2D pixel]
        {
            get { return *GetPointer(pixel); }
            set { *GetPointer(pixel) = value; }
        }

        /// <summary>
        /// Gets a pointer to start of the locked bitmap data in memory.
        /// </summary>
        public IntPtr Pointer => _data.Scan0;

        /// <summary>
        /// Gets the stride for the locked bitmap data (The width of a single row of pixels in bytes, also known as Scan).
        /// </summary>
        public int Stride => _data.Stride;

        private BitmapLock(Bitmap bmp, ImageLockMode flags)
        {
            _bmp = bmp;
            _data = _bmp.LockBits(new Rectangle(0, 0, _bmp.Width, _bmp.Height), flags, PixelFormat.Format32bppArgb);
        }

        /// <summary>
        /// Gets a pointer to a pixel in the locked bitmap data.
        /// </summary>
        public unsafe IntColor* GetPointer(int x, int y)
        {
            return (IntColor*)(_data.Scan0 + _data.Stride * y) + x;
        }

        /// <summary>
        /// Gets a pointer to a pixel in the locked bitmap data.
        /// </summary>
        public unsafe IntColor* GetPointer(IntVector2D pixel)
        {
            return (IntColor*)(_data.Scan0 + _data.Stride * pixel.Y) + pixel.X;
        }

        /// <summary>
        /// Copies the entirety of this bitmap to another.
        /// </summary>
        public void CopyTo(BitmapLock dest, IntVector2D destLocation = new IntVector2D())
        {
            CopyTo(new IntRect(0, 0, Width, Height), dest, destLocation);
        }

        /// <summary>
        /// Copies a section of this bitmap to another.
        /// </summary>
        public void CopyTo(IntRect sourceRect, BitmapLock dest, IntVector2D destLocation)
        {
            if (dest == null) throw new ArgumentNullException(nameof(dest));
            if (!new IntRect(0, 0, Width, Height).Contains(sourceRect)) throw new ArgumentOutOfRangeException(nameof(sourceRect));
            if (!new IntRect(0, 0, dest.Width, dest.Height).Contains(new IntRect(destLocation.X, destLocation.Y, sourceRect.Width, sourceRect.Height))) throw new ArgumentOutOfRangeException(nameof(destLocation));
            TextureData.CopyRect(Pointer, Stride, sourceRect, dest.Pointer, dest.Stride, destLocation);
        }

        /// <summary>
        /// Copies a section of this bitmap to a <see cref="TextureData"/>.
        /// </summary>
        public void CopyTo(IntRect sourceRect, TextureData dest, IntVector2D destLocation, int destMipLevel = 0)
        {
            if (dest == null) throw new ArgumentNullException(nameof(dest));
            if (!new IntRect(0, 0, Width, Height).Contains(sourceRect)) throw new ArgumentOutOfRangeException(nameof(sourceRect));
            if (!new IntRect(0, 0, dest.PixelSize.X, dest.PixelSize.Y).Contains(new IntRect(destLocation.X, destLocation.Y, sourceRect.Width, sourceRect.Height))) throw new ArgumentOutOfRangeException(nameof(destLocation));
            IntPtr destPtr;
            int destStride;
            dest.GetMipLevelData(destMipLevel, out destPtr, out var _, out var _, out destStride);
            TextureData.CopyRect(Pointer, Stride, sourceRect, destPtr, destStride, destLocation);
        }

        /// <summary>
        /// Copies a section of a <see cref="TextureData"/> to this bitmap.
        /// </summary>
        public void CopyFrom(TextureData source, IntRect sourceRect, IntVector2D destLocation, int sourceMipLevel = 0)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!new IntRect(0, 0, source.PixelSize.X, source.PixelSize.Y).Contains(sourceRect)) throw new ArgumentOutOfRangeException(nameof(sourceRect));
            if (!new IntRect(0, 0, Width, Height).Contains(new IntRect(destLocation.X, destLocation.Y, sourceRect.Width, sourceRect.Height))) throw new ArgumentOutOfRangeException(nameof(destLocation));
            source.GetMipLevelData(sourceMipLevel, out var srcPtr, out var _, out var _, out var srcStride);
            TextureData.CopyRect(srcPtr, srcStride, sourceRect, Pointer, Stride, destLocation);
        }

        /// <summary>
        /// Unlocks the <see cref="System.Drawing.Bitmap"/>.
        /// </summary>
        public void Unlock()
        {
            _bmp.UnlockBits(_data);
            _bmp = null;
            _data = null;
        }

        /// <inheritdoc />
        void IDisposable.Dispose() { Unlock(); }

        /// <summary>
        /// Locks a <see cref="Bitmap"/> for reading and/or writing.
        /// </summary>
        /// <param name="bmp">
        /// The texture to lock.
        /// </param>
        /// <param name="flags">
        /// The lock flags to associate with the locked <see cref="Bitmap"/>.
        /// </param>
        /// <returns>
        /// A lock for the specified <see cref="Bitmap"/>.
        /// </returns>
        public static BitmapLock LockBitmap(Bitmap bmp, ImageLockMode flags)
        {
            if (bmp == null) throw new ArgumentNullException(nameof(bmp));
            return new BitmapLock(bmp, flags);
        }
    }
}
