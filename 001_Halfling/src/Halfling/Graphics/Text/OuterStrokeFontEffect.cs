/*
 * Draws a fading outline of a fixed colour around glyphs already drawn into a bitmap.
 * GetExtraGlyphPadding reserves enough margin for that outline, and ApplyEffect works inside the
 * padded rectangle. ApplyEffect first has InitDistMap record, for each pixel, a squared distance
 * to a glyph pixel. It then paints stroke colour onto every pixel that is not fully opaque and
 * lies closer than the thickness, blending any partly covered glyph pixel over it.
 */
using Halfling.Geometry;
using Halfling.ObjectText;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Halfling.Performance;
using System.Drawing;
using System.Drawing.Imaging;

namespace Halfling.Graphics.Text
{
    [SerialDerivedType(TypeName = "OuterStroke")]
    [SerializeContent(Explicit = true)]
    internal partial class OuterStrokeFontEffect
    {

        void IFontEffect.GetExtraGlyphPadding(int fontSize, out GlyphPadding padding)
        {
            // Rounding up keeps the whole stroke inside the padding; a thickness of 2.3 gives 3
            // pixels on each side.
            int offset = (int)Mathx.Ceiling(GetThickness(fontSize));
            padding = new GlyphPadding(offset);
        }

        void IFontEffect.ApplyEffect(Bitmap bmp, int fontSize, IntRect baseGlyphRect, GlyphPadding padding)
        {
            using (BitmapLock bitmapLock = bmp.Lock(ImageLockMode.ReadWrite))
            {
                IntRect glyphRect = padding.ExtendRect(baseGlyphRect);

                float thickness = GetThickness(fontSize);

                // The map is indexed from the padded rectangle's top-left corner, so bitmap
                // coordinates are shifted by glyphRect.Left/Top when reading it.
                Fast2DArray<(int sqrDist, IntVector2D sourcePos)> distMap = new(glyphRect.Width, glyphRect.Height);
                InitDistMap(distMap, bitmapLock, glyphRect.Location);

                var maxSqrDist = thickness.Squared();
                for (int y = glyphRect.Top; y < glyphRect.Bottom; y++)
                    for (int x = glyphRect.Left; x < glyphRect.Right; x++)
                    {
                        var sourcePixel = bitmapLock[x, y];
                        // Fully opaque pixels are left as they are. Squared distances are
                        // compared, so no square root is taken for pixels outside the stroke.
                        if (sourcePixel.A < 255 && distMap[x - glyphRect.Left, y - glyphRect.Top] is (int sqrDist, _) && sqrDist < maxSqrDist)
                        {
                            var dist = Mathx.Sqrt((float)sqrDist);
                            // Intensity falls from 255 at the glyph edge to 0 at the thickness.
                            // With thickness 4, distance 2 and Falloff 1 this gives 0.5 * 255,
                            // which truncates to 127.
                            var lum = (byte)(Mathx.Pow(1 - dist / thickness, Falloff) * 255);
                            var color = Color with { A = (byte)(Color.A * lum / 255) };

                            if (sourcePixel.A > 0)
                            {
                                // For an edge pixel the glyph has partly covered, the glyph colour
                                // is weighted by its own alpha and the stroke colour by the
                                // remainder.
                                color.R = (byte)Mathx.Min(sourcePixel.A * sourcePixel.R / 255 + (255 - sourcePixel.A) * color.R / 255, 255);
                                color.G = (byte)Mathx.Min(sourcePixel.A * sourcePixel.G / 255 + (255 - sourcePixel.A) * color.G / 255, 255);
                                color.B = (byte)Mathx.Min(sourcePixel.A * sourcePixel.B / 255 + (255 - sourcePixel.A) * color.B / 255, 255);
                                // The alphas combine as in source-over: the stroke alpha plus the
                                // glyph's share of what is left.
                                color.A = (byte)Mathx.Min((255 - color.A) * sourcePixel.A / 255 + color.A, 255);
                            }

                            bitmapLock[x, y] = color;
                        }
                    }
            }
        }

        /// <summary>
        /// Every pixel with any alpha is a seed at distance 0 that points to itself, and all others
        /// start at int.MaxValue. Seeds spread through the queue, so each pixel ends with the
        /// squared distance to the seed it was reached from.
        /// </summary>
        private static void InitDistMap(Fast2DArray<(int sqrDist, IntVector2D sourcePos)> distMap, BitmapLock data, IntVector2D dataOffset)
        {
            using TempQueue<IntVector2D> queue = TempQueue<IntVector2D>.Alloc();

            for (int y = 0; y < distMap.Height; y++)
            {
                for (int x = 0; x < distMap.Width; x++)
                {
                    if (data[x + dataOffset.X, y + dataOffset.Y].A > 0)
                    {
                        IntVector2D edgePos = new IntVector2D(x, y);
                        distMap[x, y] = (0, edgePos);
                        queue.Enqueue(edgePos);
                    }
                    else
                    {
                        distMap[x, y] = (int.MaxValue, IntVector2D.Zero);
                    }
                }
            }

            while (queue.Count > 0)
            {
                IntVector2D targetedPoint = queue.Dequeue();
                (int sqrDist, IntVector2D sourcePos) = distMap[targetedPoint.X, targetedPoint.Y];
                // The 3x3 neighbourhood is clamped to the map, and its edges are inclusive for the
                // loops below.
                IntRect orbit = IntRect.FromEdges(Mathx.Max(targetedPoint.X - 1, 0), Mathx.Max(targetedPoint.Y - 1, 0), Mathx.Min(targetedPoint.X + 1, distMap.Width - 1), Mathx.Min(targetedPoint.Y + 1, distMap.Height - 1));

                for (int y = orbit.Top; y <= orbit.Bottom; y++)
                {
                    for (int x = orbit.Left; x <= orbit.Right; x++)
                    {
                        if (x != targetedPoint.X || y != targetedPoint.Y)
                        {
                            var (neighbourSqrDist, _) = distMap[x, y];
                            if (sqrDist < neighbourSqrDist)
                            {
                                int newSqrDist = (sourcePos.X - x).Squared() + (y - sourcePos.Y).Squared();
                                // A neighbour is rewritten only when its distance strictly drops,
                                // so every pixel is re-queued a bounded number of times and the
                                // loop ends.
                                if (newSqrDist < neighbourSqrDist)
                                {
                                    distMap[x, y] = (newSqrDist, sourcePos);
                                    queue.Enqueue(new IntVector2D(x, y));
                                }
                            }
                        }
                    }
                }
            }
        }

        private float GetThickness(int fontSize)
        {
            // With RelativeThickness 0.1, fontSize 20 and AbsoluteThickness 1, the thickness is 3.
            return RelativeThickness * fontSize + AbsoluteThickness;
        }
    }
}
