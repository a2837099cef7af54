using System;

namespace Halfling.Graphics
{
	/// <summary>
	/// The color channels a draw writes (fits in 4 bits of TargetBlendMode).
	/// </summary>
	[Flags]
	public enum ChannelMask : byte
	{
		None = 0,
		Red = 1,
		Green = 2,
		Blue = 4,
		Alpha = 8,
		RGB = Red | Green | Blue,
		RGBA = Red | Green | Blue | Alpha,
		All = RGBA,
	}
}
