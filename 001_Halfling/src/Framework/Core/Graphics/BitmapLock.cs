using System;
using System.Drawing;
using System.Drawing.Imaging;

using Halfling.Geometry;
using Halfling.Performance;

namespace Halfling.Graphics
{
    /// <summary>
    /// Gives direct access to the bits of a <see cref="Bitmap"/>.
    /// </summary>
    public class BitmapLock : IDisposable
    {
        #region Public Properties

        /// <summary>
        /// Gets the width of of the image (in pixels).
        /// </summary>
        public int Width
        { get { return _bmp.Width; } }

        /// <summary>
        /// Gets the height of the image (in pixels).
        /// </summary>
        public int Height
        { get { return _bmp.Height; } }

        /// <summary>
        /// Gets or sets the <see cref="IntColor"/> of the specified pixel.
        /// </summary>
        /// <param name="x">The specified X pixel.</param>
        /// <param name="y">The specified Y pixel.</param>
        /// <returns>The <see cref="IntColor"/> of the specified pixel.</returns>
        public unsafe IntColor this[int x, int y]
        {
            get { return *GetPointer(x, y); }
            set { *GetPointer(x, y) = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="IntColor"/> of the specified pixel.
        /// </summary>
        /// <param name="pixel">The specified location.</param>
        /// <returns>The <see cref="IntColor"/> of the specified pixel.</returns>
        public unsafe IntColor this[IntVector2D pixel]
        {
            get { return *GetPointer(pixel); }
            set { *GetPointer(pixel) = value; }
        }

        /// <summary>
        /// Gets the pointer to the first scanline in the image.
        /// </summary>
        public IntPtr Pointer
        { get { return _data.Scan0; } }

        /// <summary>
        /// Gets the number of bytes each scanline occupies.
        /// </summary>
        public int Stride
        { get { return _data.Stride; } }

        #endregion Public Properties

        #region Private Constructors

        private BitmapLock(Bitmap bmp, ImageLockMode flags)
        {
            _bmp = bmp;
            _data = _bmp.LockBits(new Rectangle(0, 0, _bmp.Width, _bmp.Height), flags, PixelFormat.Format32bppArgb);
        }

        #endregion Private Constructors

        #region Public Methods

        /// <summary>
        /// Gets a pointer to the specified pixel.
        /// </summary>
        /// <param name="x">The specified X pixel.</param>
        /// <param name="y">The specified Y pixel.</param>
        /// <returns>The pointer.</returns>
        public unsafe IntColor* GetPointer(int x, int y)
        { return (IntColor*)((byte*)_data.Scan0 + _data.Stride * y) + x; }

        /// <summary>
        /// Gets a pointer to the specified pixel.
        /// </summary>
        /// <param name="pixel">The specified pixel.</param>
        /// <returns>The pointer.</returns>
        public unsafe IntColor* GetPointer(IntVector2D pixel)
        { return (IntColor*)((byte*)_data.Scan0 + _data.Stride * pixel.Y) + pixel.X; }

        /// <summary>
        /// Copies all bits from this <see cref="BitmapLock"/> to the specified destination.
        /// </summary>
        /// <param name="dest">The <see cref="BitmapLock"/> to copy to.</param>
        /// <param name="destLocation">The <see cref="IntVector2D"/> on the destination to start copying to.</param>
        public void CopyTo(BitmapLock dest, IntVector2D destLocation = new IntVector2D())
        { CopyTo(new IntRect(0, 0, Width, Height), dest, destLocation); }

        /// <summary>
        /// Copies the specified portion of this <see cref="BitmapLock"/> to the specified destination.
        /// </summary>
        /// <param name="sourceRect">The source rectangular portion of this <see cref="BitmapLock"/>.</param>
        /// <param name="dest">The <see cref="BitmapLock"/> to copy to.</param>
        /// <param name="destLocation">The <see cref="IntVector2D"/> on the destination to start copying to.</param>
        public unsafe void CopyTo(IntRect sourceRect, BitmapLock dest, IntVector2D destLocation)
        {
            if (dest == null) { throw new ArgumentNullException("dest"); }
            if (!new IntRect(0, 0, Width, Height).Contains(sourceRect)) { throw new ArgumentOutOfRangeException("sourceRect"); }
            if (!new IntRect(0, 0, dest.Width, dest.Height).Contains(new IntRect(destLocation.X, destLocation.Y, sourceRect.Width, sourceRect.Height)))
            { throw new ArgumentOutOfRangeException("destLocation"); }

            // If we are copying all data.
            if (sourceRect.X == 0 && sourceRect.Width == Width && destLocation.X == 0 && Width == dest.Width && Stride == dest.Stride)
            { MemoryTools.MemCpy(dest.GetPointer(destLocation), GetPointer(sourceRect.Location), Stride * sourceRect.Height); return; }

            // Otherwise, copy line by line.
            for (int i = 0; i < sourceRect.Height; ++i)
            {
                int y = i + sourceRect.Y;
                int destY = i + destLocation.Y;
                MemoryTools.MemCpy(dest.GetPointer(destLocation.X, destY), GetPointer(sourceRect.X, y), sourceRect.Width * sizeof(IntColor));
            }
        }

        /// <summary>
        /// Unlocks the <see cref="BitmapLock"/>'s <see cref="Bitmap"/>, allowing it to still be used.
        /// </summary>
        public void Unlock()
        {
            _bmp.UnlockBits(_data);
            _bmp = null;
            _data = null;
        }

        #endregion Public Methods

        #region Private Fields

        private Bitmap _bmp;
        private BitmapData _data;

        #endregion Private Fields

        #region Private Methods

        #region IDisposable Members

        void IDisposable.Dispose()
        { Unlock(); }

        #endregion IDisposable Members

        #endregion Private Methods

        #region Public Static Methods

        /// <summary>
        /// Locks a <see cref="Bitmap"/> for direct pixel access.
        /// </summary>
        /// <param name="bmp">The <see cref="Bitmap"/> to lock.</param>
        /// <param name="flags">The <see cref="ImageLockMode"/> to allow.</param>
        /// <returns>The new <see cref="BitmapLock"/>.</returns>
        public static BitmapLock LockBitmap(Bitmap bmp, ImageLockMode flags)
        {
            if (bmp == null) { throw new ArgumentNullException("bmp"); }
            return new BitmapLock(bmp, flags);
        }

        #endregion Public Static Methods
    }
}
