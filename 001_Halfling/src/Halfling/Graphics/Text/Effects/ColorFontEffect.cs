/*
 * Recolours a glyph to the effect's Color, keeping its shape through each pixel's original alpha.
 */
using System;
using Halfling.Serialization;
using Halfling.Geometry;

namespace Halfling.Graphics.Text
{
	[SerialDerivedType(TypeName = "Color")]
	[ReflectiveSerialization(Explicit = true)]
	public partial class ColorFontEffect : IFontEffect
	{
		void IFontEffect.GetExtraGlyphPadding(int fontSize, out GlyphPadding padding) => padding = new GlyphPadding(3);
		void IFontEffect.ApplyEffect(TextureData data, int fontSize, IntRect baseGlyphRect, GlyphPadding padding)
		{
			if (data == null) throw new ArgumentNullException(nameof(data));
			for (var y = baseGlyphRect.Top; y < baseGlyphRect.Bottom; y++)
			{
				for (var x = baseGlyphRect.Left; x < baseGlyphRect.Right; x++)
				{
					var origA = data[x, y].A;
					var color = Color;
					// For example, Color.A 200 over a pixel with alpha 128 gives 200*128/255 = 100
					// in integer math.
					color.A = (byte) (color.A * origA / 255);
					data[x, y] = color;
				}
			}
		}
	}
}
