using System;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	public partial class TextureData
	{
		#region Fields

		private TextureFormat p_format;
		private MipLevel[] _mipLevels;

		#endregion

		/// <summary>One mip level: its size and its pixels in aligned unmanaged memory.</summary>
		private struct MipLevel
		{
			public IntVector2D PixelSize;
			public int ByteSize;
			public int ByteStride;
			public IntPtr Data;
			public IntPtr Dealloc;

			/// <summary>Gets or sets a pixel of an uncompressed level.</summary>
			public unsafe IntColor this[int x, int y]
			{
				get { return ((IntColor*)(Data + y * ByteStride))[x]; }
				set { ((IntColor*)(Data + y * ByteStride))[x] = value; }
			}
		}
	}
}
