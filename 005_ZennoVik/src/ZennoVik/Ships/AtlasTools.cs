using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Atlasing;
using Halfling.Logging;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships
{
	/// <summary>
	/// Builds texture atlases from <see cref="AtlasSprite"/>s at load time: each distinct sprite image (all its
	/// animation frames side by side) gets a place in one texture, and each sprite learns its UV rect there.
	/// </summary>
	internal static class AtlasTools
	{
		/// <summary>
		/// Shrinks each sprite's UV rect by this many pixels so that neighbours do not bleed in.
		/// </summary>
		private const float SOURCE_DEFLATE_PIXELS = 0.01f;

		/// <summary>
		/// Builds the atlas texture of the sprites and sets their <see cref="AtlasSprite.UVRect"/> and
		/// <see cref="AtlasSprite.HorizontalUVOffsetPerFrame"/>. Sprites without image files are left out.
		/// </summary>
		/// <returns>The atlas texture, or null when no sprite has an image.</returns>
		public static Texture BuildAtlas(IEnumerable<AtlasSprite> sprites, AtlasTextureParams textureParams)
		{
			if (sprites == null) throw new ArgumentNullException(nameof(sprites));
			if (textureParams == null) textureParams = new AtlasTextureParams();

			// One bitmap per distinct set of files; several sprites may share it.
			var bitmapsByFiles = new Dictionary<string, Bitmap>();
			var spritesByBitmap = new Dictionary<Bitmap, List<AtlasSprite>>();
			foreach (AtlasSprite sprite in sprites)
			{
				if (sprite == null || sprite.FrameCount == 0) continue;
				string key = sprite.GetCombinedPaths();
				Bitmap bitmap;
				if (!bitmapsByFiles.TryGetValue(key, out bitmap))
				{
					bitmap = sprite.CreateAnimationBitmap();
					bitmapsByFiles.Add(key, bitmap);
					spritesByBitmap.Add(bitmap, new List<AtlasSprite>());
				}
				if (!spritesByBitmap[bitmap].Contains(sprite)) spritesByBitmap[bitmap].Add(sprite);
			}
			if (spritesByBitmap.Count == 0) return null;

			try
			{
				var placements = new List<KeyValuePair<Bitmap, IntRect>>();
				Texture texture = AtlasGenerator.CreateAtlasTexture(
					spritesByBitmap.Keys, textureParams.MaxSize, true, textureParams.Padding, placements,
					textureParams.SampleMode, textureParams.UVMode, textureParams.MipLevels, default(IntColor),
					textureParams.FixTransparentColors, textureParams.PreMultiplyByAlpha);
				if (texture == null)
				{
					throw new InvalidOperationException(
						$"Could not build an atlas of {spritesByBitmap.Count} images within {textureParams.MaxSize} pixels.");
				}

				foreach (var placement in placements)
				{
					foreach (AtlasSprite sprite in spritesByBitmap[placement.Key])
					{
						Rect frameRect = placement.Value;
						frameRect.Width = frameRect.Width / sprite.FrameCount;
						sprite.HorizontalUVOffsetPerFrame = texture.GetUVRect(frameRect).Width;
						sprite.UVRect = texture.GetUVRect(frameRect.Inflate(-SOURCE_DEFLATE_PIXELS, -SOURCE_DEFLATE_PIXELS));
					}
				}

				Logger.Log($"Built an atlas of {spritesByBitmap.Count} images.");
				return texture;
			}
			finally
			{
				foreach (Bitmap bitmap in spritesByBitmap.Keys) bitmap.Dispose();
			}
		}
	}
}
