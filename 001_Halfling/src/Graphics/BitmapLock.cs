/*
 * Extension methods lock System.Drawing bitmaps through BitmapLock.LockBitmap and copy pixels
 * between two locked bitmaps, either whole or from a source rectangle.
 */
using System;
using System.Drawing.Imaging;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	public static partial class Extensions
	{
		public static BitmapLock Lock(this System.Drawing.Bitmap bmp, ImageLockMode flags)
		{
			return BitmapLock.LockBitmap(bmp, flags);
		}

		public static void CopyTo(this System.Drawing.Bitmap source, System.Drawing.Bitmap dest, IntVector2D destLocation = default)
		{
			// The source is locked read-only and the destination write-only. Both locks are
			// released when the copy returns or throws.
			using (var s = source.Lock(ImageLockMode.ReadOnly))
			using (var d = dest.Lock(ImageLockMode.WriteOnly))
			{
				s.CopyTo(d, destLocation);
			}
		}

		public static void CopyTo(this System.Drawing.Bitmap source, IntRect sourceRect, System.Drawing.Bitmap dest, IntVector2D destLocation)
		{
			using (var s = source.Lock(ImageLockMode.ReadOnly))
			using (var d = dest.Lock(ImageLockMode.WriteOnly))
			{
				s.CopyTo(sourceRect, d, destLocation);
			}
		}
	}
}
