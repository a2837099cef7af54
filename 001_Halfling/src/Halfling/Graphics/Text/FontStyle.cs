using System;

namespace Halfling.Graphics.Text
{
	/// <summary>
	/// Style of a font (same bits as System.Drawing.FontStyle).
	/// </summary>
	[Flags]
	public enum FontStyle
	{
		Regular = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
		Strikeout = 8,
	}
}
