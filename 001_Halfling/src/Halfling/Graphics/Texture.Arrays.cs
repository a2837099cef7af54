using System;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.Performance;

namespace Halfling.Graphics
{
	/// <summary>
	/// The Fast2DArray overloads of CopyTo and CopyFrom that Texture.cs calls: the same copies as the Bitmap ones,
	/// with the array's row-major storage as the other side.
	/// </summary>
	public abstract partial class Texture
	{
		#region Array copies

		/// <summary> Copies some pixel data from this texture to an array. </summary>
		public void CopyTo(int fromMipLevel, IntRect fromRect, Fast2DArray<IntColor> toArray, IntVector2D toLoc)
		{
			if (toArray == null)
				throw new ArgumentNullException(nameof(toArray));
			if (fromMipLevel < 0 || fromMipLevel >= MipLevels)
				throw new ArgumentOutOfRangeException(nameof(fromMipLevel));

			IntVector2D fromMipSize = GetActualMipLevelSize(fromMipLevel);
			if (fromRect.X < 0 || fromRect.Width < 0 || fromRect.Right > fromMipSize.X ||
				fromRect.Y < 0 || fromRect.Height < 0 || fromRect.Bottom > fromMipSize.Y)
				throw new ArgumentException("The from rectangle must be entirely inside the Texture.");
			if (toLoc.X < 0 || toLoc.X + fromRect.Width > toArray.Width ||
				toLoc.Y < 0 || toLoc.Y + fromRect.Height > toArray.Height)
				throw new ArgumentException("The to rectangle must be entirely inside the array.");

			var handle = GCHandle.Alloc(toArray.InternalArray, GCHandleType.Pinned);
			try
			{
				unsafe
				{
					IntPtr fromPtr = GetUnsafeTempPointer(fromMipLevel, out int fromStrideBytes, true);
					CopyRect(fromPtr, fromStrideBytes, fromRect, handle.AddrOfPinnedObject(), toArray.Width * sizeof(IntColor), toLoc);
				}
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary> Copies all the pixel data from an array into the first mip level. </summary>
		protected void LoadArray(Fast2DArray<IntColor> data)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));

			var copyMipData = GetInitializationData(0);
			var handle = GCHandle.Alloc(data.InternalArray, GCHandleType.Pinned);
			try
			{
				unsafe
				{
					CopyRect(handle.AddrOfPinnedObject(), data.Width * sizeof(IntColor), new IntRect(0, 0, data.Width, data.Height),
						copyMipData.Pointer, copyMipData.StrideBytes, IntVector2D.Zero);
				}
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary> Copies some pixel data from an array into this texture. </summary>
		public void CopyFrom(Fast2DArray<IntColor> fromArray, IntRect fromRect, int toMipLevel, IntVector2D toLoc)
		{
			if (fromArray == null)
				throw new ArgumentNullException(nameof(fromArray));
			if (toMipLevel < 0 || toMipLevel >= MipLevels)
				throw new ArgumentOutOfRangeException(nameof(toMipLevel));

			IntVector2D toMipSize = GetActualMipLevelSize(toMipLevel);
			if (fromRect.X < 0 || fromRect.Width < 0 || fromRect.Right > fromArray.Width ||
				fromRect.Y < 0 || fromRect.Height < 0 || fromRect.Bottom > fromArray.Height)
				throw new ArgumentException("The from rectangle must be entirely inside the array.");
			if (toLoc.X < 0 || toLoc.X + fromRect.Width > toMipSize.X ||
				toLoc.Y < 0 || toLoc.Y + fromRect.Height > toMipSize.Y)
				throw new ArgumentException("The to rectangle must be entirely inside the Texture.");

			var handle = GCHandle.Alloc(fromArray.InternalArray, GCHandleType.Pinned);
			try
			{
				unsafe
				{
					IntPtr toPtr = GetUnsafeTempPointer(toMipLevel, out int toStrideBytes, false);
					CopyRect(handle.AddrOfPinnedObject(), fromArray.Width * sizeof(IntColor), fromRect, toPtr, toStrideBytes, toLoc);
				}
			}
			finally
			{
				handle.Free();
			}
		}

		#endregion
	}
}
