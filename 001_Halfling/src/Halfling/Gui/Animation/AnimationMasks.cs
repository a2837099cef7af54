using System;

namespace Halfling.Gui.Animation
{
	/// <summary>
	/// The color channels an animation influencer changes.
	/// </summary>
	[Flags]
	public enum ColorChannelMask
	{
		None = 0,
		R = 1,
		G = 2,
		B = 4,
		A = 8,
		All = R | G | B | A,
	}

	/// <summary>
	/// The dimensions an animation influencer changes.
	/// </summary>
	[Flags]
	public enum DimensionMask
	{
		None = 0,
		X = 1,
		Y = 2,
		All = X | Y,
	}
}
