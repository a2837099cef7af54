/*
 * Packs a set of textures or bitmaps into one larger image. Each method pairs every source with
 * its size and passes the pairs to AtlasUtil.ComputeAtlasRects, which places each source. It then
 * creates an image of the reported atlas size and copies every source pixel by pixel to its placed
 * offset. Both methods return null when the sizes cannot all be packed within maxSize.
 */
using Halfling.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Halfling.Graphics.Atlasing
{
    public static class AtlasGenerator
    {
        /// <summary>
        /// Texture atlases are always packed with power-of-two sizing, while CreateAtlasBitmap lets
        /// the caller choose; sampleMode and mipLevels are passed only to the created atlas
        /// texture.
        /// </summary>
        public static Texture CreateAtlasTexture(IEnumerable<Texture> textures, IntVector2D maxSize, int padding, ICollection<KeyValuePair<Texture, IntRect>> resultRects, TextureSampleMode sampleMode = TextureSampleMode.Linear, int mipLevels = 0)
        {
            if (textures == null)
                throw new ArgumentNullException(nameof(textures));
            if (resultRects == null)
                throw new ArgumentNullException(nameof(resultRects));
            // resultRects must start empty because it is filled in packing order and then walked
            // to copy pixels. When packing fails, it can still hold the entries placed before
            // packing stopped.
            if (resultRects.Count > 0)
                throw new ArgumentException($"The specified {nameof(resultRects)} collection must not contain any initial items.", nameof(resultRects));

            IntVector2D atlasSize;
            IEnumerable<KeyValuePair<Texture, IntVector2D>> sizes = textures.Select(t => new KeyValuePair<Texture, IntVector2D>(t, t.SourceSize));
            if (AtlasUtil.ComputeAtlasRects(sizes, maxSize, true, padding, resultRects, out atlasSize))
            {
                Texture atlas = App.Renderer.CreateTexture(atlasSize, sampleMode, mipLevels);
                foreach (var kvp in resultRects)
                {
                    Texture srcTex = kvp.Key;
                    IntRect rect = kvp.Value;

                    // The copy reads source pixels from (0,0) across the placed rect's width and
                    // height, so the rect's size is what bounds the copied area.
                    for (int x = 0; x < rect.Width; x++)
                        for (int y = 0; y < rect.Height; y++)
                        {
                            Color srcC = srcTex[x, y, 0];
                            atlas[x + rect.X, y + rect.Y, 0] = srcC;
                        }
                }
                atlas.Apply(true);

                return atlas;
            }

            return null;
        }

        public static Bitmap CreateAtlasBitmap(IEnumerable<Bitmap> bitmaps, IntVector2D maxSize, bool powerOf2, int padding, ICollection<KeyValuePair<Bitmap, IntRect>> resultRects)
        {
            if (bitmaps == null)
                throw new ArgumentNullException(nameof(bitmaps));
            if (resultRects == null)
                throw new ArgumentNullException(nameof(resultRects));
            if (resultRects.Count > 0)
                throw new ArgumentException($"The specified {nameof(resultRects)} collection must not contain any initial items.", nameof(resultRects));

            IntVector2D atlasSize;
            IEnumerable<KeyValuePair<Bitmap, IntVector2D>> sizes = bitmaps.Select(bmp => new KeyValuePair<Bitmap, IntVector2D>(bmp, (IntVector2D)bmp.Size));
            if (AtlasUtil.ComputeAtlasRects(sizes, maxSize, powerOf2, padding, resultRects, out atlasSize))
            {
                // Only the placed rects are written; the rest of the new bitmap keeps its initial
                // pixels. GetPixel and SetPixel handle one pixel per call, so the cost grows with
                // the total source area.
                Bitmap atlas = new Bitmap(atlasSize.X, atlasSize.Y);
                foreach (var kvp in resultRects)
                {
                    Bitmap srcBmp = kvp.Key;
                    IntRect rect = kvp.Value;

                    for (int x = 0; x < rect.Width; x++)
                        for (int y = 0; y < rect.Height; y++)
                        {
                            Color color = srcBmp.GetPixel(x, y);
                            atlas.SetPixel(x + rect.X, y + rect.Y, color);
                        }
                }

                return atlas;
            }

            return null;
        }
    }
}
