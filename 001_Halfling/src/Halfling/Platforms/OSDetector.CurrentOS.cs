namespace Halfling.Platforms
{
	public static partial class OSDetector
	{
		/// <summary>
		/// Gets the operating system the process runs on.
		/// </summary>
		public static OSPlatform CurrentOS { get; private set; }
	}
}
