/*
 * Recolors a rendered glyph: each pixel in its rectangle becomes the configured Color, with the
 * glyph's alpha as coverage scaled by Color's alpha.
 */
using Halfling.Geometry;
using Halfling.Serialization;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Numerics;

namespace Halfling.Graphics.Text
{
    [SerialDerivedType(TypeName = "Color")]
    [SerializeContent(Explicit = true)]
    public partial class ColorFontEffect : IFontEffect
    {
        void IFontEffect.GetExtraGlyphPadding(int fontSize, out GlyphPadding padding)
        {
            // Constant padding of 3, whatever fontSize is.
            padding = new GlyphPadding(3);
        }
        void IFontEffect.ApplyEffect(Bitmap bmp, int fontSize, IntRect baseGlyphRect, GlyphPadding padding)
        {
            if (bmp is null)
            {
                throw new ArgumentNullException(nameof(bmp));
            }
            using (var textureLock = bmp.Lock(ImageLockMode.ReadWrite))
            {
                // Right and Bottom are exclusive bounds; pixels outside baseGlyphRect stay
                // unchanged.
                for (int y = baseGlyphRect.Top; y < baseGlyphRect.Bottom; y++)
                {
                    for (int x = baseGlyphRect.Left; x < baseGlyphRect.Right; x++)
                    {
                        var alpha = textureLock[x, y].A;
                        IntColor theColor = Color;
                        // Multiplies in int before dividing, so the byte cannot overflow: a Color
                        // alpha of 200 and a pixel alpha of 128 give 25600/255 = 100.
                        theColor.A = (byte)((theColor.A * alpha) / 255);
                        textureLock[x, y] = theColor;
                    }
                }
            }
        }
    }
}
