namespace Halfling.Platforms
{
	/// <summary>
	/// The operating systems the engine tells apart.
	/// </summary>
	public enum OSPlatform
	{
		Windows,
		Linux,
		MacOS,
	}
}
