/*
 * Converts a DXGI display mode into a ScreenMode, reducing its fractional refresh rate to an
 * integer.
 */
using Halfling.Geometry;
using Halfling.Logging;
using Halfling.Windows.Win32;
using SharpDX.DXGI;

namespace Halfling.Windows.D3D11
{
	internal static class Extensions
	{
		public static int GetRefreshRate(this ModeDescription modeDesc)
		{
			// Float division keeps the fraction before rounding, e.g. 60000/1001 gives about
			// 59.94.
			return (int)Mathx.Round((float)modeDesc.RefreshRate.Numerator / modeDesc.RefreshRate.Denominator);
		}

		public static ScreenMode ToScreenMode(this ModeDescription modeDesc)
		{
			return new ScreenMode(modeDesc.Width, modeDesc.Height, modeDesc.GetRefreshRate());
		}
	}
}
