/*
 * Flag values that select which parts of a widget's frame get drawn; single bits combine with
 * bitwise OR.
 */
using System;

namespace Halfling.Gui
{
	/// <summary>
	/// Which parts of a widget's frame are drawn.
	/// </summary>
	[Flags]
	public enum DrawFlags
	{
		None = 0,
		Background = 1 << 0,
		BorderNW = 1 << 1,
		BorderNE = 1 << 2,
		BorderSW = 1 << 3,
		BorderSE = 1 << 4,
		Top = 1 << 5,
		Bottom = 1 << 6,
		Center = 1 << 7,
		HoverHighlight = 1 << 8,
		Raised = 1 << 9,
		Sunken = 1 << 10,
		HeavyBorder = 1 << 11,
		ChildrenResizeHandles = 1 << 12,
		ChildrenBackground = 1 << 13,
		ChildrenForeground = 1 << 14,
		Foreground = 1 << 15,
		Cursor = 1 << 16,
		OnTop = 1 << 17,
		CenterHorizontally = 1 << 18,

		#region Combinations
		/// <summary>
		/// Border joins the four corner bits with Top and Bottom; no flag here names a left or
		/// right edge.
		/// </summary>
		Border = BorderNW | BorderNE | BorderSW | BorderSE | Top | Bottom,
		Borders = Border,
		Fill = Background | Center,
		DrawBoth = Border | Fill,
		Full = Border | Fill,
		Default = Full,
		Mouseover = HoverHighlight,
		/// <summary>
		/// ~0 sets every bit, so All is -1 and also covers bits that no named flag uses.
		/// </summary>
		All = ~0,
		#endregion
	}
}
