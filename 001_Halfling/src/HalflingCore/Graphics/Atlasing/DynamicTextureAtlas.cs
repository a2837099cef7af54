using Halfling.Geometry;
using Halfling.Performance;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Halfling.Graphics.Atlasing
{
    /// <summary>
    /// Represents an atlas whose images can be dynamically added to the atlas and retain their individual IDs.
    /// </summary>
    /// <typeparam name="TKey">The ID type bound to the images in the atlas.</typeparam>
    /// <remarks>Note that the associated texture is NOT automatically updated when new images are added to an atlas.
    /// It is assumed that the atlas will not be updated any further after initialization.
    /// Thus, it is recommended that the developer calls <see cref="Texture.Update"/> on the associated <see cref="GraphicsManager"/>, if and only if
    /// new images have been added to the atlas, after all images have been added.</remarks>
    public partial class DynamicTextureAtlas<TKey>
    {
        /// <summary>
        /// Represents the collection of keys inside this atlas.
        /// </summary>
        public IEnumerable<TKey> Keys => _imageRects.Keys;
        /// <summary>
        /// Represents the number of keys inside this atlas.
        /// </summary>
        public int Count => _imageRects.Count;
        /// <summary>
        /// Constructs a new <see cref="DynamicTextureAtlas{TKey}"/> with the given <see cref="Texture"/> and padding value.
        /// </summary>
        /// <param name="tex">The <see cref="Texture"/> to use.</param>
        /// <param name="padding">The padding value to use.</param>
        /// <exception cref="ArgumentNullException"><paramref name="tex"/> is <see langword="null"/>.</exception>
        public DynamicTextureAtlas(Texture tex, int padding)
        {
            if(tex is null)
            {
                throw new ArgumentNullException(nameof(tex));
            }
            _availableRects = new LinkedList<IntRect>();
            _imageRects = new Dictionary<TKey, IntRect>();
            Texture = tex;
            Padding = padding;
            EdgeBleedProtection = 0.0f;
            _availableRects.AddFirst(new IntRect(IntVector2D.Zero, Texture.ActualSize));
        }
        /// <summary>
        /// Constructs a new <see cref="DynamicTextureAtlas{TKey}"/> with the given <see cref="GraphicsManager"/>, texture size, padding, sample mode, UV mode, mipmap level number, and performance mode.
        /// </summary>
        /// <param name="gfx">The <see cref="GraphicsManager"/> to use.</param>
        /// <param name="texSize">The texture size to use.</param>
        /// <param name="padding">The padding value to use.</param>
        /// <param name="sampleMode">The <see cref="TextureSampleMode"/> to use.</param>
        /// <param name="uvMode">The <see cref="TextureUVMode"/> to use.</param>
        /// <param name="mipLevels">The number of mipmap levels to use.</param>
        /// <param name="perfMode">The <see cref="PerformanceMode"/> to use.</param>
        /// <exception cref="ArgumentNullException"><paramref name="gfx"/> is <see langword="null"/>.</exception>
        public DynamicTextureAtlas(GraphicsManager gfx, IntVector2D texSize, int padding, TextureSampleMode sampleMode = TextureSampleMode.Point, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 1, PerformanceMode perfMode = PerformanceMode.Static)
        {
            if(gfx is null)
            {
                throw new ArgumentNullException(nameof(gfx));
            }
            _availableRects = new LinkedList<IntRect>();
            _imageRects = new Dictionary<TKey, IntRect>();
            Texture = gfx.Textures.Create(texSize, sampleMode, uvMode, mipLevels, perfMode);
            Padding = padding;
            EdgeBleedProtection = 0.0f;
            _availableRects.AddFirst(new IntRect(IntVector2D.Zero, Texture.ActualSize));
        }
        /// <summary>
        /// Gets an <see cref="IntRect"/> for the given key, which represents its location in atlas texture memory (CPU-side, not GPU-side).
        /// </summary>
        /// <param name="key">The key to get the rect for.</param>
        /// <returns>An <see cref="IntRect"/> representing the location in atlas texture memory of the texture bound to the given key.</returns>
        /// <exception cref="KeyNotFoundException"><paramref name="key"/> cannot be found in the atlas.</exception>
        public IntRect GetRect(TKey key) => _imageRects[key];
        /// <summary>
        /// Gets a UV mapping rect for a given key, which represents its location in atlas texture memory (GPU-side, not CPU-side).
        /// </summary>
        /// <param name="key">The key to get the UV rect for.</param>
        /// <returns>A <see cref="Rect"/> representing the UV mapping coordinates of the texture bound to the given key (subjusted with the <see cref="EdgeBleedProtection"/> property).</returns>
        /// <exception cref="KeyNotFoundException"><paramref name="key"/> cannot be found in the atlas.</exception>
        public Rect GetUVRect(TKey key)
        {
            var inflatedRect = (Rect)_imageRects[key];
            inflatedRect = inflatedRect.Inflate(-EdgeBleedProtection, -EdgeBleedProtection);
            return Texture.GetUVRect(inflatedRect);
        }
        /// <summary>
        /// Tries to retrieve an <see cref="IntRect"/> for the given key, which represents its location in atlas texture memory (CPU-side, not GPU-side).
        /// </summary>
        /// <param name="key">The key to get the rect for.</param>
        /// <param name="rect">When this method returns, contains the location in atlas texture memory of the texture bound to the given key, if <paramref name="key"/> was found in the atlas; otherwise, it receives the value <see cref="IntRect.Zero"/>.</param>
        /// <returns><see langword="true"/> if <paramref name="key"/> was found in the atlas; otherwise, <see langword="false"/>.</returns>
        public bool TryGetRect(TKey key, out IntRect rect)
        {
            return _imageRects.TryGetValue(key, out rect);
        }
        /// <summary>
        /// Tries to retrieve a UV <see cref="Rect"/> for the given key, which represents its location in atlas texture memory (CPU-side, not GPU-side).
        /// </summary>
        /// <param name="key">The key to get the rect for.</param>
        /// <param name="uvRect">When this method returns, contains the corresponding UV mapping rect for a given key, which represents its location in atlas texture memory (GPU-side, not CPU-side), subjusted with the <see cref="EdgeBleedProtection"/> property of this atlas, if <paramref name="key"/> was found in the atlas; otherwise, it receives the value <see cref="Rect.Zero"/>.</param>
        /// <returns><see langword="true"/> if <paramref name="key"/> was found in the atlas; otherwise, <see langword="false"/>.</returns>
        public bool TryGetUVRect(TKey key, out Rect uvRect)
        {
            if (_imageRects.TryGetValue(key, out IntRect rect))
            {
                var inflatedRect = ((Rect)rect).Inflate(-EdgeBleedProtection, -EdgeBleedProtection);
                uvRect = Texture.GetUVRect(inflatedRect);
                return true;
            }
            uvRect = Rect.Zero;
            return false;
        }
        /// <summary>
        /// Gets whether this atlas contains the given key.
        /// </summary>
        /// <param name="key">The key to find.</param>
        /// <returns><see langword="true"/> if <paramref name="key"/> was found in the atlas; otherwise, <see langword="false"/>.</returns>
        public bool ContainsKey(TKey key) => _imageRects.ContainsKey(key);
        /// <summary>
        /// Adds one image into the atlas for a given key. This method uses a rect of the source image; if you wish to use the source image in its entirety, please use a different overload of this method.
        /// </summary>
        /// <param name="key">The key to bind to this image in the atlas.</param>
        /// <param name="sourceImage">The source image to be added to this atlas.</param>
        /// <param name="sourceRect">The rect of the source image to be added to this atlas.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImage"/> is <see langword="null"/>.</exception>
        public bool AddImage(TKey key, Texture sourceImage, IntRect sourceRect)
        {
            if (sourceImage is null)
            {
                throw new ArgumentNullException(nameof(sourceImage));
            }
            bool result = AtlasUtil.AddAtlasRects(
                Enumerable.Repeat(new KeyValuePair<TKey, IntVector2D>(key, sourceRect.Size), 1), 
                false, 
                Padding, 
                _availableRects, 
                _imageRects, 
                out _);
            if (result && _imageRects.TryGetValue(key, out IntRect destRect))
            {
                CopyImage(sourceImage, sourceRect, destRect.Location);
            }
            return result;
        }
        /// <summary>
        /// Adds one image into the atlas for a given key. This method uses the entirety of the source image.
        /// </summary>
        /// <param name="key">The key to bind to this image in the atlas.</param>
        /// <param name="sourceImage">The source image to be added to this atlas.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImage"/> is <see langword="null"/>.</exception>
        public bool AddImage(TKey key, Texture sourceImage)
        {
            if (sourceImage is null)
            {
                throw new ArgumentNullException(nameof(sourceImage));
            }
            bool result = AtlasUtil.AddAtlasRects(
                Enumerable.Repeat(new KeyValuePair<TKey, IntVector2D>(key, sourceImage.SourceSize), 1),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out _);
            if (result && _imageRects.TryGetValue(key, out IntRect destRect))
            {
                CopyImage(sourceImage, destRect.Location);
            }
            return result;
        }
        /// <summary>
        /// Adds a number of images into the atlas for given keys. This method uses rectangles of the source images; if you wish to use the entirety of each source image, please use a different overload of this method.
        /// </summary>
        /// <param name="sourceImages">The source images to add to this atlas in a dictionary, as a collection of key value pairs.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImages"/> is <see langword="null"/>.</exception>
        public bool AddImages(IDictionary<TKey, (Texture, IntRect)> sourceImages)
        {
            if (sourceImages is null)
            {
                throw new ArgumentNullException(nameof(sourceImages));
            }
            var existingKeys = new HashSet<TKey>(sourceImages.Keys.Where(_imageRects.ContainsKey));
            bool result = AtlasUtil.AddAtlasRects(sourceImages.Select(s => new KeyValuePair<TKey, IntVector2D>(s.Key, s.Value.Item2.Size)), 
                false, 
                Padding,
                _availableRects, 
                _imageRects, 
                out _);
            foreach((TKey key, (Texture sourceImage, IntRect sourceRect)) in sourceImages)
            {
                if (!existingKeys.Contains(key) && _imageRects.TryGetValue(key, out IntRect destRect))
                {
                    CopyImage(sourceImage, sourceRect, destRect.Location);
                }
            }
            return result;
        }
        /// <summary>
        /// Adds a number of images into the atlas for given keys. This method uses the entirety of the source images.
        /// </summary>
        /// <param name="sourceImages">The source images to add to this atlas in a dictionary, as a collection of key value pairs.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImages"/> is <see langword="null"/>.</exception>
        public bool AddImages(IDictionary<TKey, Texture> sourceImages)
        {
            if (sourceImages is null)
            {
                throw new ArgumentNullException(nameof(sourceImages));
            }
            var existingKeys = new HashSet<TKey>(sourceImages.Keys.Where(_imageRects.ContainsKey));
            bool result = AtlasUtil.AddAtlasRects(sourceImages.Select(s => new KeyValuePair<TKey, IntVector2D>(s.Key, s.Value.SourceSize)), 
                false,
                Padding,
                _availableRects,
                _imageRects,
                out _);
            foreach ((TKey key, Texture sourceImage) in sourceImages)
            {
                if (!existingKeys.Contains(key) && _imageRects.TryGetValue(key, out IntRect destRect))
                {
                    CopyImage(sourceImage, destRect.Location);
                }
            }
            return result;
        }
        /// <summary>
        /// Adds one image into the atlas for a given key. This method uses a rect of the source image; if you wish to use the source image in its entirety, please use a different overload of this method.
        /// </summary>
        /// <param name="key">The key to bind to this image in the atlas.</param>
        /// <param name="sourceImage">The source image to be added to this atlas.</param>
        /// <param name="sourceRect">The rect of the source image to be added to this atlas.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImage"/> is <see langword="null"/>.</exception>
        public bool AddImage(TKey key, Bitmap sourceImage, IntRect sourceRect)
        {
            if (sourceImage is null)
            {
                throw new ArgumentNullException(nameof(sourceImage));
            }
            bool result = AtlasUtil.AddAtlasRects(
                Enumerable.Repeat(new KeyValuePair<TKey, IntVector2D>(key, sourceRect.Size), 1), 
                false,
                Padding,
                _availableRects, 
                _imageRects, 
                out _);
            if (result && _imageRects.TryGetValue(key, out IntRect destRect))
            {
                CopyImage(sourceImage, sourceRect, destRect.Location);
            }
            return result;
        }
        /// <summary>
        /// Adds one image into the atlas for a given key. This method uses the entirety of the source image.
        /// </summary>
        /// <param name="key">The key to bind to this image in the atlas.</param>
        /// <param name="sourceImage">The source image to be added to this atlas.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImage"/> is <see langword="null"/>.</exception>
        public bool AddImage(TKey key, Bitmap sourceImage)
        {
            if (sourceImage is null)
            {
                throw new ArgumentNullException(nameof(sourceImage));
            }
            bool result = AtlasUtil.AddAtlasRects(
                Enumerable.Repeat(new KeyValuePair<TKey, IntVector2D>(key, (IntVector2D)sourceImage.Size), 1),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out _);
            if (result && _imageRects.TryGetValue(key, out IntRect destRect))
            {
                CopyImage(sourceImage, destRect.Location);
            }
            return result;
        }
        /// <summary>
        /// Adds a number of images into the atlas for given keys. This method uses rectangles of the source images; if you wish to use the entirety of each source image, please use a different overload of this method.
        /// </summary>
        /// <param name="sourceImages">The source images to add to this atlas in a dictionary, as a collection of key value pairs.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImages"/> is <see langword="null"/>.</exception>
        public bool AddImages(IDictionary<TKey, (Bitmap, IntRect)> sourceImages)
        {
            if (sourceImages is null)
            {
                throw new ArgumentNullException(nameof(sourceImages));
            }
            var existingKeys = new HashSet<TKey>(sourceImages.Keys.Where(_imageRects.ContainsKey));
            bool result = AtlasUtil.AddAtlasRects(sourceImages.Select(s => new KeyValuePair<TKey, IntVector2D>(s.Key, s.Value.Item2.Size)), 
                false,
                Padding,
                _availableRects, 
                _imageRects, 
                out _);
            foreach ((TKey key, (Bitmap sourceImage, IntRect sourceRect)) in sourceImages)
            {
                if (!existingKeys.Contains(key) && _imageRects.TryGetValue(key, out IntRect destRect))
                {
                    CopyImage(sourceImage, sourceRect, destRect.Location);
                }
            }
            return result;
        }
        /// <summary>
        /// Adds a number of images into the atlas for given keys. This method uses the entirety of the source images.
        /// </summary>
        /// <param name="sourceImages">The source images to add to this atlas in a dictionary, as a collection of key value pairs.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImages"/> is <see langword="null"/>.</exception>
        public bool AddImages(IDictionary<TKey, Bitmap> sourceImages)
        {
            if (sourceImages is null)
            {
                throw new ArgumentNullException(nameof(sourceImages));
            }
            var existingKeys = new HashSet<TKey>(sourceImages.Keys.Where(_imageRects.ContainsKey));
            bool result = AtlasUtil.AddAtlasRects(
                sourceImages.Select((s) => new KeyValuePair<TKey, IntVector2D>(s.Key, (IntVector2D)s.Value.Size)),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out _);
            foreach ((TKey key, Bitmap sourceImage) in sourceImages)
            {
                if (!existingKeys.Contains(key) && _imageRects.TryGetValue(key, out IntRect destRect))
                {
                    CopyImage(sourceImage, destRect.Location);
                }
            }
            return result;
        }
        /// <summary>
        /// Adds one image into the atlas for a given key. This method uses a rect of the source image; if you wish to use the source image in its entirety, please use a different overload of this method.
        /// </summary>
        /// <param name="key">The key to bind to this image in the atlas.</param>
        /// <param name="sourceImage">The source image to be added to this atlas.</param>
        /// <param name="sourceRect">The rect of the source image to be added to this atlas.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImage"/> is <see langword="null"/>.</exception>
        public bool AddImage(TKey key, Fast2DArray<IntColor> sourceImage, IntRect sourceRect)
        {
            if (sourceImage is null)
            {
                throw new ArgumentNullException(nameof(sourceImage));
            }
            bool result = AtlasUtil.AddAtlasRects(
                Enumerable.Repeat(new KeyValuePair<TKey, IntVector2D>(key, sourceRect.Size), 1), 
                false,
                Padding,
                _availableRects, 
                _imageRects, 
                out _);
            if (result && _imageRects.TryGetValue(key, out IntRect destRect))
            {
                CopyImage(sourceImage, sourceRect, destRect.Location);
            }
            return result;
        }
        /// <summary>
        /// Adds one image into the atlas for a given key. This method uses the entirety of the source image.
        /// </summary>
        /// <param name="key">The key to bind to this image in the atlas.</param>
        /// <param name="sourceImage">The source image to be added to this atlas.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImage"/> is <see langword="null"/>.</exception>
        public bool AddImage(TKey key, Fast2DArray<IntColor> sourceImage)
        {
            if (sourceImage is null)
            {
                throw new ArgumentNullException(nameof(sourceImage));
            }
            bool result = AtlasUtil.AddAtlasRects(
                Enumerable.Repeat(new KeyValuePair<TKey, IntVector2D>(key, new IntVector2D(sourceImage.Width, sourceImage.Height)), 1),
                false,
                Padding,
                _availableRects,
                _imageRects,
                out _);
            if (result && _imageRects.TryGetValue(key, out IntRect destRect))
            {
                CopyImage(sourceImage, destRect.Location);
            }
            return result;
        }
        /// <summary>
        /// Adds a number of images into the atlas for given keys. This method uses rectangles of the source images; if you wish to use the entirety of each source image, please use a different overload of this method.
        /// </summary>
        /// <param name="sourceImages">The source images to add to this atlas in a dictionary, as a collection of key value pairs.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImages"/> is <see langword="null"/>.</exception>
        public bool AddImages(IDictionary<TKey, (Fast2DArray<IntColor>, IntRect)> sourceImages)
        {
            if (sourceImages is null)
            {
                throw new ArgumentNullException(nameof(sourceImages));
            }
            var existingKeys = new HashSet<TKey>(sourceImages.Keys.Where(_imageRects.ContainsKey));
            bool result = AtlasUtil.AddAtlasRects(sourceImages.Select(s => new KeyValuePair<TKey, IntVector2D>(s.Key, s.Value.Item2.Size)), 
                false,
                Padding,
                _availableRects,
                _imageRects, 
                out _);
            foreach ((TKey key, (Fast2DArray<IntColor> sourceImage, IntRect sourceRect)) in sourceImages)
            {
                if (!existingKeys.Contains(key) && _imageRects.TryGetValue(key, out IntRect destRect))
                {
                    CopyImage(sourceImage, sourceRect, destRect.Location);
                }
            }
            return result;
        }
        /// <summary>
        /// Adds a number of images into the atlas for given keys. This method uses the entirety of the source images.
        /// </summary>
        /// <param name="sourceImages">The source images to add to this atlas in a dictionary, as a collection of key value pairs.</param>
        /// <returns><see langword="true"/> if the entire operation was successful; otherwise, <see langword="false"/>.<br/>
        /// This method can fail for 4 reasons:<br/>
        /// 1. The key being added is already in the atlas.<br/>
        /// 2. The rectangle of the image being added is empty 
        /// - this occurs if the source texture is completely blank and has no content for us to process.<br/>
        /// 3. There are not enough free space on the atlas for this image to fit in properly, regardless of resizing.<br/>
        /// 4. The graphics hardware is unable to resize the texture to fit more images, and the texture is at its maximum available dimensions.<br/>
        /// Note that steps should be taken to ensure that features 2, 3 and 4 do not occur in production code 
        /// (ie, images will be immediately added to their rects in texture memory, which is a heavy operation). <br/>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="sourceImages"/> is <see langword="null"/>.</exception>
        public bool AddImages(IDictionary<TKey, Fast2DArray<IntColor>> sourceImages)
        {
            if (sourceImages is null)
            {
                throw new ArgumentNullException(nameof(sourceImages));
            }
            var existingKeys = new HashSet<TKey>(sourceImages.Keys.Where(_imageRects.ContainsKey));
            bool result = AtlasUtil.AddAtlasRects(
                sourceImages.Select(s => new KeyValuePair<TKey, IntVector2D>(s.Key, new IntVector2D(s.Value.Width, s.Value.Height))),
                false,
                Padding,
                _availableRects,
                _imageRects, 
                out _);
            foreach ((TKey key, Fast2DArray<IntColor> sourceImage) in sourceImages)
            {
                if (!existingKeys.Contains(key) && _imageRects.TryGetValue(key, out IntRect destRect))
                {
                    CopyImage(sourceImage, destRect.Location);
                }
            }
            return result;
        }

        private void CopyImage(Texture sourceImage, IntRect sourceRect, IntVector2D dest)
        {
            for (int y = 0; y < sourceRect.Height; y++)
            {
                for (int x = 0; x < sourceRect.Width; x++)
                {
                    Texture[x + dest.X, y + dest.Y, 0] = sourceImage[x + sourceRect.X, y + sourceRect.Y, 0];
                }
            }
        }
        private void CopyImage(Texture sourceImage, IntVector2D dest)
        {
            CopyImage(sourceImage, new IntRect(IntVector2D.Zero, sourceImage.SourceSize), dest);
        }
        private void CopyImage(Bitmap sourceImage, IntRect sourceRect, IntVector2D dest)
        {
            using (var bmpLock = sourceImage.Lock(ImageLockMode.ReadOnly))
            {
                for (int y = 0; y < sourceRect.Height; y++)
                {
                    for (int x = 0; x < sourceRect.Width; x++)
                    {
                        Texture[x + dest.X, y + dest.Y, 0] = bmpLock[x + sourceRect.X, y + sourceRect.Y];
                    }
                }
            }
        }
        private void CopyImage(Bitmap sourceImage, IntVector2D dest)
        {
            CopyImage(sourceImage, new IntRect(IntVector2D.Zero, (IntVector2D)sourceImage.Size), dest);
        }
        private void CopyImage(Fast2DArray<IntColor> sourceImage, IntRect sourceRect, IntVector2D dest)
        {
            for (int y = 0; y < sourceRect.Height; y++)
            {
                for (int x = 0; x < sourceRect.Width; x++)
                {
                    Texture[x + dest.X, y + dest.Y, 0] = sourceImage[x + sourceRect.X, y + sourceRect.Y];
                }
            }
        }
        private void CopyImage(Fast2DArray<IntColor> sourceImage, IntVector2D dest)
        {
            CopyImage(sourceImage, new IntRect(0, 0, sourceImage.Width, sourceImage.Height), dest);
        }
    }
}
