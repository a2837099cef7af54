/*
 * Input scaling order keys: screen shake at -1, view controller at 1.
 */
namespace ZennoVik
{
	static class InputBuckets
	{
		public const int ScreenShakeController = -1;
		public const int ViewController = 1;
	}
}
