namespace Halfling.Performance
{
	/// <summary>
	/// The emitted memcpy/memset functions that <see cref="MemoryTools"/> creates in its static constructor.
	/// </summary>
	public static partial class MemoryTools
	{
		#region Private Types

		private unsafe delegate void MemCpyFunction(void* dest, void* source, uint bytes);

		private unsafe delegate void MemSetFunction(void* dest, byte value, uint bytes);

		#endregion

		#region Private Fields

		private static readonly MemCpyFunction _memcpy;
		private static readonly MemSetFunction _memset;

		#endregion
	}
}
