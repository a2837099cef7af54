/*
 * Draws an outline around a glyph already rendered into a bitmap. GetExtraGlyphPadding reserves
 * ceil(thickness) pixels on every side. ApplyEffect then locks the bitmap and seeds a distance map
 * from the padded rectangle with InitDistMap. It refines that map with repeated ExpandDistmap
 * passes, then paints each pixel that is not fully opaque and lies within the thickness using the
 * effect colour. Both methods use GetThickness, so the padding always matches the stroke width.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using Halfling.FloatMath;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Performance;
using Halfling.Serialization;
using Halfling.Collections;

namespace Halfling.Graphics.Text
{
    [SerializeContent(Explicit = true)]
    [SerialDerivedType(TypeName = "OuterStroke")]
    partial class OuterStrokeFontEffect : Halfling.Graphics.Text.IFontEffect
    {
        void Halfling.Graphics.Text.IFontEffect.GetExtraGlyphPadding(int fontSize, out GlyphPadding padding)
        {
            // Rounding up makes a fractional width still fit. For example, a thickness of 2.3
            // reserves 3 pixels.
            int resultThickness = (int)Math.Ceiling(GetThickness(fontSize));
            padding = new GlyphPadding(resultThickness);
        }
        void Halfling.Graphics.Text.IFontEffect.ApplyEffect(Bitmap bmp, int fontSize, IntRect baseGlyphRect, GlyphPadding padding)
        {
            using (var data = bmp.Lock(ImageLockMode.ReadWrite))
            {
                // The distance map covers only this padded rectangle and is indexed relative to
                // its top-left corner, which is why the lookup below subtracts Left and Top.
                var glyphRect = padding.ExtendRect(baseGlyphRect);
                var thickness = GetThickness(fontSize);
                int expandAmount = (int)Math.Ceiling(thickness);
                //this isn't an amazingly efficient way to do this
                var distMap = new Fast2DArray<DistLoc>(glyphRect.Width, glyphRect.Height);
                InitDistMap(distMap, data, glyphRect.Location);
                // Each pass carries the nearest glyph location at least one pixel further through
                // the 3x3 neighbourhood, so ceil(thickness) passes reach every pixel the stroke
                // can cover.
                for (int i = 0; i < expandAmount; i++)
                    ExpandDistmap(distMap);

                var sqrThickness = thickness.Squared();
                for (int y = glyphRect.Top; y < glyphRect.Bottom; y++)
                {
                    for (int x = glyphRect.Left; x < glyphRect.Right; x++)
                    {
                        var color = data[x, y];
                        // Fully opaque pixels are glyph interior and are left untouched.
                        if (color.A < 255)
                        {
                            DistLoc distLoc = distMap[x - glyphRect.Left, y - glyphRect.Top];
                            float sqrDist;
                            // Pixels no pass reached keep int.MaxValue and fail this test.
                            if((sqrDist = distLoc.SqrDist) < sqrThickness)
                            {
                                var dist = Mathx.Sqrt(sqrDist);
                                // With thickness 4, distance 2 and Falloff 1, alpha is (1 - 0.5) *
                                // 255 = 127.
                                var alpha = (byte)(Mathx.Pow(1 - (dist / thickness), Falloff) * 255);
                                var resultColor = this.Color;
                                resultColor.A = (byte)(resultColor.A * alpha / 255);
                                // Partly covered edge pixels keep their glyph colour layered over
                                // the stroke, weighted by the glyph's alpha.
                                if (color.A > 0)
                                {
                                    resultColor.R = (byte)Mathx.Min((color.A * color.R / 255) + (255 - color.A) * resultColor.R / 255, 255);
                                    resultColor.G = (byte)Mathx.Min((color.A * color.G / 255) + (255 - color.A) * resultColor.G / 255, 255);
                                    resultColor.B = (byte)Mathx.Min((color.A * color.B / 255) + (255 - color.A) * resultColor.B / 255, 255);
                                    // The combined alpha is the stroke's alpha plus the glyph's
                                    // alpha times the stroke's remaining transparency.
                                    resultColor.A = (byte)Mathx.Min((255 - resultColor.A) * color.A / 255 + resultColor.A, 255);
                                }
                                data[x, y] = resultColor;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any pixel with nonzero alpha becomes a seed at distance 0 that points to itself. Every
        /// other pixel starts unreached at int.MaxValue.
        /// </summary>
        static void InitDistMap(Fast2DArray<DistLoc> distMap, BitmapLock data, IntVector2D dataOffset)
        {
            for (int y = 0; y < distMap.Height; y++)
            {
                for (int x = 0; x < distMap.Width; x++)
                {
                    var color = data[x + dataOffset.X, y + dataOffset.Y];
                    if (color.A > 0)
                        distMap[x, y] = new DistLoc(0, new IntVector2D(x, y));
                    else
                        distMap[x, y] = new DistLoc(int.MaxValue, IntVector2D.Zero);
                }
            }
        }
        /// <summary>
        /// Each cell adopts a neighbour's nearest seed if the squared Euclidean distance from this
        /// cell to that seed is smaller. The map is updated in place, so changes made earlier in a
        /// pass are seen later in the same pass.
        /// </summary>
        static void ExpandDistmap(Fast2DArray<DistLoc> distMap)
        {
            for (int y = 0; y < distMap.Height; y++)
            {
                for (int x = 0; x < distMap.Width; x++)
                {
                    var pixels = IntRect.FromEdges(
                        Mathx.Max(x - 1, 0),
                        Mathx.Max(y - 1, 0),
                        Mathx.Min(x + 1, distMap.Width - 1),
                        Mathx.Min(y + 1, distMap.Height - 1));
                    var val = distMap[x, y];
                    for (int y2 = pixels.Top; y2 <= pixels.Bottom; y2++)
                    {
                        for (int x2 = pixels.Left; x2 <= pixels.Right; x2++)
                        {
                            if (x2 == x && y2 == y)
                                continue;
                            var valSqrDist = val.SqrDist;
                            var valInfo = distMap[x2, y2];
                            var valInfoSqrDist = valInfo.SqrDist;
                            if (valInfoSqrDist < valSqrDist)
                            {
                                // For the cell (5,3) and the seed (2,1), this gives 9 + 4 = 13.
                                var thisSqrDist = (x - valInfo.Loc.X).Squared() + (y - valInfo.Loc.Y).Squared();
                                if (thisSqrDist < valSqrDist)
                                    distMap[x, y] = val = new DistLoc(thisSqrDist, valInfo.Loc);
                            }
                        }
                    }
                }
            }
        }
        float GetThickness(int fontSize)
        {
            // For example, RelativeThickness 0.1, font size 20 and AbsoluteThickness 1 give a
            // thickness of 3.
            return RelativeThickness * fontSize + AbsoluteThickness;
        }
        partial struct DistLoc
        {
            public DistLoc(int sqrDist, IntVector2D loc)
            {
                this.SqrDist = sqrDist;
                this.Loc = loc;
            }
        }
    }
}
