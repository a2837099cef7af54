/*
 * Defines bit flags naming the nine-slice parts to draw; each base member takes its own bit, from
 * 1 up to 128, so values combine with bitwise OR.
 */
using System;

namespace Halfling.Gui
{
	/// <summary>
	/// Which of the nine parts of a nine-slice are drawn.
	/// </summary>
	[Flags]
	public enum NineSliceFlags
	{
		None = 0,
		Left = 1 << 0,
		Right = 1 << 1,
		Top = 1 << 2,
		Bottom = 1 << 3,
		Center = 1 << 4,
		Shadow = 1 << 5,
		HighlightableInner = 1 << 6,
		VertCrop = 1 << 7,

		#region Combinations
		Sides = Left | Right | Top | Bottom,
		Edges = Sides,
		AllEdges = Sides,
		Border = Sides,
		NoInner = Sides,
		NoOutline = Center,
		CenterOnly = Center,
		UseCenter = Center,
		WithCenter = Sides | Center,
		CenterVisible = Center,
		Mid = Center,
		NoSides = Center,
		/// <summary>
		/// Sides is 15 and Center is 16, so All is 31.
		/// </summary>
		All = Sides | Center,
		AllParts = All,
		Off = None,
		TL = Top | Left,
		TR = Top | Right,
		BL = Bottom | Left,
		BR = Bottom | Right,
		TopOutline = Top,
		BottomOutline = Bottom,
		LeftOutline = Left,
		RightOutline = Right,
		#endregion
	}
}
