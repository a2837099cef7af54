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

		/// <summary>
		/// Throws unless <paramref name="fromRect"/> lies inside the source (of <paramref name="fromSize"/>) and the same
		/// size at <paramref name="toLoc"/> inside the destination (of <paramref name="toSize"/>): the check of every copy.
		/// </summary>
		private static void CheckCopyRects(IntRect fromRect, IntVector2D fromSize, string fromName, IntVector2D toLoc, IntVector2D toSize, string toName)
		{
			if (fromRect.X < 0 || fromRect.Width < 0 || fromRect.Right > fromSize.X ||
				fromRect.Y < 0 || fromRect.Height < 0 || fromRect.Bottom > fromSize.Y)
				throw new ArgumentException("The from rectangle must be entirely inside the " + fromName + ".");
			if (toLoc.X < 0 || toLoc.X + fromRect.Width > toSize.X ||
				toLoc.Y < 0 || toLoc.Y + fromRect.Height > toSize.Y)
				throw new ArgumentException("The to rectangle must be entirely inside the " + toName + ".");
		}

		/// <summary> Copies some pixel data from this texture to an array. </summary>
		public void CopyTo(int fromMipLevel, IntRect fromRect, Fast2DArray<IntColor> toArray, IntVector2D toLoc)
		{
			if (toArray == null)
				throw new ArgumentNullException(nameof(toArray));
			if (fromMipLevel < 0 || fromMipLevel >= MipLevels)
				throw new ArgumentOutOfRangeException(nameof(fromMipLevel));

			CheckCopyRects(fromRect, GetActualMipLevelSize(fromMipLevel), "Texture", toLoc, new IntVector2D(toArray.Width, toArray.Height), "array");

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

			CheckCopyRects(fromRect, new IntVector2D(fromArray.Width, fromArray.Height), "array", toLoc, GetActualMipLevelSize(toMipLevel), "Texture");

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
