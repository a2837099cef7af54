using Halfling.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Graphics.Atlasing
{
    /// <summary>
    /// Generates texture atlasses from a given set of textures.
    /// </summary>
    public static class AtlasGenerator
    {
        /// <summary>
        /// Creates a new texture atlas given an array of textures to split
        /// the texture into.
        /// </summary>
        /// <param name="textureDatas">All texture datas to include in the atlas.</param>
        /// <param name="maxSize">Maximum size of the created atlas texture.</param>
        /// <param name="padding">Amount of padding to have between each atlas entry.</param>
        /// <param name="resultRects">Collection of key value pair results that map each texture data to an atlased rect.</param>
        /// <param name="postProcessParams">Postprocessing params to apply. This uses the same post process semantics as <see cref="TextureGenerator"/>.</param>
        /// <param name="sampleMode">Sampler mode for the returned texture.</param>
        /// <param name="uMode">U UV mode for the returned texture.</param>
        /// <param name="vMode">V UV mode for the returned texture.</param>
        /// <param name="perfMode">Performance mode for the returned texture.</param>
        /// <returns>A texture atlas, or null if the specified textures to not fit into an area of <paramref name="maxSize"/>.</returns>
        public static Texture CreateAtlasTexture(IEnumerable<TextureData> textureDatas, IntVector2D maxSize, int padding, ICollection<System.Collections.Generic.KeyValuePair<TextureData, IntRect>> resultRects, PostProcessParams postProcessParams, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uMode = TextureUVMode.Clamp, TextureUVMode vMode = TextureUVMode.Clamp, PerformanceMode perfMode = PerformanceMode.Immutable)
        {
            using (var colorByteAtlas = CreateAtlasTextureData(textureDatas, maxSize, App.Graphics.Capabilities.RequiresPowerOf2Textures, padding, resultRects, postProcessParams))
            {
                if (colorByteAtlas == null)
                    return null;

                return App.Graphics.Textures.Create(colorByteAtlas, sampleMode, uMode, vMode, perfMode);
            }
        }

        /// <summary>
        /// Creates a new texture atlas and returns only the atlas data, not the actual texture.
        /// </summary>
        /// <param name="textureDatas">All texture datas to include in the atlas.</param>
        /// <param name="maxSize">Maximum size of the created atlas texture.</param>
        /// <param name="powerOf2">Whether the returned atlas must have power of 2 size.</param>
        /// <param name="padding">Amount of padding to have between each atlas entry.</param>
        /// <param name="resultRects">Collection of key value pair results that map each texture data to an atlased rect.</param>
        /// <param name="postProcessParams">Postprocessing params to apply. This uses the same post process semantics as <see cref="TextureGenerator"/>.</param>
        /// <returns>A texture atlas, or null if the specified textures to not fit into an area of <paramref name="maxSize"/>.</returns>
        public static TextureData CreateAtlasTextureData(IEnumerable<TextureData> textureDatas, IntVector2D maxSize, bool powerOf2, int padding, ICollection<System.Collections.Generic.KeyValuePair<TextureData, IntRect>> resultRects, PostProcessParams postProcessParams)
        {
            if (textureDatas == null)
                throw new ArgumentNullException(nameof(textureDatas));

            if (resultRects == null)
                throw new ArgumentNullException(nameof(resultRects));

            if (resultRects.Count > 0)
                throw new ArgumentException($"The specified {nameof(resultRects)} collection must not contain any initial items.", nameof(resultRects));
            
            var sizes = textureDatas.Select(t => new KeyValuePair<TextureData, IntVector2D>(t, t.PixelSize));

            if (AtlasUtil.ComputeAtlasRects(sizes, maxSize, powerOf2, padding, resultRects, out IntVector2D resultSize))
            {
                var atlas = TextureData.CreateEmpty(resultSize, 1, TextureFormat.B8G8R8A8);
                foreach (var (texData, rect) in resultRects)
                {
                    var sourceRect = new IntRect(IntVector2D.Zero, rect.Size);
                    texData.CopyTo(sourceRect, atlas, rect.Location, 0, 0);
                }
                atlas.ApplyPostprocessParams(postProcessParams);

                return atlas;
            }

            return null;
        }
    }
}
