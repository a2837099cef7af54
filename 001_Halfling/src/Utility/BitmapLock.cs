using System;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using Halfling.Geometry;

namespace Halfling.Graphics {
	/// <summary>
	/// A locked bitmap that can be pixel edited much faster than the normal set method.
	/// </summary>
	public partial class BitmapLock: IDisposable {
		#region Properties
		/// <summary>
		/// The width of the locked bitmap.
		/// </summary>
		public int Width {
			get {
				return _bmp.Width;
			}
		}

		/// <summary>
		/// The height of the locked bitmap.
		/// </summary>
		public int Height {
			get {
				return _bmp.Height;
			}
		}

		/// <summary>
		/// Gets or sets a pixel value using a 32-bit colormap in the format AARRGGBB, where the first 8 bits (MSB) are alpha, and the last 8 bits (LSB) are blue.  The X and Y axes are not flipped.
		/// </summary>
		/// <param name="x"> The horizontal location of the pixel, from left to right. </param>
		/// <param name="y"> The vertical location of the pixel, from top to bottom. </param>
		/// <returns> The 32-bit value of the pixel. </returns>
		public unsafe IntColor this[int x, int y] {
			get {
				return *GetPointer(x, y);
			}

			set {
				*GetPointer(x, y) = value;
			}
		}

		/// <summary>
		/// Gets or sets a pixel value using a 32-bit colormap in the format AARRGGBB, where the first 8 bits (MSB) are alpha, and the last 8 bits (LSB) are blue.  The X and Y axes are not flipped.
		/// </summary>
		/// <param name="pixel"> The horizontal and vertical location of the pixel. </param>
		/// <returns> The 32-bit value of the pixel. </returns>
		public unsafe IntColor this[IntVector2D pixel] {
			get {
				return *GetPointer(pixel);
			}

			set {
				*GetPointer(pixel) = value;
			}
		}

		/// <summary>
		/// Gets the IntPtr to the bitmap pixel data.
		/// </summary>
		public IntPtr Pointer {
			get {
				return _data.Scan0;
			}
		}

		/// <summary>
		/// Gets the bytes per horizontal line of this bitmap.
		/// </summary>
		public int Stride {
			get {
				return _data.Stride;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a locked bitmap.
		/// </summary>
		/// <param name="bmp"> The bitmap to lock. </param>
		/// <param name="flags"> The image lock flags. </param>
		private BitmapLock(System.Drawing.Bitmap bmp, System.Drawing.Imaging.ImageLockMode flags) {
			_bmp = bmp;
			_data = _bmp.LockBits(new System.Drawing.Rectangle(0, 0, _bmp.Width, _bmp.Height), flags, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets a pointer to a pixel.
		/// </summary>
		/// <param name="x"> The x position in the bitmap. </param>
		/// <param name="y"> The y position in the bitmap. </param>
		/// <returns> The pointer to the pixel at that position.  The X and Y axes are not flipped. </returns>
		public unsafe IntColor* GetPointer(int x, int y) {
			return (IntColor*) ((byte*) _data.Scan0 + _data.Stride * y) + x;
		}

		/// <summary>
		/// Gets a pointer to a pixel.
		/// </summary>
		/// <param name="pixel"> The x and y position in the bitmap. </param>
		/// <returns> The pointer to the pixel at that position.  The X and Y axes are not flipped. </returns>
		public unsafe IntColor* GetPointer(IntVector2D pixel) {
			return (IntColor*) ((byte*) _data.Scan0 + _data.Stride * pixel.Y) + pixel.X;
		}

		/// <summary>
		/// Copies this whole bitmap into another BitmapLock.
		/// </summary>
		/// <param name="dest"> The destination bitmap to copy pixels to. </param>
		/// <param name="destLocation"> The top-left corner that this bitmap will be copied to in the destination bitmap.  Defaults to top-left of the destination bitmap (0, 0). </param>
		public void CopyTo(BitmapLock dest, IntVector2D destLocation = default(IntVector2D)) {
			CopyTo(new Geometry.IntRect(0, 0, Width, Height), dest, destLocation);
		}

		/// <summary>
		/// Copies part of this bitmap into another BitmapLock.
		/// </summary>
		/// <param name="sourceRect"> The rectangle in this bitmap to copy to the destination bitmap.  It must lie within the bounds of this bitmap. </param>
		/// <param name="dest"> The destination bitmap to copy pixels to. </param>
		/// <param name="destLocation"> The top-left corner that this bitmap will be copied to in the destination bitmap. </param>
		public unsafe void CopyTo(Geometry.IntRect sourceRect, BitmapLock dest, IntVector2D destLocation) {
			if (dest == null)
				throw new ArgumentNullException(nameof(dest));

			if (!new Geometry.IntRect(0, 0, Width, Height).Contains(sourceRect))
				throw new ArgumentOutOfRangeException(nameof(sourceRect));
			if (!new Geometry.IntRect(0, 0, dest.Width, dest.Height).Contains(new Geometry.IntRect(destLocation.X, destLocation.Y, sourceRect.Width, sourceRect.Height)))
				throw new ArgumentOutOfRangeException(nameof(destLocation));

			if (sourceRect.X == 0 && sourceRect.Width == Width && destLocation.X == 0 && Width == dest.Width && Stride == dest.Stride) {
				Unsafe.CopyBlock(dest.GetPointer(destLocation), GetPointer(sourceRect.Location), (uint) (Stride * sourceRect.Height));
			} else {
				for (var y = 0; y < sourceRect.Height; y++) {
					var sourceY = y + sourceRect.Y;
					var destY = y + destLocation.Y;
					Unsafe.CopyBlock(dest.GetPointer(destLocation.X, destY), GetPointer(sourceRect.X, sourceY), (uint) (sourceRect.Width * sizeof(IntColor)));
				}
			}
		}

		/// <summary>
		/// Unlocks the bitmap.  Do not try to use this object once it is unlocked.
		/// </summary>
		public void Unlock() {
			_bmp.UnlockBits(_data);
			_bmp = null;
			_data = null;
		}
		#endregion

		#region IDispose Members
		void IDisposable.Dispose() {
			Unlock();
		}
		#endregion

		#region Static Methods
		/// <summary>
		/// Locks a bitmap and allows its pixels to be edited faster with the indexers and GetPointer methods.
		/// </summary>
		/// <param name="bmp"> The bitmap to lock to edit pixels. </param>
		/// <param name="flags"> The lock flags. </param>
		/// <returns> The locked bitmap that must be disposed when done. </returns>
		public static BitmapLock LockBitmap(System.Drawing.Bitmap bmp, ImageLockMode flags) {
			if (bmp == null)
				throw new ArgumentNullException(nameof(bmp));

			return new BitmapLock(bmp, flags);
		}
		#endregion
	}

}
