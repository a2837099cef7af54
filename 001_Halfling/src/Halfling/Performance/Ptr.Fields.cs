namespace Halfling.Performance
{
	public unsafe partial struct Ptr<T>
	{
		/// <summary>
		/// The address pointed at.
		/// </summary>
		private byte* _ptr;
	}
}
