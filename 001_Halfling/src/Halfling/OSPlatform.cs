/*
 * Names the three operating systems the library tells apart: Windows, Linux, macOS.
 */
namespace Halfling
{
	public enum OSPlatform
	{
		Windows,
		Linux,
		MacOS
	}
}
