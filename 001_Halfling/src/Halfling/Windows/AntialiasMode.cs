namespace Halfling.Windows
{
	/// <summary>
	/// Multisample anti-aliasing of a window's back buffer; the value is the number of samples per pixel.
	/// </summary>
	public enum AntialiasMode
	{
		None = 1,
		X2 = 2,
		X4 = 4,
		X8 = 8,

		Off = None,
	}
}
