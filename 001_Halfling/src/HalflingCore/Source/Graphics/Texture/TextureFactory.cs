using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Halfling.Geometry;

namespace Halfling.Graphics
{
    /// <summary>
    /// Factory class for creating textures.
    /// </summary>
    public abstract partial class TextureFactory : IEnumerable<Texture>
    {
        /// <summary>
        /// Texture load method.
        /// </summary>
        /// <param name="filepath">Path to the image file containing the texture to load.</param>
        /// <param name="mipLevels">Number of mipmap levels to use. Set to 0 to automatically calculate the maximum
        /// number of mipmap levels.  Set to null to keep the value defined by this texture factory.</param>
        /// <param name="colorKey">Color to be keyed (made alpha zero) when loading the texture. Set this to null to
        /// not color key any pixels. Keeping the default parameter will keep the color key defined by this texture
        /// factory, which by default is color key disabled.</param>
        /// <param name="multiplyByAlpha">Whether to multiply each pixel's color by its own alpha automatically (or
        /// null to keep the value defined by this texture factory).</param>
        /// <param name="fixTransparentColors">Whether to group together adjacent fully transparent pixels in the
        /// image into color cells.</param>
        /// <param name="compression">The texture compression format to use, or None for no compression (or the
        /// default value defined by this texture factory).</param>
        /// <param name="sampleMode">The texture sample mode to use (or null to keep the default value defined by
        /// this texture factory).</param>
        /// <param name="uMode">The horizontal UV mode to use (or null to keep the default value defined by this
        /// texture factory).</param>
        /// <param name="vMode">The vertical UV mode to use (or null to keep the default value defined by this
        /// texture factory).</param>
        /// <param name="perfMode">The performance mode to use (or null to keep the default value defined by this
        /// texture factory).</param>
        /// <param name="useExisting">Whether to use an existing cached copy of the texture if one exists with the
        /// same filepath and load parameters (or null to keep the default value defined by this texture factory).
        /// </param>
        /// <returns>The loaded texture.</returns>
        public Texture Load(string filepath, int? mipLevels = null, IntColor? colorKey = null,
            bool? multiplyByAlpha = null, bool? fixTransparentColors = null, Compression? compression = null,
            TextureSampleMode? sampleMode = null, TextureUVMode? uMode = null, TextureUVMode? vMode = null,
            PerformanceMode? perfMode = null, bool? useExisting = null)
        {
            return LoadInternal(null, filepath, mipLevels, colorKey, multiplyByAlpha, fixTransparentColors, compression,
                sampleMode, uMode, vMode, perfMode, useExisting);
        }

        /// <summary>
        /// Texture load method.
        /// </summary>
        /// <param name="stream">Stream containing the image file.</param>
        /// <param name="mipLevels">Number of mipmap levels to use. Set to 0 to automatically calculate the maximum
        /// number of mipmap levels.  Set to null to keep the value defined by this texture factory.</param>
        /// <param name="colorKey">Color to be keyed (made alpha zero) when loading the texture. Set this to null to
        /// not color key any pixels. Keeping the default parameter will keep the color key defined by this texture
        /// factory, which by default is color key disabled.</param>
        /// <param name="multiplyByAlpha">Whether to multiply each pixel's color by its own alpha automatically (or
        /// null to keep the value defined by this texture factory).</param>
        /// <param name="fixTransparentColors">Whether to group together adjacent fully transparent pixels in the
        /// image into color cells.</param>
        /// <param name="compression">The texture compression format to use, or None for no compression (or the
        /// default value defined by this texture factory).</param>
        /// <param name="sampleMode">The texture sample mode to use (or null to keep the default value defined by
        /// this texture factory).</param>
        /// <param name="uMode">The horizontal UV mode to use (or null to keep the default value defined by this
        /// texture factory).</param>
        /// <param name="vMode">The vertical UV mode to use (or null to keep the default value defined by this
        /// texture factory).</param>
        /// <param name="perfMode">The performance mode to use (or null to keep the default value defined by this
        /// texture factory).</param>
        /// <returns>The loaded texture.</returns>
        public Texture Load(System.IO.Stream stream, int? mipLevels = null, IntColor? colorKey = null,
            bool? multiplyByAlpha = null, bool? fixTransparentColors = null, Compression? compression = null,
            TextureSampleMode? sampleMode = null, TextureUVMode? uMode = null, TextureUVMode? vMode = null,
            PerformanceMode? perfMode = null)
        {
            return LoadInternal(stream, null, mipLevels, colorKey, multiplyByAlpha, fixTransparentColors, compression,
                sampleMode, uMode, vMode, perfMode, false);
        }

        /// <summary>
        /// Creates a texture from a texture data object.
        /// </summary>
        /// <param name="data">The data to load into the texture. If null, the function returns null.</param>
        /// <param name="sampleMode">The texture sample mode to use.</param>
        /// <param name="uMode">The horizontal UV mode to use.</param>
        /// <param name="vMode">The vertical UV mode to use.</param>
        /// <param name="perfMode">The performance mode to use.</param>
        /// <param name="sourceSize">When combining this texture onto another, this is the size of
        /// the part of this texture that should be scaled to fit into the other. Will default to
        /// the physical pixel size of the texture.</param>
        /// <returns>The created texture.</returns>
        public Texture Create(TextureData data, TextureSampleMode sampleMode = TextureSampleMode.Linear,
            TextureUVMode uMode = TextureUVMode.Clamp, TextureUVMode vMode = TextureUVMode.Clamp,
            PerformanceMode perfMode = PerformanceMode.Immutable, IntVector2D? sourceSize = null)
        {
            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
            {
                throw new InvalidEnumArgumentException(nameof(sampleMode), (int)sampleMode, typeof(TextureSampleMode));
            }
            if (!Enum.IsDefined(typeof(TextureUVMode), uMode))
            {
                throw new InvalidEnumArgumentException(nameof(uMode), (int)uMode, typeof(TextureUVMode));
            }
            if (!Enum.IsDefined(typeof(TextureUVMode), vMode))
            {
                throw new InvalidEnumArgumentException(nameof(vMode), (int)vMode, typeof(TextureUVMode));
            }
            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
            {
                throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));
            }

            if (data == null)
            {
                return null;
            }

            if (data.Format != TextureFormat.B8G8R8A8 && perfMode != PerformanceMode.Immutable)
            {
                throw new InvalidEnumArgumentException("Compression cannot be used with non-immutable textures.");
            }

            // Check if power of 2
            if (RequirePow2Textures())
            {
                if (!Mathx.IsPowerOf2(data.PixelSize.X) || !Mathx.IsPowerOf2(data.PixelSize.Y))
                {
                    throw new System.InvalidOperationException("Texture is required to be a power of 2 in each dimension.");
                }
            }

            var tex = CreateTexture(data, false, new Texture.CreationParameters(null, IntColor.Zero, false, false,
                Compression.None), sampleMode, uMode, vMode, perfMode, sourceSize ?? data.PixelSize);

            lock (_textures)
            {
                _textures.Add(tex);
            }

            return tex;
        }

        /// <summary>
        /// Creates a blank texture.
        /// </summary>
        /// <param name="size">Size of the texture, in pixels, as an integral vector.</param>
        /// <param name="mipLevels">Number of mipmap levels to use. Set to 0 to automatically calculate the maximum
        /// number of mipmap levels.</param>
        /// <param name="sampleMode">The texture sample mode to use.</param>
        /// <param name="uMode">The horizontal UV mode to use.</param>
        /// <param name="vMode">The vertical UV mode to use.</param>
        /// <param name="perfMode">The performance mode to use.</param>
        /// <returns>The created texture.</returns>
        public Texture Create(IntVector2D size, int mipLevels, TextureSampleMode sampleMode = TextureSampleMode.Linear,
            TextureUVMode uMode = TextureUVMode.Clamp, TextureUVMode vMode = TextureUVMode.Clamp,
            PerformanceMode perfMode = PerformanceMode.Static)
        {
            if (size.X < 1 || size.Y < 1)
            {
                throw new System.ArgumentException("Size must be at least 1x1.", nameof(size));
            }
            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
            {
                throw new InvalidEnumArgumentException(nameof(sampleMode), (int)sampleMode, typeof(TextureSampleMode));
            }
            if (!Enum.IsDefined(typeof(TextureUVMode), uMode))
            {
                throw new InvalidEnumArgumentException(nameof(uMode), (int)uMode, typeof(TextureUVMode));
            }
            if (!Enum.IsDefined(typeof(TextureUVMode), vMode))
            {
                throw new InvalidEnumArgumentException(nameof(vMode), (int)vMode, typeof(TextureUVMode));
            }
            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
            {
                throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));
            }

            if (perfMode == PerformanceMode.Immutable)
            {
                throw new System.ArgumentException("Cannot create immutable textures without specifying initial"
                    + " pixel data.", nameof(perfMode));
            }

            // Check if power of 2 or make it one
            var textureSize = RequirePow2Textures()
                ? new IntVector2D(Mathx.Pow2Ceiling(size.X), Mathx.Pow2Ceiling(size.Y)) : size;
            var data = TextureData.CreateEmpty(textureSize, mipLevels);
            var tex = CreateTexture(data, true, new Texture.CreationParameters(null, IntColor.Zero, false, false,
                Compression.None), sampleMode, uMode, vMode, perfMode, size);

            lock (_textures)
            {
                _textures.Add(tex);
            }

            return tex;
        }

        /// <summary>
        /// Returns post-process params with the default values for any parameters not specified.
        /// </summary>
        /// <param name="mipLevels">Number of mipmap levels to use.  0 means automatic.  Set to
        /// null to use the factory default.</param>
        /// <param name="colorKey">Color key to use, or null to not color key. Set to null to
        /// use the factory default.</param>
        /// <param name="multiplyByAlpha">Whether or not to multiply each pixel by its own alpha when loading. Set to
        /// null to use the factory default.</param>
        /// <param name="fixTransparentColors">Whether or not to run a scan to group together 
        /// adjacent fully transparent pixels in the image into color cells.</param>
        /// <param name="compression">The texture compression format to use. Set to null to
        /// use the factory default or any other value to override it.</param>
        /// <param name="perfMode">The performance mode.  Set to null to use the factory default.</param>
        /// <returns>Post-process params with the default values for any parameters not specified.</returns>
        public PostProcessParams GetPostProcessParams(int? mipLevels = null, IntColor? colorKey = null,
            bool? multiplyByAlpha = null, bool? fixTransparentColors = null, Compression? compression = null,
            PerformanceMode? perfMode = null)
        {
            if (perfMode != null && !Enum.IsDefined(typeof(PerformanceMode), perfMode))
            {
                throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));
            }
            var post = new PostProcessParams
            {
                MipLevels = mipLevels ?? DefaultMipLevels,
                ColorKey = colorKey ?? DefaultColorKey,
                MultiplyByAlpha = multiplyByAlpha ?? DefaultMultiplyByAlpha,
                FixTransparentColors = fixTransparentColors ?? DefaultFixTransparentColors,
            };
            perfMode = perfMode ?? DefaultPerfMode;
            if (compression == null)
            {
                if (perfMode == PerformanceMode.Immutable)
                {
                    post.Compression = DefaultCompression;
                }
                else
                {
                    post.Compression = Compression.None;
                }
            }
            else
            {
                if (compression.Value.Format != TextureFormat.B8G8R8A8
                    && perfMode != PerformanceMode.Immutable)
                {
                    throw new InvalidEnumArgumentException("Compression cannot be used with non-immutable textures.");
                }
                post.Compression = compression.Value;
            }
            return post;
        }

        #region Abstract

        /// <summary>
        /// Returns whether or not to require all created/loaded textures to be powers of two in each dimension.
        /// If this function returns true, createTexture and any other function that will be doing this is
        /// required to make all textures it wants to be with each dimension being a power of 2.
        /// </summary>
        /// <returns>Whether or not to require all created/loaded textures to be
        /// powers of two in each dimension.</returns>
        protected abstract bool RequirePow2Textures();

        /// <summary>
        /// Creates a raw texture from a texture data object.  THIS DOES NOT ADD THE TEXTURE TO THE FACTORY'S
        /// TEXTURE LIST.  It must be added externally after this function is called (if the texture is created
        /// successfully).
        /// </summary>
        /// <param name="data">The data used to load the texture.</param>
        /// <param name="create">Whether to create a new empty texture (true) or load a texture with a color
        /// array (false).</param>
        /// <param name="creationParams">The texture creation parameters pass to the Texture object.</param>
        /// <param name="sampleMode">The texture sample mode to use.</param>
        /// <param name="uMode">The horizontal UV mode to use.</param>
        /// <param name="vMode">The vertical UV mode to use.</param>
        /// <param name="perfMode">The performance mode to use.</param>
        /// <param name="sourceSize">When combining this texture onto another, this is the size of
        /// the part of this texture that should be scaled to fit into the other.</param>
        /// <returns>The texture successfully created, or null.</returns>
        private protected abstract Texture CreateTexture(TextureData data, bool create,
            Texture.CreationParameters creationParams, TextureSampleMode sampleMode, TextureUVMode uMode,
            TextureUVMode vMode, PerformanceMode perfMode, IntVector2D? sourceSize);
        #endregion

        #region Implementations

        private Texture LoadInternal(System.IO.Stream stream, string filepath, int? mipLevels, IntColor? colorKey,
            bool? multiplyByAlpha, bool? fixTransparentColors, Compression? compression, TextureSampleMode? sampleMode,
            TextureUVMode? uMode, TextureUVMode? vMode, PerformanceMode? perfMode, bool? useExisting)
        {
            #region Parameter Validation

            if (sampleMode != null && !Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
            {
                throw new InvalidEnumArgumentException(nameof(sampleMode), (int)sampleMode, typeof(TextureSampleMode));
            }
            if (uMode != null && !Enum.IsDefined(typeof(TextureUVMode), uMode))
            {
                throw new InvalidEnumArgumentException(nameof(uMode), (int)uMode, typeof(TextureUVMode));
            }
            if (vMode != null && !Enum.IsDefined(typeof(TextureUVMode), vMode))
            {
                throw new InvalidEnumArgumentException(nameof(vMode), (int)vMode, typeof(TextureUVMode));
            }
            if (perfMode != null && !Enum.IsDefined(typeof(PerformanceMode), perfMode))
            {
                throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));
            }
            #endregion

            // Get default params that user did not specify
            mipLevels = mipLevels ?? DefaultMipLevels;
            colorKey = colorKey ?? DefaultColorKey;
            multiplyByAlpha = multiplyByAlpha ?? DefaultMultiplyByAlpha;
            fixTransparentColors = fixTransparentColors ?? DefaultFixTransparentColors;
            sampleMode = sampleMode ?? DefaultSampleMode;
            uMode = uMode ?? DefaultUMode;
            vMode = vMode ?? DefaultVMode;
            perfMode = perfMode ?? DefaultPerfMode;
            useExisting = useExisting ?? DefaultUseExisting;

            if (compression == null)
            {
                if (perfMode == PerformanceMode.Immutable)
                {
                    compression = DefaultCompression;
                }
                else
                {
                    compression = Compression.None;
                }
            }
            else
            {
                if (compression.Value.Format != TextureFormat.B8G8R8A8
                    && perfMode != PerformanceMode.Immutable)
                {
                    throw new InvalidEnumArgumentException("Compression cannot be used with non-immutable textures.");
                }
            }

            if (stream == null && string.IsNullOrEmpty(filepath))
            {
                return null;
            }

            #region Matching texture search

            if (useExisting.Value)
            {
                Texture match = null;
                lock (_textures)
                {
                    match = _textures.FirstOrDefault(t => (string)(Halfling.IO.Path)t.CreateParams.FilePath == filepath
                        && t.CreateParams.ColorKey == colorKey.Value
                        && t.CreateParams.FixTransparentColors == fixTransparentColors.Value
                        && t.CreateParams.MultiplyByAlpha == multiplyByAlpha.Value
                        && t.CreateParams.Compression == compression.Value
                        && t.SampleMode == sampleMode.Value
                        && t.UMode == uMode.Value
                        && t.VMode == vMode.Value
                        && t.PerformanceMode == perfMode.Value
                        && (t.MipLevels == mipLevels.Value
                            || (mipLevels.Value == 0 && t.MipLevels == TextureData.CalculateMaxMipmapLevels(t.ActualSize))));
                }
                if (match != null)
                {
                    return match;
                }
            }
            #endregion

            // Get the data object
            var post = new PostProcessParams
            {
                MipLevels = mipLevels.Value,
                ColorKey = colorKey.Value,
                MultiplyByAlpha = multiplyByAlpha.Value,
                FixTransparentColors = fixTransparentColors.Value,
                Compression = compression.Value
            };
            var sourceSize = new IntVector2D();
            TextureData data = null;
            if (filepath != null)
            {
                data = CustomTextureLoader?.Invoke(filepath, post, RequirePow2Textures(), out sourceSize);

                if (data == null)
                {
                    data = TextureData.LoadFrom(filepath);
                    sourceSize = data.PixelSize;
                    if (RequirePow2Textures())
                    {
                        data.MakePowerOf2();
                    }
                    data.ApplyPostprocessParams(post);
                }
            }
            else
            {
                data = TextureData.LoadFrom(stream);
                sourceSize = data.PixelSize;
                if (RequirePow2Textures())
                {
                    data.MakePowerOf2();
                }
                data.ApplyPostprocessParams(post);
            }

            var tex = CreateTexture(data, false,
                new Texture.CreationParameters(filepath != null ? new Halfling.IO.AbsolutePath(filepath) : null,
                colorKey.Value, fixTransparentColors.Value, multiplyByAlpha.Value, compression.Value),
                sampleMode.Value, uMode.Value, vMode.Value, perfMode.Value, sourceSize);

            // Add to list
            lock (_textures)
            {
                _textures.Add(tex);
            }

            return tex;
        }

        #endregion

        #region IEnumerable implementation

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator iterating the textures constructed by the factory. Note that the same texture
        /// may be enumerated multiple times if constructed multiple times from the same image file.
        /// </summary>
        /// <returns>An enumerator iterating the textures constructed by the factory.</returns>
        public IEnumerator<Texture> GetEnumerator()
        {
            lock(_textures)
            {
                foreach (var t in _textures)
                {
                    yield return t;
                }
            }
        }

        #endregion
    }
}
