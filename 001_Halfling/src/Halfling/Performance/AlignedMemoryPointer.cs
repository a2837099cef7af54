namespace Halfling.Performance
{
	/// <summary>
	/// Alignments for memory allocated with <see cref="MemoryTools.AllocAligned"/>.
	/// </summary>
	public static class AlignedMemoryPointer
	{
		/// <summary>16-byte alignment, what SIMD loads and texture uploads need.</summary>
		public const int Alignment16 = 16;
	}
}
