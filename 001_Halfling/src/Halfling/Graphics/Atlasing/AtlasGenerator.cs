/*
 * Packs a set of texture images into one atlas. AtlasUtil.ComputeAtlasRects fills resultRects with
 * each image's placement and reports the atlas size. Each image's pixels are then copied to its
 * spot in a new B8G8R8A8 TextureData, and post-processing runs on the result. CreateAtlasTexture
 * turns that data into a texture, and a null return means the images did not all fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Geometry.Faceted;

namespace Halfling.Graphics.Atlasing
{
	public static class AtlasGenerator
	{
		public static Texture CreateAtlasTexture(IEnumerable<TextureData> textureDatas, IntVector2D maxSize, int padding, ICollection<KeyValuePair<TextureData, IntRect>> resultRects, PostProcessParams postProcessParams, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uMode = TextureUVMode.Clamp, TextureUVMode vMode = TextureUVMode.Clamp, PerformanceMode perfMode = PerformanceMode.Immutable)
		{
			// Power-of-two rounding follows the device capabilities, and the intermediate data is
			// disposed once the texture has been created from it.
			using (var data = CreateAtlasTextureData(textureDatas, maxSize, App.Graphics.Capabilities.RequiresPowerOf2Textures, padding, resultRects, postProcessParams))
			{
				return data == null ? null : App.Graphics.Textures.Create(data, sampleMode, uMode, vMode, perfMode);
			}
		}

		public static TextureData CreateAtlasTextureData(IEnumerable<TextureData> textureDatas, IntVector2D maxSize, bool powerOf2, int padding, ICollection<KeyValuePair<TextureData, IntRect>> resultRects, PostProcessParams postProcessParams)
		{
			if (textureDatas == null) throw new ArgumentNullException(nameof(textureDatas));
			if (resultRects == null) throw new ArgumentNullException(nameof(resultRects));
			// The collection must start empty because every entry in it is copied into the atlas
			// afterward.
			if (resultRects.Count > 0) throw new ArgumentException("The specified resultRects collection must not contain any initial items.", nameof(resultRects));

			var sizes = textureDatas.Select(t => new KeyValuePair<TextureData, IntVector2D>(t, t.PixelSize));

			if (AtlasUtil.ComputeAtlasRects(sizes, maxSize, powerOf2, padding, resultRects, out var resultSize))
			{
				var resultData = TextureData.CreateEmpty(resultSize, textureFormat: TextureFormat.B8G8R8A8);

				foreach (var (s, r) in resultRects)
				{
					s.CopyTo(new IntRect(IntVector2D.Zero, r.Size), resultData, r.Location);
				}

				resultData.ApplyPostprocessParams(postProcessParams);

				return resultData;
			}
			else
				return null;
		}
	}
}
