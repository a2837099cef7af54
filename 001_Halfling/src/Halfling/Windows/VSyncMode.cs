namespace Halfling.Windows
{
	/// <summary>
	/// When a window presents its frames with respect to the display's refresh.
	/// </summary>
	public enum VSyncMode
	{
		Off,
		On,
		Adaptive,
		TripleBuffered,
	}
}
