/*
 * Packs separate images into one shared texture at runtime and keeps a map from each key to the
 * pixel rect it was given. Each AddImage or AddImages overload turns its input into key and size
 * pairs and hands them to AtlasUtil.AddAtlasRects, together with the free-space list and the
 * key-to-rect map. After that call it copies pixels into the rect now stored for each key it was
 * given. The free-space list starts as one rect covering the whole texture, and the same two
 * collections are reused by every later add, so placement depends on the earlier calls. Lookups
 * return either the stored pixel rect or that rect turned into texture UV coordinates, shrunk by
 * EdgeBleedProtection.
 */
using Halfling.Collections;
using Halfling.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Halfling.Graphics.Atlasing {
    public class DynamicTextureAtlas<TKey> {
        /// <summary>
        /// Free regions of the texture that can still be handed out. Each constructor seeds it with
        /// a single rect from the origin spanning Texture.ActualSize. The same list instance is
        /// passed to every AtlasUtil call, so each add starts from whatever the previous adds left.
        /// </summary>
        private readonly LinkedList<IntRect> _availableRects = new LinkedList<IntRect>();
        /// <summary>
        /// Placed pixel rect for each key. Keys, Count and the lookup methods read it, and the add
        /// methods check it after AtlasUtil returns to decide which images get copied.
        /// </summary>
        private readonly Dictionary<TKey, IntRect> _imageRects = new Dictionary<TKey, IntRect>();

        public Texture Texture { get; }
        public int Padding { get; }
        public IEnumerable<TKey> Keys { get { return _imageRects.Keys; } }
        public int Count { get { return _imageRects.Count; } }

        /// <summary>
        /// Passed negated to Rect.Inflate before UV conversion. It defaults to 0, which leaves the
        /// rect unchanged.
        /// </summary>
        public float EdgeBleedProtection { get; set; }

        public DynamicTextureAtlas(Texture tex, int padding) {
            if( tex == null ) throw new ArgumentNullException("tex");

            Texture = tex;
            Padding = padding;
            EdgeBleedProtection = 0;

            // The free space is sized by ActualSize rather than by a source size, so placement can
            // use the whole allocated texture.
            _availableRects.AddFirst(new IntRect(IntVector2D.Zero, Texture.ActualSize));
        }

        /// <summary>
        /// Creates its own texture of texSize through the renderer. It uses point sampling and one
        /// mip level unless the caller passes other values.
        /// </summary>
        public DynamicTextureAtlas(Renderer ren, IntVector2D texSize, int padding,
                                   TextureSampleMode sampleMode = TextureSampleMode.Point, int mipLevels = 1) {
            if( ren == null ) throw new ArgumentNullException("ren");

            Texture = ren.CreateTexture(texSize, sampleMode, mipLevels);
            Padding = padding;
            EdgeBleedProtection = 0;

            _availableRects.AddFirst(new IntRect(IntVector2D.Zero, Texture.ActualSize));
        }

        /// <summary>
        /// Uses the Dictionary indexer, so an unknown key throws KeyNotFoundException. TryGetRect
        /// is the non-throwing form.
        /// </summary>
        public IntRect GetRect(TKey key) {
            return _imageRects[key];
        }

        /// <summary>
        /// Converts the integer rect to a float Rect, inflates it by the negated protection amount,
        /// and then lets the texture map those pixel coordinates to UV space.
        /// </summary>
        public Rect GetUVRect(TKey key) {
            var rect = (Rect)_imageRects[key];
            rect = rect.Inflate(-EdgeBleedProtection, -EdgeBleedProtection);
            return Texture.GetUVRect(rect);
        }

        public bool TryGetRect(TKey key, out IntRect rect) {
            return _imageRects.TryGetValue(key, out rect);
        }

        public bool TryGetUVRect(TKey key, out Rect uvRect) {
            IntRect rect;

            if( _imageRects.TryGetValue(key, out rect) ) {
                uvRect = Texture.GetUVRect(((Rect)rect).Inflate(-EdgeBleedProtection, -EdgeBleedProtection));
                return true;
            }

            // On a miss the out value is Rect.Zero and the method returns false.
            uvRect   = Rect.Zero;
            return false;
        }

        public bool ContainsKey(TKey key) {
            return _imageRects.ContainsKey(key);
        }

        /// <summary>
        /// Wraps the one key and the size of sourceRect in a one-element sequence, so a single add
        /// goes through the same AtlasUtil path as a batch add. The method returns AtlasUtil's
        /// result unchanged, and AtlasUtil's out value is discarded.
        /// </summary>
        public bool AddImage(TKey key, Texture sourceImage, IntRect sourceRect) {
            if( sourceImage == null ) throw new ArgumentNullException("sourceImage");

            var ret = AtlasUtil.AddAtlasRects(
                new SingleEnumerable<KeyValuePair<TKey, IntVector2D>>(
                    new KeyValuePair<TKey, IntVector2D>(key, sourceRect.Size)
                ),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            // Pixels are copied only if the key has a rect after placement. The region at
            // sourceRect is written starting at that rect's top-left corner.
            if( _imageRects.TryGetValue(key, out var newRect) )
                CopyImage(sourceImage, sourceRect, newRect.Location);

            return ret;
        }

        /// <summary>
        /// Sizes the request by SourceSize, the same size the matching CopyImage overload copies.
        /// </summary>
        public bool AddImage(TKey key, Texture sourceImage) {
            if( sourceImage == null ) throw new ArgumentNullException("sourceImage");

            var ret = AtlasUtil.AddAtlasRects(
                new SingleEnumerable<KeyValuePair<TKey, IntVector2D>>(
                    new KeyValuePair<TKey, IntVector2D>(key, sourceImage.SourceSize)
                ),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            if( _imageRects.TryGetValue(key, out var newRect) )
                CopyImage(sourceImage, newRect.Location);

            return ret;
        }

        /// <summary>
        /// The Select is lazy, so sizes are read only while AtlasUtil enumerates it. A second pass
        /// over the same dictionary then copies each entry that has a rect.
        /// </summary>
        public bool AddImages(IDictionary<TKey, Pair<Texture, IntRect>> sourceImages) {
            if( sourceImages == null ) throw new ArgumentNullException("sourceImages");

            var ret = AtlasUtil.AddAtlasRects(
                sourceImages.Select(s => {
                    var key = s.Key;
                    var pair = s.Value;
                    return new KeyValuePair<TKey, IntVector2D>(key, pair.Second.Size);
                }),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            foreach( var entry in sourceImages ) {
                if( _imageRects.TryGetValue(entry.Key, out var newRect) )
                    CopyImage(entry.Value.First, entry.Value.Second, newRect.Location);
            }

            return ret;
        }

        /// <summary>
        /// Same two-pass flow as above, with each whole texture sized by SourceSize.
        /// </summary>
        public bool AddImages(IDictionary<TKey, Texture> sourceImages) {
            if( sourceImages == null ) throw new ArgumentNullException("sourceImages");

            var ret = AtlasUtil.AddAtlasRects(
                sourceImages.Select(s => new KeyValuePair<TKey, IntVector2D>(s.Key, s.Value.SourceSize)),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            foreach( var pair in sourceImages ) {
                if( _imageRects.TryGetValue(pair.Key, out var newRect) )
                    CopyImage(pair.Value, newRect.Location);
            }

            return ret;
        }

        public bool AddImage(TKey key, Bitmap sourceImage, IntRect sourceRect) {
            if( sourceImage == null ) throw new ArgumentNullException("sourceImage");

            var ret = AtlasUtil.AddAtlasRects(
                new SingleEnumerable<KeyValuePair<TKey, IntVector2D>>(
                    new KeyValuePair<TKey, IntVector2D>(key, sourceRect.Size)
                ),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            if( _imageRects.TryGetValue(key, out var newRect) )
                CopyImage(sourceImage, sourceRect, newRect.Location);

            return ret;
        }

        /// <summary>
        /// The Bitmap's Size is cast to IntVector2D for placement, and the same cast sizes the
        /// full-image copy.
        /// </summary>
        public bool AddImage(TKey key, Bitmap sourceImage) {
            if( sourceImage == null ) throw new ArgumentNullException("sourceImage");

            var ret = AtlasUtil.AddAtlasRects(
                new SingleEnumerable<KeyValuePair<TKey, IntVector2D>>(
                    new KeyValuePair<TKey, IntVector2D>(key, (IntVector2D)sourceImage.Size)
                ),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            if( _imageRects.TryGetValue(key, out var newRect) )
                CopyImage(sourceImage, newRect.Location);

            return ret;
        }

        public bool AddImages(IDictionary<TKey, Pair<Bitmap, IntRect>> sourceImages) {
            if( sourceImages == null ) throw new ArgumentNullException("sourceImages");

            var ret = AtlasUtil.AddAtlasRects(
                sourceImages.Select(s => {
                    var key = s.Key;
                    var pair = s.Value;
                    return new KeyValuePair<TKey, IntVector2D>(key, pair.Second.Size);
                }),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            foreach( var entry in sourceImages ) {
                if( _imageRects.TryGetValue(entry.Key, out var newRect) )
                    CopyImage(entry.Value.First, entry.Value.Second, newRect.Location);
            }

            return ret;
        }

        public bool AddImages(IDictionary<TKey, Bitmap> sourceImages) {
            if( sourceImages == null ) throw new ArgumentNullException("sourceImages");

            var ret = AtlasUtil.AddAtlasRects(
                sourceImages.Select(s => new KeyValuePair<TKey, IntVector2D>(s.Key, (IntVector2D)s.Value.Size)),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            foreach( var pair in sourceImages ) {
                if( _imageRects.TryGetValue(pair.Key, out var newRect) )
                    CopyImage(pair.Value, newRect.Location);
            }

            return ret;
        }

        public bool AddImage(TKey key, Fast2DArray<IntColor> sourceImage, IntRect sourceRect) {
            if( sourceImage == null ) throw new ArgumentNullException("sourceImage");

            var ret = AtlasUtil.AddAtlasRects(
                new SingleEnumerable<KeyValuePair<TKey, IntVector2D>>(
                    new KeyValuePair<TKey, IntVector2D>(key, sourceRect.Size)
                ),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            if( _imageRects.TryGetValue(key, out var newRect) )
                CopyImage(sourceImage, sourceRect, newRect.Location);

            return ret;
        }

        /// <summary>
        /// Fast2DArray has no size value here, so the request is built from Width and Height.
        /// </summary>
        public bool AddImage(TKey key, Fast2DArray<IntColor> sourceImage) {
            if( sourceImage == null ) throw new ArgumentNullException("sourceImage");

            var ret = AtlasUtil.AddAtlasRects(
                new SingleEnumerable<KeyValuePair<TKey, IntVector2D>>(
                    new KeyValuePair<TKey, IntVector2D>(key, new IntVector2D(sourceImage.Width, sourceImage.Height))
                ),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            if( _imageRects.TryGetValue(key, out var newRect) )
                CopyImage(sourceImage, newRect.Location);

            return ret;
        }

        public bool AddImages(IDictionary<TKey, Pair<Fast2DArray<IntColor>, IntRect>> sourceImages) {
            if( sourceImages == null ) throw new ArgumentNullException("sourceImages");

            var ret = AtlasUtil.AddAtlasRects(
                sourceImages.Select(s => {
                    var key = s.Key;
                    var pair = s.Value;
                    return new KeyValuePair<TKey, IntVector2D>(key, pair.Second.Size);
                }),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            foreach( var entry in sourceImages ) {
                if( _imageRects.TryGetValue(entry.Key, out var newRect) )
                    CopyImage(entry.Value.First, entry.Value.Second, newRect.Location);
            }

            return ret;
        }

        public bool AddImages(IDictionary<TKey, Fast2DArray<IntColor>> sourceImages) {
            if( sourceImages == null ) throw new ArgumentNullException("sourceImages");

            var ret = AtlasUtil.AddAtlasRects(
                sourceImages.Select(s => new KeyValuePair<TKey, IntVector2D>(s.Key, new IntVector2D(s.Value.Width, s.Value.Height))),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out var _
            );

            foreach( var pair in sourceImages ) {
                if( _imageRects.TryGetValue(pair.Key, out var newRect) )
                    CopyImage(pair.Value, newRect.Location);
            }

            return ret;
        }

        /// <summary>
        /// Copies pixel by pixel with offsets relative to both corners. For example, with
        /// sourceRect (4, 2, 3, 3) and dest (10, 0), source (4, 2) goes to (10, 0) and source (6,
        /// 4) goes to (12, 2). The third index is fixed at 0 on both textures.
        /// </summary>
        private void CopyImage(Texture sourceImage, IntRect sourceRect, IntVector2D dest) {
            for( var y = 0 ; y < sourceRect.Height ; y++ ) {
                for( var x = 0 ; x < sourceRect.Width ; x++ )
                    Texture[x + dest.X, y + dest.Y, 0] = sourceImage[x + sourceRect.X, y + sourceRect.Y, 0];
            }
        }

        /// <summary>
        /// Copies the full SourceSize area, starting at the source origin.
        /// </summary>
        private void CopyImage(Texture sourceImage, IntVector2D dest) {
            CopyImage(sourceImage, new IntRect(IntVector2D.Zero, sourceImage.SourceSize), dest);
        }

        /// <summary>
        /// Locks only sourceRect in Format32bppArgb, so Scan0 points at that rect's top-left pixel
        /// and each row starts Stride bytes after the previous one. Within a row the IntColor
        /// pointer is advanced by x elements, which reads each 32-bit pixel as one IntColor.
        /// </summary>
        private unsafe void CopyImage(Bitmap sourceImage, IntRect sourceRect, IntVector2D dest) {
            var data = sourceImage.LockBits((Rectangle)sourceRect, System.Drawing.Imaging.ImageLockMode.ReadOnly,
                                            System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            for( var y = 0 ; y < sourceRect.Height ; y++ ) {
                for( var x = 0 ; x < sourceRect.Width ; x++ ) {
                    var sourcePtr = (IntColor*)(void*)(data.Scan0 + (y * data.Stride)) + x;
                    Texture[x + dest.X, y + dest.Y, 0] = *sourcePtr;
                }
            }

            // Releases the lock taken by LockBits above.
            sourceImage.UnlockBits(data);
        }

        private void CopyImage(Bitmap sourceImage, IntVector2D dest) {
            CopyImage(sourceImage, new IntRect(IntVector2D.Zero, (IntVector2D)sourceImage.Size), dest);
        }

        /// <summary>
        /// Same loop as the Texture overload, but the source is indexed [x, y] with no layer index.
        /// </summary>
        private void CopyImage(Fast2DArray<IntColor> sourceImage, IntRect sourceRect, IntVector2D dest) {
            for( var y = 0 ; y < sourceRect.Height ; y++ ) {
                for( var x = 0 ; x < sourceRect.Width ; x++ )
                    Texture[x + dest.X, y + dest.Y, 0] = sourceImage[x + sourceRect.X, y + sourceRect.Y];
            }
        }

        private void CopyImage(Fast2DArray<IntColor> sourceImage, IntVector2D dest) {
            // Copies the whole array by building a rect from the origin to Width by Height.
            CopyImage(sourceImage, new IntRect(0, 0, sourceImage.Width, sourceImage.Height), dest);
        }
    }
}
