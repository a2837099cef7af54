using System.Drawing;
using Halfling.Geometry;

namespace Halfling.Graphics.Text
{
	/// <summary>
	/// An effect a font render pass draws onto each glyph bitmap (colour, outer stroke...).
	/// </summary>
	public interface IFontEffect
	{
		/// <summary>The room the effect needs around a glyph of the font size.</summary>
		void GetExtraGlyphPadding(int fontSize, out GlyphPadding padding);

		/// <summary>Draws the effect onto the glyph bitmap; the glyph itself is at <paramref name="baseGlyphRect"/>.</summary>
		void ApplyEffect(Bitmap bmp, int fontSize, IntRect baseGlyphRect, GlyphPadding padding);
	}
}
