namespace Halfling.Graphics.Atlasing
{
    using Halfling.Geometry;
    using Halfling.Performance;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using static Halfling.Graphics.Atlasing.AtlasUtil;
    using static GlobalExtensions;

    /// <summary>
    /// Provides tools to create an atlas from a set of textures/bitmaps.
    /// </summary>
    public static class AtlasGenerator
    {
        /// <summary>
        /// Arranges a set of given textures as large as possible within the specified maximum atlas size.
        /// </summary>
        /// <param name="textures">The textures to be arranged.</param>
        /// <param name="maxSize">The maximum allowed size for the atlas, in pixels.</param>
        /// <param name="padding">The amount of padding to add around each cell in the atlas.</param>
        /// <param name="resultRects">The resulting cell rectangle of each bitmap in the atlas, in pixels.</param>
        /// <remarks>The resulting atlas shall not be larger than the specified size, it may be smaller or null.</remarks>
        /// <returns>The resulting atlas texture, or null if an atlas could not be computed from the set of textures.</returns>
        public static Texture CreateAtlasTexture(
            IEnumerable<Texture> textures,
            IntVector2D maxSize,
            int padding,
            ICollection<KeyValuePair<Texture, IntRect>> resultRects,
            TextureSampleMode sampleMode = TextureSampleMode.Linear,
            TextureUVMode uvMode = TextureUVMode.Clamp,
            int mipLevels = 0,
            IntColor colorKey = default(IntColor),
            bool fixTransparentColors = false,
            bool preMultiplyByAlpha = false,
            PerformanceMode perfMode = PerformanceMode.Immutable)
        {
            if (textures == null)
                throw new ArgumentNullException(nameof(textures));

            if (resultRects == null)
                throw new ArgumentNullException(nameof(resultRects));
            else if (resultRects.Count > 0)
                throw new ArgumentException($"The specified {nameof(resultRects)} collection must not contain any initial items.", nameof(resultRects));

            var sortedTextures = from t in textures
                                 select new KeyValuePair<Texture, IntVector2D>(t, t.SourceSize);

            if (ComputeAtlasRects(
                sortedTextures,
                maxSize,
                true,
                padding,
                resultRects,
                out var atlasSize))
            {
                var result = new Fast2DArray<IntColor>(
                    atlasSize.X,
                    atlasSize.Y);

                foreach (var (key, rect) in resultRects)
                {
                    var t = key;
                    var r = rect;

                    for (var x = 0; x < r.Width; x++)
                        for (var y = 0; y < r.Height; y++)
                            result[x + r.X, y + r.Y] = t[x, y, 0];
                }

                return App.Graphics.Textures.Create(
                    result,
                    sampleMode,
                    uvMode,
                    mipLevels,
                    colorKey,
                    fixTransparentColors,
                    preMultiplyByAlpha,
                    perfMode);
            }

            return null;
        }

        /// <summary>
        /// Arranges a set of given bitmaps as large as possible within the specified maximum atlas size.
        /// </summary>
        /// <param name="bitmaps">The bitmaps to be arranged.</param>
        /// <param name="maxSize">The maximum allowed size for the atlas, in pixels.</param>
        /// <param name="powerOf2">Indicates whether the result atlas' size should be rounded the next power of 2.</param>
        /// <param name="padding">The amount of padding to add around each cell in the atlas.</param>
        /// <param name="resultRects">The resulting cell rectangle of each bitmap in the atlas, in pixels.</param>
        /// <remarks>The resulting atlas shall not be larger than the specified size, it may be smaller or null.</remarks>
        /// <returns>The resulting atlas texture, or null if an atlas could not be computed from the set of textures.</returns>
        public static Texture CreateAtlasTexture(
            IEnumerable<Bitmap> bitmaps,
            IntVector2D maxSize,
            bool powerOf2,
            int padding,
            ICollection<KeyValuePair<Bitmap, IntRect>> resultRects,
            TextureSampleMode sampleMode = TextureSampleMode.Linear,
            TextureUVMode uvMode = TextureUVMode.Clamp,
            int mipLevels = 0,
            IntColor colorKey = default(IntColor),
            bool fixTransparentColors = false,
            bool preMultiplyByAlpha = false,
            PerformanceMode perfMode = PerformanceMode.Immutable)
        {
            if (bitmaps == null)
                throw new ArgumentNullException(nameof(bitmaps));

            if (resultRects == null)
                throw new ArgumentNullException(nameof(resultRects));
            else if (resultRects.Count > 0)
                throw new ArgumentException($"The specified {nameof(resultRects)} collection must not contain any initial items.", nameof(resultRects));

            var sortedBitmaps = from bmp in bitmaps
                                select new KeyValuePair<Bitmap, IntVector2D>(bmp, (IntVector2D)bmp.Size);

            if (ComputeAtlasRects(
                sortedBitmaps,
                maxSize,
                powerOf2,
                padding,
                resultRects,
                out var atlasSize))
            {
                var result = new Fast2DArray<IntColor>(
                    atlasSize.X,
                    atlasSize.Y);

                foreach (var (key, rect) in resultRects)
                {
                    var b = key;
                    var r = rect;

                    using (var bl = b.Lock(ImageLockMode.ReadOnly))
                    {
                        for (var x = 0; x < r.Width; x++)
                            for (var y = 0; y < r.Height; y++)
                                result[x + r.X, y + r.Y] = bl[x, y];
                    }
                }

                return App.Graphics.Textures.Create(
                    result,
                    sampleMode,
                    uvMode,
                    mipLevels,
                    colorKey,
                    fixTransparentColors,
                    preMultiplyByAlpha,
                    perfMode);
            }

            return null;
        }

        /// <summary>
        /// Arranges a set of given bitmaps as large as possible within the specified maximum atlas size.
        /// </summary>
        /// <param name="bitmaps">The bitmaps to be arranged.</param>
        /// <param name="maxSize">The maximum allowed size for the atlas, in pixels.</param>
        /// <param name="padding">The amount of padding to add around each cell in the atlas.</param>
        /// <param name="resultRects">The resulting cell rectangle of each bitmap in the atlas, in pixels.</param>
        /// <remarks>The resulting atlas shall not be larger than the specified size, it may be smaller or null.</remarks>
        /// <returns>A resulting bitmap atlas, or null if an atlas could not be computed from the set of bitmaps.</returns>
        public static Bitmap CreateAtlasBitmap(
            IEnumerable<Bitmap> bitmaps,
            IntVector2D maxSize,
            bool powerOf2,
            int padding,
            ICollection<KeyValuePair<Bitmap, IntRect>> resultRects)
        {
            if (bitmaps == null)
                throw new ArgumentNullException(nameof(bitmaps));

            if (resultRects == null)
                throw new ArgumentNullException(nameof(resultRects));
            else if (resultRects.Count > 0)
                throw new ArgumentException($"The specified {nameof(resultRects)} collection must not contain any initial items.", nameof(resultRects));

            var sortedBitmaps = from bmp in bitmaps
                                select new KeyValuePair<Bitmap, IntVector2D>(bmp, (IntVector2D)bmp.Size);

            if (ComputeAtlasRects(
                sortedBitmaps,
                maxSize,
                powerOf2,
                padding,
                resultRects,
                out var atlasSize))
            {
                var result = new Bitmap(
                    atlasSize.X,
                    atlasSize.Y);

                using (var bl = result.Lock(ImageLockMode.WriteOnly))
                {
                    foreach (var (key, rect) in resultRects)
                    {
                        var b = key;
                        var r = rect;

                        using (var blb = b.Lock(ImageLockMode.ReadOnly))
                            blb.CopyTo(
                                new IntRect(
                                    0,
                                    0,
                                    r.Width,
                                    r.Height),
                                bl,
                                r.Location);
                    }
                }

                return result;
            }

            return null;
        }
    }
}
