/*
 * Bit flags with one bit per BuildPointDirection, each shifted by that direction's numeric value;
 * All sets the five bits together.
 */
using System;

namespace ZennoVik.Ships.Generators.Stages.Structural
{
	[Flags]
	enum AllowedBuildPointDirections
	{
		Center = 0x1 << (int)BuildPointDirection.Center,
		Left = 0x1 << (int)BuildPointDirection.Left,
		Right = 0x1 << (int)BuildPointDirection.Right,
		Up = 0x1 << (int)BuildPointDirection.Up,
		Down = 0x1 << (int)BuildPointDirection.Down,
		All = Center | Left | Right | Up | Down
	}
}
