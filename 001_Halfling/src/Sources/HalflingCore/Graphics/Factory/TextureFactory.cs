/*
 * Turns image files, streams, raw TextureData or a bare size into Texture objects and adds each
 * one it creates to the _textures list, locking on that list for every access. Both Load overloads
 * funnel into LoadInternal, which fills null options from the factory's Default* values, may
 * return a registered texture with identical settings, and otherwise loads pixels, pads them to
 * powers of two when RequirePow2Textures says so, post-processes them and calls CreateTexture.
 * Serialization writes a texture as its file path plus the settings that differ from the defaults;
 * deserialization reads them back and calls Load, so defaults fill the gaps.
 */
using Halfling.Geometry;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Path = Halfling.IO.Path;

#nullable enable

namespace Halfling.Graphics
{
    public abstract partial class TextureFactory :  IEnumerable,
        IBaseSerializer<ObjectTextSerializer, IOTNode>,
        IBaseDeserializer<ObjectTextSerializer, IOTNode>
    {
        /*
         * Public members ==========
         */
        #region Public members

        public Texture? Load
        (
            string? filepath,
            int? mipLevels = null,
            IntColor? colorKey = null,
            bool? multiplyByAlpha = null,
            bool? fixTransparentColors = null,
            Compression? compression = null,
            TextureSampleMode? sampleMode = null,
            TextureUVMode? uMode = null,
            TextureUVMode? vMode = null,
            PerformanceMode? perfMode = null,
            bool? useExisting = null
        )
        {
            // Passes a null stream so LoadInternal takes the file branch; a useExisting left null
            // falls back to DefaultUseExisting there.
            return LoadInternal(
                null,
                filepath,
                mipLevels,
                colorKey,
                multiplyByAlpha,
                fixTransparentColors,
                compression,
                sampleMode,
                uMode,
                vMode,
                perfMode,
                useExisting
            );
        }

        public Texture? Load
        (
            Stream? stream,
            int? mipLevels = null,
            IntColor? colorKey = null,
            bool? multiplyByAlpha = null,
            bool? fixTransparentColors = null,
            Compression? compression = null,
            TextureSampleMode? sampleMode = null,
            TextureUVMode? uMode = null,
            TextureUVMode? vMode = null,
            PerformanceMode? perfMode = null
        )
        {
            // Stream loads record no file path, so in the reuse search a null filepath would
            // compare equal to every texture whose FilePath is null, and any earlier stream or
            // data texture with the same settings could be returned instead of the new pixels.
            return LoadInternal(
                stream,
                null,
                mipLevels,
                colorKey,
                multiplyByAlpha,
                fixTransparentColors,
                compression,
                sampleMode,
                uMode,
                vMode,
                perfMode,
                false // Vital: When a custom stream is specified, disable useExisting.
            );
        }

        /// <summary>
        /// Wraps caller-supplied pixel data without post-processing: the CreationParameters carry
        /// no path, a zero color key, false flags and Compression.None, so such a texture never
        /// matches a file-based reuse search and cannot be written by the serializer, which
        /// requires a path. A null data returns null, but only after all enum checks have passed.
        /// </summary>
        public Texture? Create(
            TextureData data,
            TextureSampleMode sampleMode = TextureSampleMode.Linear,
            TextureUVMode uMode = TextureUVMode.Clamp,
            TextureUVMode vMode = TextureUVMode.Clamp,
            PerformanceMode perfMode = PerformanceMode.Immutable,
            IntVector2D? sourceSize = null
        )
        {
            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
                throw new InvalidEnumArgumentException(nameof(sampleMode), (int)sampleMode,
                    typeof(TextureSampleMode));

            if (!Enum.IsDefined(typeof(TextureUVMode), uMode))
                throw new InvalidEnumArgumentException(nameof(uMode), (int)uMode,
                    typeof(TextureUVMode));

            if (!Enum.IsDefined(typeof(TextureUVMode), vMode))
                throw new InvalidEnumArgumentException(nameof(vMode), (int)vMode,
                    typeof(TextureUVMode));

            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
                throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode,
                    typeof(PerformanceMode));

            if (data == null)
                return null;

            // A data format other than the default TextureFormat value is accepted only with
            // PerformanceMode.Immutable, mirroring the check LoadInternal applies to the
            // Compression option.
            if (data.Format != default(TextureFormat) && perfMode != PerformanceMode.Immutable)
                throw new InvalidEnumArgumentException("Compression cannot be used with non-immutable textures.");

            // Unlike the size-only Create, this overload does not pad: data that is not a power of
            // two on both axes is rejected outright when the backend requires powers of two.
            if (RequirePow2Textures() && (!Mathx.IsPowerOf2(data.PixelSize.X) || !Mathx.IsPowerOf2(data.PixelSize.Y)))
                throw new InvalidOperationException("Texture is required to be a power of 2 in each dimension.");

            // sourceSize defaults to the data's pixel size; a caller that padded the data itself
            // can pass the smaller original size here.
            var tex =
                CreateTexture(
                    data,
                    false,
                    new Texture.CreationParameters(null, IntColor.Zero, false, false, Compression.None),
                    sampleMode,
                    uMode,
                    vMode,
                    perfMode,
                    sourceSize ?? data.PixelSize
                );

            // Registration happens only after CreateTexture succeeds, so a throwing backend leaves
            // the list unchanged.
            lock (this._textures)
            {
                this._textures.Add(tex);
            }

            return tex;
        }

        /// <summary>
        /// Builds a blank, writable texture. The size check runs before the enum checks, so a 0x5
        /// size throws ArgumentException even when an enum argument is also invalid.
        /// </summary>
        public Texture Create(IntVector2D size, int mipLevels, TextureSampleMode sampleMode = TextureSampleMode.Linear,
            TextureUVMode uMode = TextureUVMode.Clamp, TextureUVMode vMode = TextureUVMode.Clamp,
            PerformanceMode perfMode = PerformanceMode.Static)
        {
            if (size.X < 1 || size.Y < 1)
                throw new ArgumentException("Size must be at least 1x1.", nameof(size));

            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
                throw new InvalidEnumArgumentException(nameof(sampleMode), (int)sampleMode,
                    typeof(TextureSampleMode));

            if (!Enum.IsDefined(typeof(TextureUVMode), uMode))
                throw new InvalidEnumArgumentException(nameof(uMode), (int)uMode,
                    typeof(TextureUVMode));

            if (!Enum.IsDefined(typeof(TextureUVMode), vMode))
                throw new InvalidEnumArgumentException(nameof(vMode), (int)vMode,
                    typeof(TextureUVMode));

            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
                throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode,
                    typeof(PerformanceMode));

            // Immutable is refused because the only pixel data available here is the empty buffer
            // created below.
            if (perfMode == PerformanceMode.Immutable)
                throw new ArgumentException("Cannot create immutable textures without specifying initial pixel data.",
                    nameof(perfMode));

            // On power-of-two backends the storage size is rounded per axis by Mathx.Pow2Ceiling;
            // otherwise the requested size is used unchanged.
            var paddedSize = this.RequirePow2Textures()
                ? new IntVector2D(Mathx.Pow2Ceiling(size.X), Mathx.Pow2Ceiling(size.Y))
                : size;

            // The blank buffer uses the padded size and a fixed B8G8R8A8 format; mipLevels is
            // passed to TextureData.CreateEmpty without any check here.
            var data = TextureData.CreateEmpty(paddedSize, mipLevels, TextureFormat.B8G8R8A8);

            // The requested size, not paddedSize, is given as the source size, so the caller's
            // size survives even when the storage is larger.
            var tex = this.CreateTexture(data, true, new Texture.CreationParameters(null, IntColor.Zero, false,
                    false, Compression.None), sampleMode, uMode, vMode, perfMode, size);

            lock (this._textures)
            {
                this._textures.Add(tex);
            }

            return tex;
        }

        /// <summary>
        /// Resolves the same post-processing defaults as LoadInternal without loading anything.
        /// perfMode is resolved only to decide the compression and is not stored in the result.
        /// </summary>
        public PostProcessParams GetPostProcessParams(
            int? mipLevels = null,
            IntColor? colorKey = null,
            bool? multiplyByAlpha = null,
            bool? fixTransparentColors = null,
            Compression? compression = null,
            PerformanceMode? perfMode = null
        )
        {
            if (perfMode != null && !Enum.IsDefined(typeof(PerformanceMode), perfMode))
                throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode,
                    typeof(PerformanceMode));

            var ret = new PostProcessParams();

            ret.MipLevels = mipLevels ?? this.DefaultMipLevels;
            ret.ColorKey = colorKey ?? this.DefaultColorKey;
            ret.MultiplyByAlpha = multiplyByAlpha ?? this.DefaultMultiplyByAlpha;
            ret.FixTransparentColors = fixTransparentColors ?? this.DefaultFixTransparentColors;
            perfMode = perfMode ?? this.DefaultPerfMode;

            // Without an explicit compression, DefaultCompression applies only to Immutable
            // textures; every other mode gets Compression.None, so a default compression is never
            // combined with a mutable mode.
            if (compression == null)
            {
                if (perfMode == PerformanceMode.Immutable)
                    ret.Compression = this.DefaultCompression;
                else
                    ret.Compression = Compression.None;
            }
            else
            {
                // An explicit compression whose Format is not the default TextureFormat is
                // rejected for non-Immutable modes; one with the default format passes for any
                // mode.
                if (compression.Value.Format != default(TextureFormat) && perfMode != PerformanceMode.Immutable)
                {
                    throw new InvalidEnumArgumentException("Compression cannot be used with non-immutable textures.");
                }

                ret.Compression = compression.Value;
            }

            return ret;
        }

        // ReSharper disable once GenericEnumeratorNotDisposed
        // It is not the obligation of GetEnumerator nor the foreach loop to dispose IEnumerator.
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The list lock is taken when enumeration starts and, because of yield, is held until the
        /// loop ends or the enumerator is disposed, so other threads calling Create or Load block
        /// until then.
        /// </summary>
        public IEnumerator<Texture> GetEnumerator()
        {
            lock (this._textures)
            {
                foreach (var t in this._textures)
                    yield return t;
            }
        }

        #endregion
        
        /*
         * Private methods ==========
         */
        #region Private methods

        private Texture? LoadInternal(
            Stream? stream,
            string? filepath,
            int? mipLevels ,
            IntColor? colorKey,
            bool? multiplyByAlpha,
            bool? fixTransparentColors,
            Compression? compression,
            TextureSampleMode? sampleMode,
            TextureUVMode? uMode ,
            TextureUVMode? vMode,
            PerformanceMode? perfMode,
            bool? useExisting
        )
        {
            // Options are validated only when supplied; nulls are filled from the defaults after
            // these checks, so default values are not re-validated here.
            if (sampleMode != null && !Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
                throw new InvalidEnumArgumentException(nameof(sampleMode), (int)sampleMode,
                    typeof(TextureSampleMode));

            if (uMode != null && !Enum.IsDefined(typeof(TextureUVMode), uMode))
                throw new InvalidEnumArgumentException(nameof(uMode), (int)uMode,
                    typeof(TextureUVMode));

            if (vMode != null && !Enum.IsDefined(typeof(TextureUVMode), vMode))
                throw new InvalidEnumArgumentException(nameof(vMode), (int)vMode,
                    typeof(TextureUVMode));

            if (perfMode != null && !Enum.IsDefined(typeof(PerformanceMode), perfMode))
                throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode,
                    typeof(PerformanceMode));

            // Exactly one source is expected; each public overload passes null for the source it
            // does not take.
            Debug.Assert((stream != null) ^ (filepath != null));

            // From here on every option is non-null, which the .Value accesses below rely on.
            mipLevels = mipLevels ?? this.DefaultMipLevels;
            colorKey = colorKey ?? this.DefaultColorKey;
            multiplyByAlpha = multiplyByAlpha ?? this.DefaultMultiplyByAlpha;
            fixTransparentColors = fixTransparentColors ?? this.DefaultFixTransparentColors;
            sampleMode = sampleMode ?? this.DefaultSampleMode;
            uMode = uMode ?? this.DefaultUMode;
            vMode ??= this.DefaultVMode;
            perfMode = perfMode ?? this.DefaultPerfMode;
            useExisting = useExisting ?? this.DefaultUseExisting;

            // Same compression rule as GetPostProcessParams: defaults compress only Immutable
            // textures, and an explicit non-default format needs Immutable.
            if (compression == null)
            {
                if (perfMode == PerformanceMode.Immutable)
                    compression = this.DefaultCompression;
                else
                    compression = Compression.None;
            }
            else
            {
                if (compression.Value.Format != default(TextureFormat) && perfMode != PerformanceMode.Immutable)
                {
                    throw new InvalidEnumArgumentException("Compression cannot be used with non-immutable textures.");
                }
            }

            // An empty path passes the assertion above but still yields null, as does a null path
            // with no stream.
            if (stream == null && string.IsNullOrEmpty(filepath))
                return null;

            // Avoid double-loading textures by searching first in existing textures
            if (useExisting.Value)
            {
                Texture? existing;

                lock (this._textures)
                {
                    // A texture is reused only when its recorded path and every option match. A
                    // requested mip count of 0 also matches a texture whose MipLevels equals
                    // CalculateMaxMipmapLevels of its ActualSize, so two loads asking for 0 share
                    // one texture.
                    existing = this._textures.FirstOrDefault(t =>
                        (string?)(Path?)t.CreateParams.FilePath == filepath &&
                        t.CreateParams.ColorKey == colorKey.Value &&
                        t.CreateParams.FixTransparentColors == fixTransparentColors.Value &&
                        t.CreateParams.MultiplyByAlpha == multiplyByAlpha.Value &&
                        t.CreateParams.Compression == compression.Value &&
                        t.SampleMode == sampleMode.Value &&
                        t.UMode == uMode.Value &&
                        t.VMode == vMode.Value &&
                        t.PerformanceMode == perfMode.Value &&
                        (t.MipLevels == mipLevels.Value ||
                            mipLevels.Value == 0 && t.MipLevels == TextureData.CalculateMaxMipmapLevels(t.ActualSize))
                    );
                }

                if (existing != null)
                    return existing;
            }

            // Continue with the creation

            var pp = new PostProcessParams();
            // pp carries only pixel post-processing; the sampling, UV and performance modes bypass
            // it and go straight to CreateTexture.
            pp.MipLevels = mipLevels.Value;
            pp.ColorKey = colorKey.Value;
            pp.MultiplyByAlpha = multiplyByAlpha.Value;
            pp.FixTransparentColors = fixTransparentColors.Value;
            pp.Compression = compression.Value;

            IntVector2D size = default;
            TextureData? data = null;

            // Files go first to CustomTextureLoader, which is told whether powers of two are
            // required and reports the original size through out; a null loader or a null result
            // falls back to the built-in loader. Streams never reach the custom loader.
            if (filepath != null)
            {
                data = this.CustomTextureLoader?.Invoke(
                    filepath,
                    pp,
                    this.RequirePow2Textures(),
                    out size
                );

                if (data == null)
                {
                    data = TextureData.LoadFrom(filepath);
                    // The size is captured before MakePowerOf2, so the texture keeps the unpadded
                    // source size while the stored pixels may be larger.
                    size = data.PixelSize;

                    if (this.RequirePow2Textures())
                        data.MakePowerOf2();

                    // Post-processing runs on the already padded data, after MakePowerOf2.
                    data.ApplyPostprocessParams(pp);
                }
            }
            else
            {
                data = TextureData.LoadFrom(stream);
                size = data.PixelSize;

                if (this.RequirePow2Textures())
                    data.MakePowerOf2();

                data.ApplyPostprocessParams(pp);
            }

            // CreationParameters record the path and the post-process inputs that the reuse search
            // above and the serializer read back; a stream load stores a null path.
            var ret = this.CreateTexture(
                data,
                false,
                new Texture.CreationParameters(
                    filepath != null ? new AbsolutePath(filepath) : null,
                    colorKey.Value,
                    fixTransparentColors.Value,
                    multiplyByAlpha.Value,
                    compression.Value
                ),
                sampleMode.Value,
                uMode.Value,
                vMode.Value,
                perfMode.Value,
                size
            );

            // Every successful load is registered, which is what lets later useExisting lookups
            // find it.
            lock (this._textures)
            {
                this._textures.Add(ret);
            }

            return ret;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Accepts Texture and any type derived from it, while CanRead accepts only Texture itself.
        /// </summary>
        bool IBaseSerializer<ObjectTextSerializer, IOTNode>.CanWrite(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return typeof(Texture).IsAssignableFrom(type);
        }

        void IBaseSerializer<ObjectTextSerializer, IOTNode>.
            Write(ObjectTextSerializer s, IOTNode node, object? obj,
                Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            if (node == null) throw new ArgumentNullException(nameof(node));

            var tex = (Texture?)obj;

            // A null texture is written as an empty path; a texture whose CreateParams carry no
            // file path, such as one from Create or a stream, cannot be written and throws.
            string? path = tex != null ? (string?)(Path?)tex.CreateParams.FilePath : "";

            if (path == null)
                throw new SerializeException(
                    "Cannot serialize the path of a Texture that was not originally created from a file.");

            // A mip count equal to the maximum for the texture's ActualSize is stored as 0, the
            // value LoadInternal treats as maximum; a null texture also counts as 0.
            int mipLevels = tex == null || tex.MipLevels == TextureData.CalculateMaxMipmapLevels(tex.ActualSize)
                ? 0
                : tex.MipLevels;

            // When to use short notation:
            if (node is OTFieldNode &&
                (tex == null ||
                 tex.CreateParams.ColorKey == this.DefaultColorKey &&
                 tex.CreateParams.FixTransparentColors == this.DefaultFixTransparentColors &&
                 tex.CreateParams.MultiplyByAlpha == this.DefaultMultiplyByAlpha &&
                 tex.CreateParams.Compression == this.DefaultCompression &&
                 tex.SampleMode == this.DefaultSampleMode &&
                 tex.UMode == this.DefaultUMode &&
                 tex.VMode == this.DefaultVMode &&
                 tex.PerformanceMode == this.DefaultPerfMode &&
                 mipLevels == this.DefaultMipLevels
                )
            )
            {
                // Short form: the field node holds just the path, and an empty path is written as
                // an empty string rather than converted to Path.
                if (path == "")
                {
                    s.Write(node, "");
                }
                else
                {
                    s.Write(node, (Path)path);
                }
            }
            else
            {
                // Long form: any node that is not already a group is replaced by an empty group
                // node so that named entries can be added.
                var groupNode = node as OTGroupNode ?? OTGroupNode.Replace(
                    node,
                    new string[0],
                    new string[0]
                );

                // Each entry is written when it differs from the factory default or when the node
                // already has that key, so existing keys stay current and untouched defaults stay
                // out of the text. For File, an existing key is overwritten even with an empty
                // path.
                if (path != "" || groupNode.Contains("File"))
                    s.WriteToPath(groupNode, "File", (Path)path);

                if (tex != null)
                {
                    if (mipLevels != this.DefaultMipLevels || groupNode.Contains("MipLevels"))
                    {
                        // Zero is written as the word max, which Read maps back to 0.
                        if (mipLevels == 0)
                            s.WriteToPath(groupNode, "MipLevels", "max");
                        else
                            s.WriteToPath(groupNode, "MipLevels", mipLevels);
                    }

                    if (tex.CreateParams.ColorKey != this.DefaultColorKey || groupNode.Contains("ColorKey"))
                        s.WriteToPath(groupNode, "ColorKey", tex.CreateParams.ColorKey);

                    if (tex.CreateParams.FixTransparentColors != this.DefaultFixTransparentColors ||
                        groupNode.Contains("FixTransparentColors"))
                        s.WriteToPath(groupNode, "FixTransparentColors", tex.CreateParams.FixTransparentColors);

                    if (tex.CreateParams.MultiplyByAlpha != this.DefaultMultiplyByAlpha ||
                        groupNode.Contains("MultiplyByAlpha"))
                        s.WriteToPath(groupNode, "MultiplyByAlpha", tex.CreateParams.MultiplyByAlpha);

                    // Compression counts as non-default only for Immutable textures, because other
                    // modes always resolve to Compression.None on load; an existing key is still
                    // rewritten.
                    if ((tex.PerformanceMode == PerformanceMode.Immutable &&
                         tex.CreateParams.Compression != this.DefaultCompression)
                        || groupNode.Contains("Compression"))
                        s.WriteToPath(groupNode, "Compression", tex.CreateParams.Compression);

                    if (tex.SampleMode != this.DefaultSampleMode || groupNode.Contains("SampleMode"))
                        s.WriteToPath(groupNode, "SampleMode", tex.SampleMode);

                    if (tex.UMode != this.DefaultUMode || groupNode.Contains("UMode"))
                        s.WriteToPath(groupNode, "UMode", tex.UMode);

                    if (tex.VMode != this.DefaultVMode || groupNode.Contains("VMode"))
                        s.WriteToPath(groupNode, "VMode", tex.VMode);

                    if (tex.PerformanceMode != this.DefaultPerfMode || groupNode.Contains("PerformanceMode"))
                        s.WriteToPath(groupNode, "PerformanceMode", tex.PerformanceMode);
                }
            }
        }

        bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return type == typeof(Texture);
        }

        object IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode node, Type type,
            ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            if (node == null) throw new ArgumentNullException(nameof(node));

            AbsolutePath? path = null;

            TextureSampleMode? sampleMode = null;
            int? mipLevels = null;
            IntColor? colorKey = null;
            bool? multiplyByAlpha = null;
            bool? fixTransparentColors = null;
            Compression? compression = null;
            TextureUVMode? uMode = null, vMode = null;
            PerformanceMode? perfMode = null;

            // A field node holds only a path; any other node is cast to OTGroupNode, and options
            // absent from it stay null so that Load fills them from the current defaults.
            if (node is OTFieldNode)
            {
                // Read first as a string so that the empty path Write emits for a null texture
                // leaves path null instead of being parsed as an AbsolutePath.
                var filepath = s.Read<string>(node);
                if (filepath != "")
                    path = s.Read<AbsolutePath>(node);
            }
            else
            {
                var groupNode = (OTGroupNode)node;

                if (groupNode.Contains("File"))
                {
                    var filepath = s.Read<string>(groupNode["File"]);
                    if (filepath != "")
                        path = s.Read<AbsolutePath>(groupNode["File"]);
                }

                if (groupNode.Contains("MipLevels"))
                {
                    // The word max in any letter case means 0; any other value is read as an int.
                    if (s.Read<string>(groupNode["MipLevels"]).Equals("max", StringComparison.InvariantCultureIgnoreCase))
                        mipLevels = 0;
                    else
                        mipLevels = s.Read<int>(groupNode["MipLevels"]);
                }
                if (groupNode.Contains("ColorKey")) colorKey = s.Read<IntColor>(groupNode["ColorKey"]);
                if (groupNode.Contains("FixTransparentColors"))
                    fixTransparentColors = s.Read<bool>(groupNode["FixTransparentColors"]);
                if (groupNode.Contains("MultiplyByAlpha")) multiplyByAlpha = s.Read<bool>(groupNode["MultiplyByAlpha"]);
                if (groupNode.Contains("Compression")) compression = s.Read<Compression>(groupNode["Compression"]);
                if (groupNode.Contains("SampleMode")) sampleMode = s.Read<TextureSampleMode>(groupNode["SampleMode"]);
                // A combined UVMode key sets both axes and takes precedence, so UMode and VMode
                // keys are ignored when it is present. Write never emits UVMode, only UMode and
                // VMode.
                if (groupNode.Contains("UVMode"))
                {
                    uMode = s.Read<TextureUVMode>(groupNode["UVMode"]);
                    vMode = uMode;
                }
                else
                {
                    if (groupNode.Contains("UMode")) uMode = s.Read<TextureUVMode>(groupNode["UMode"]);
                    if (groupNode.Contains("VMode")) vMode = s.Read<TextureUVMode>(groupNode["VMode"]);
                }

                if (groupNode.Contains("PerformanceMode"))
                    perfMode = s.Read<PerformanceMode>(groupNode["PerformanceMode"]);
            }

            // Goes through the path overload without a useExisting argument, so DefaultUseExisting
            // decides whether a reference to an already loaded file with matching settings returns
            // the shared texture.
            return this.Load(
                (string?)(Path?)path,
                mipLevels,
                colorKey,
                multiplyByAlpha,
                fixTransparentColors,
                compression,
                sampleMode,
                uMode,
                vMode,
                perfMode
            )!;
        }

        #endregion
    }
}
