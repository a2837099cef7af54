/*
 * Incrementally adds images to a fixed texture whose free space persists between calls. Each add
 * runs AtlasUtil.AddAtlasRects against the shared free list, which writes placements straight into
 * the key-to-rect dictionary. The pixels of every placed image are then copied into the texture.
 * Lookups return pixel rects, or UV rects pulled inward by EdgeBleedProtection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;

namespace Halfling.Graphics.Atlasing
{
	public partial class DynamicTextureAtlas<TKey>
	{
		/// <summary>
		/// Holds the free space still available; AtlasUtil splits and merges it on every add.
		/// </summary>
		private readonly LinkedList<IntRect> _availableRects = new LinkedList<IntRect>();
		private readonly Dictionary<TKey, IntRect> _imageRects = new Dictionary<TKey, IntRect>();

		public IEnumerable<TKey> Keys => _imageRects.Keys;

		public int Count => _imageRects.Count;

		/// <param name="tex">The texture.  The texture's entire area will be marked as available (no need to call <see cref="AtlasUtil.AddAtlasRects{TKey}(IEnumerable{KeyValuePair{TKey, IntVector2D}}, bool, int, LinkedList{IntRect}, ICollection{KeyValuePair{TKey, IntRect}}, out IntVector2D)"/> on it).</param>
		public DynamicTextureAtlas(Texture tex, int padding)
		{
			if (tex == null) throw new ArgumentNullException(nameof(tex));

			Texture = tex;
			Padding = padding;
			EdgeBleedProtection = 0;

			// Free space starts at the origin with no inset, so images placed on the left or top
			// edge get no padding there. The region covers the texture's ActualSize.
			_availableRects.AddFirst(new IntRect(IntVector2D.Zero, Texture.ActualSize));
		}
		public DynamicTextureAtlas(GraphicsManager gfx, IntVector2D texSize, int padding, TextureSampleMode sampleMode = TextureSampleMode.Point, TextureUVMode uMode = TextureUVMode.Clamp, TextureUVMode vMode = TextureUVMode.Clamp, int mipLevels = 1, PerformanceMode perfMode = PerformanceMode.Static)
		{
			if (gfx == null) throw new ArgumentNullException(nameof(gfx));

			Texture = gfx.Textures.Create(texSize, mipLevels, sampleMode, uMode, vMode, perfMode);
			Padding = padding;
			EdgeBleedProtection = 0;

			_availableRects.AddFirst(new IntRect(IntVector2D.Zero, Texture.ActualSize));
		}

		public IntRect GetRect(TKey key) => _imageRects[key];
		/// <summary>
		/// The rect is pulled inward by EdgeBleedProtection on each side before conversion to UVs;
		/// with the default of 0 it is unchanged. A missing key throws, as the dictionary indexer
		/// does.
		/// </summary>
		public Rect GetUVRect(TKey key)
		{
			var intRect = (Rect) _imageRects[key];
			intRect = intRect.Inflate(-EdgeBleedProtection, -EdgeBleedProtection);
			return Texture.GetUVRect(intRect);
		}

		public bool TryGetRect(TKey key, out IntRect rect)
			=> _imageRects.TryGetValue(key, out rect);
		public bool TryGetUVRect(TKey key, out Rect uvRect)
		{
			if (_imageRects.TryGetValue(key, out var rect))
			{
				uvRect = Texture.GetUVRect(((Rect) rect).Inflate(-EdgeBleedProtection, -EdgeBleedProtection));
				return true;
			}
			else
			{
				uvRect = Rect.Zero;
				return false;
			}
		}

		public bool ContainsKey(TKey key) => _imageRects.ContainsKey(key);

		public bool AddImage(TKey key, TextureData sourceImage, IntRect sourceRect)
		{
			if (sourceImage == null) throw new ArgumentNullException(nameof(sourceImage));
			// The dictionary serves as the result collection, so a key that is already present
			// makes its Add throw. Padding goes on the right and bottom, and no power-of-two
			// rounding is applied.
			var result = AtlasUtil.AddAtlasRects(new[] {new KeyValuePair<TKey, IntVector2D>(key, sourceRect.Size)}, false, Padding, _availableRects, _imageRects, out _);
			// Pixels are copied only if the image was placed; a false result leaves the texture
			// unchanged.
			if (_imageRects.TryGetValue(key, out var rect))
			{
				Texture.CopyFrom(sourceImage, sourceRect, rect.Location);
			}
			return result;
		}

		public bool AddImage(TKey key, TextureData sourceImage)
		{
			if (sourceImage == null) throw new ArgumentNullException(nameof(sourceImage));
			var result = AtlasUtil.AddAtlasRects(new[] {new KeyValuePair<TKey, IntVector2D>(key, sourceImage.PixelSize)}, false, Padding, _availableRects, _imageRects, out _);
			if (_imageRects.TryGetValue(key, out var rect))
			{
				Texture.CopyFrom(sourceImage, new IntRect(IntVector2D.Zero, sourceImage.PixelSize), rect.Location);
			}
			return result;
		}

		public bool AddImages(IDictionary<TKey, (TextureData, IntRect)> sourceImages)
		{
			if (sourceImages == null) throw new ArgumentNullException(nameof(sourceImages));
			// Images are placed largest first. If one fails, those placed before it stay in the
			// atlas and are still copied, while the method returns false.
			var result = AtlasUtil.AddAtlasRects(sourceImages.Select(s=> new KeyValuePair<TKey, IntVector2D>(s.Key, s.Value.Item2.Size)), false, Padding, _availableRects, _imageRects, out _);
			foreach (var (k, (d, r)) in sourceImages)
			{
				if (_imageRects.TryGetValue(k, out var rect)) Texture.CopyFrom(d, r, rect.Location);
			}
			return result;
		}

		public bool AddImages(IDictionary<TKey, TextureData> sourceImages)
		{
			if (sourceImages == null) throw new ArgumentNullException(nameof(sourceImages));
			var result = AtlasUtil.AddAtlasRects(sourceImages.Select(s=> new KeyValuePair<TKey, IntVector2D>(s.Key, s.Value.PixelSize)), false, Padding, _availableRects, _imageRects, out _);
			foreach (var (k, d) in sourceImages)
			{
				if (_imageRects.TryGetValue(k, out var rect)) Texture.CopyFrom(d, new IntRect(IntVector2D.Zero, d.PixelSize), rect.Location);
			}
			return result;
		}
	}
}
