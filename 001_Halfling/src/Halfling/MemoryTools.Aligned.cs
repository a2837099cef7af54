using System;

namespace Halfling
{
	static partial class MemoryTools
	{
		/// <summary>
		/// Allocates a block of unmanaged memory aligned to the given boundary (see
		/// <see cref="Performance.MemoryTools.AllocAligned"/>).
		/// </summary>
		public static void AllocAligned(int bytes, int alignment, out IntPtr aligned, out IntPtr deallocThis)
		{
			Performance.MemoryTools.AllocAligned(bytes, alignment, out aligned, out deallocThis);
		}

		/// <summary>
		/// Frees a block allocated by <see cref="AllocAligned"/>.
		/// </summary>
		public static void DeallocAligned(IntPtr deallocThis)
		{
			Performance.MemoryTools.DeallocAligned(deallocThis);
		}
	}
}
