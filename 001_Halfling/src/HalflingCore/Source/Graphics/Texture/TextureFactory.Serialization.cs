/*
 * Textures are written to and read from ObjectText nodes as the source file path plus any load
 * parameter that differs from the factory defaults. Write picks one of two shapes. A bare field
 * node holds only the path when every parameter is at its default; otherwise a group node gets one
 * child per non-default or already present key. Read accepts either shape and leaves missing keys
 * null. It then hands everything to Load, which fills the nulls from the factory defaults. A mip
 * level count of 0 stands for the computed maximum and appears in text as "max".
 */
using Halfling.IO;
using Halfling.ObjectText;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;


namespace Halfling.Graphics
{
    /// <summary>
    /// Factory class for creating textures.
    /// </summary>
    partial class TextureFactory : Serialization.Base.IBaseSerializer<Serialization.ObjectText.ObjectTextSerializer,
        ObjectText.IOTNode>,
        Serialization.Base.IBaseDeserializer<Serialization.ObjectText.ObjectTextSerializer, ObjectText.IOTNode>
    {
        /// <summary>
        /// Any type assignable to Texture is accepted here, whereas CanRead only accepts exactly
        /// Texture.
        /// </summary>
        bool Serialization.Base.IBaseSerializer<Serialization.ObjectText.ObjectTextSerializer, ObjectText.IOTNode>
            .CanWrite(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            return typeof(Texture).IsAssignableFrom(type);
        }

        void Serialization.Base.IBaseSerializer<Serialization.ObjectText.ObjectTextSerializer, ObjectText.IOTNode>
            .Write(Serialization.ObjectText.ObjectTextSerializer s, ObjectText.IOTNode node, object obj, Type type,
            Serialization.ProgressTracker progressTracker)
        {
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            // The object may be null. A null texture is written as an empty path, which Read turns
            // back into a null file path.
            var tex = (Texture)obj;
            string filepath = tex != null ? (string)(Halfling.IO.Path)tex.CreateParams.FilePath : "";
            // A null result from the path conversion means the texture has no file to reload from,
            // so it cannot be described in text and writing fails.
            if (filepath == null)
            {
                throw new Serialization.SerializeException(
                    "Cannot serialize the path of a Texture that was not originally created from a file.");
            }
            // A mip count equal to the maximum for ActualSize is stored as 0 so it round-trips as
            // "max". For example, if the maximum is 9, a texture with 9 levels stores 0, while one
            // with 4 levels stores 4.
            var mipLevels = tex != null && tex.MipLevels != TextureData.CalculateMaxMipmapLevels(tex.ActualSize)
                ? tex.MipLevels : 0;

            // If the node is a field node, check if we need to write an extended group node for parameters.
            if (node is OTFieldNode)
            {
                // The compact field form is used only when every parameter equals its default,
                // because Read's field-node branch recovers nothing but the path.
                if (tex == null || (tex.CreateParams.ColorKey == DefaultColorKey
                    && tex.CreateParams.FixTransparentColors == DefaultFixTransparentColors
                    && tex.CreateParams.MultiplyByAlpha == DefaultMultiplyByAlpha
                    && tex.CreateParams.Compression == DefaultCompression
                    && tex.SampleMode == DefaultSampleMode
                    && tex.UMode == DefaultUMode
                    && tex.VMode == DefaultVMode
                    && tex.PerformanceMode == DefaultPerfMode
                    && mipLevels == DefaultMipLevels))
                {
                    // The empty case is written as a plain string rather than a Path, and Read
                    // checks for "" before parsing a path.
                    if (filepath == "")
                    {
                        s.Write(node, "");
                    }
                    else
                    {
                        s.Write(node, (Halfling.IO.Path)filepath);
                    }
                    return;
                }
            }

            // Make it into a group node to add parameters.
            var gnode = node as OTGroupNode ?? OTGroupNode.Replace(node);

            // Keys already present in the node are rewritten even when their value is now the
            // default, so an earlier non-default value is not left behind.
            if (filepath != "" || gnode.Contains("File"))
            {
                s.WriteToPath(gnode, "File", (Halfling.IO.Path)filepath);
            }
            if (tex != null)
            {
                if (mipLevels != DefaultMipLevels || gnode.Contains("MipLevels"))
                {
                    // 0 is written as "max", the token Read maps back to 0.
                    if (mipLevels == 0)
                    {
                        s.WriteToPath(gnode, "MipLevels", "max");
                    }
                    else
                    {
                        s.WriteToPath(gnode, "MipLevels", mipLevels);
                    }
                }
                if (tex.CreateParams.ColorKey != DefaultColorKey || gnode.Contains(nameof(tex.CreateParams.ColorKey)))
                {
                    s.WriteToPath(gnode, nameof(tex.CreateParams.ColorKey), tex.CreateParams.ColorKey);
                }
                if (tex.CreateParams.FixTransparentColors != DefaultFixTransparentColors
                    || gnode.Contains(nameof(tex.CreateParams.FixTransparentColors)))
                {
                    s.WriteToPath(gnode, nameof(tex.CreateParams.FixTransparentColors),
                        tex.CreateParams.FixTransparentColors);
                }
                if (tex.CreateParams.MultiplyByAlpha != DefaultMultiplyByAlpha
                    || gnode.Contains(nameof(tex.CreateParams.MultiplyByAlpha)))
                {
                    s.WriteToPath(gnode, nameof(tex.CreateParams.MultiplyByAlpha), tex.CreateParams.MultiplyByAlpha);
                }
                // Compression is only emitted for immutable textures unless the key already
                // exists. When it is absent, Load picks None for non-immutable modes anyway.
                if ((tex.PerformanceMode == PerformanceMode.Immutable
                    && tex.CreateParams.Compression != DefaultCompression)
                    || gnode.Contains(nameof(tex.CreateParams.Compression)))
                {
                    s.WriteToPath(gnode, nameof(tex.CreateParams.Compression), tex.CreateParams.Compression);
                }
                if (tex.SampleMode != DefaultSampleMode || gnode.Contains(nameof(tex.SampleMode)))
                {
                    s.WriteToPath(gnode, nameof(tex.SampleMode), tex.SampleMode);
                }
                // U and V are always written as separate keys. Read also accepts a combined UVMode
                // key, which this method never emits.
                if (tex.UMode != DefaultUMode || gnode.Contains(nameof(tex.UMode)))
                {
                    s.WriteToPath(gnode, nameof(tex.UMode), tex.UMode);
                }
                if (tex.VMode != DefaultVMode || gnode.Contains(nameof(tex.VMode)))
                {
                    s.WriteToPath(gnode, nameof(tex.VMode), tex.VMode);
                }
                if (tex.PerformanceMode != DefaultPerfMode || gnode.Contains(nameof(tex.PerformanceMode)))
                {
                    s.WriteToPath(gnode, nameof(tex.PerformanceMode), tex.PerformanceMode);
                }
            }
        }

        bool Serialization.Base.IBaseDeserializer<Serialization.ObjectText.ObjectTextSerializer, ObjectText.IOTNode>
            .CanRead(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            return type == typeof(Texture);
        }

        object Serialization.Base.IBaseDeserializer<Serialization.ObjectText.ObjectTextSerializer, ObjectText.IOTNode>
            .Read(Serialization.ObjectText.ObjectTextSerializer s, ObjectText.IOTNode node, Type type,
            Serialization.ProgressTracker progressTracker)
        {
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            // Every value starts null so that any key missing from the node falls back to the
            // factory default inside Load.
            AbsolutePath filepath = null;
            TextureSampleMode? sampleMode = null;
            int? mipLevels = null;
            IntColor? colorKey = null;
            bool? multiplyByAlpha = null;
            bool? fixTransparentColors = null;
            Compression? compression = null;
            TextureUVMode? uMode = null, vMode = null;
            PerformanceMode? perfMode = null;
            if (node is OTFieldNode)
            {
                // A field node carries only the path. It is read as a string first so the empty
                // case can be detected before parsing as an AbsolutePath.
                var file = s.Read<string>(node);
                if (file != "")
                {
                    // An empty string leaves filepath null, which is how Write records a null
                    // texture.
                    filepath = s.Read<AbsolutePath>(node);
                }
            }
            else
            {
                var gnode = (OTGroupNode)node;
                if (gnode.Contains("File"))
                {
                    var file = s.Read<string>(gnode["File"]);
                    if (file != "")
                    {
                        filepath = s.Read<AbsolutePath>(gnode["File"]);
                    }
                }

                if (gnode.Contains("MipLevels"))
                {
                    var levelsStr = s.Read<string>(gnode["MipLevels"]);
                    // "max" in any letter case becomes 0, meaning the maximum mip count. Any other
                    // text must parse as an int.
                    if (levelsStr.Equals("max", StringComparison.InvariantCultureIgnoreCase))
                    {
                        mipLevels = 0;
                    }
                    else
                    {
                        mipLevels = s.Read<int>(gnode["MipLevels"]);
                    }
                }
                if (gnode.Contains("ColorKey"))
                {
                    colorKey = s.Read<IntColor>(gnode["ColorKey"]);
                }
                if (gnode.Contains("FixTransparentColors"))
                {
                    fixTransparentColors = s.Read<bool>(gnode["FixTransparentColors"]);
                }
                if (gnode.Contains("MultiplyByAlpha"))
                {
                    multiplyByAlpha = s.Read<bool>(gnode["MultiplyByAlpha"]);
                }
                if (gnode.Contains("Compression"))
                {
                    compression = s.Read<Compression>(gnode["Compression"]);
                }
                if (gnode.Contains("SampleMode"))
                {
                    sampleMode = s.Read<TextureSampleMode>(gnode["SampleMode"]);
                }
                // A combined UVMode key sets both axes and takes precedence, so separate UMode and
                // VMode keys are ignored when it is present.
                if (gnode.Contains("UVMode"))
                {
                    uMode = s.Read<TextureUVMode>(gnode["UVMode"]);
                    vMode = uMode;
                }
                else
                {
                    if (gnode.Contains("UMode"))
                    {
                        uMode = s.Read<TextureUVMode>(gnode["UMode"]);
                    }
                    if (gnode.Contains("VMode"))
                    {
                        vMode = s.Read<TextureUVMode>(gnode["VMode"]);
                    }
                }
                if (gnode.Contains("PerformanceMode"))
                {
                    perfMode = s.Read<PerformanceMode>(gnode["PerformanceMode"]);
                }
            }

            // Load replaces each null with the factory default. useExisting is not passed, so the
            // factory's caching default decides whether an existing texture with the same path and
            // parameters is returned instead of a new one.
            return Load((string)(Halfling.IO.Path)filepath, mipLevels, colorKey, multiplyByAlpha, fixTransparentColors,
                compression, sampleMode, uMode, vMode, perfMode);
        }
    }
}
