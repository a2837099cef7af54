using System;

namespace Halfling.Pathfinding
{
	/// <summary>
	/// Which of a grid cell's eight neighbours can be reached from it.
	/// </summary>
	[Flags]
	public enum AdjacencyFlags : byte
	{
		None = 0,
		TopLeft = 0x1,
		Top = 0x2,
		TopRight = 0x4,
		Right = 0x8,
		BottomRight = 0x10,
		Bottom = 0x20,
		BottomLeft = 0x40,
		Left = 0x80,
		Sides = Top | Right | Bottom | Left,
		Corners = TopLeft | TopRight | BottomRight | BottomLeft,
		All = Sides | Corners
	}
}
