using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

using Halfling.Geometry;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Performance;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
    /// <summary>
    /// Abstract base class for classes that produce <see cref="Texture"/>s.
    /// </summary>
    public abstract partial class TextureFactory : IEnumerable<Texture>, IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer
    {
        #region Protected Constructors

        protected TextureFactory()
        {
            _textures = new List<WeakReference<Texture>>();
        }

        #endregion Protected Constructors

        #region Public Methods

        /// <summary>
        /// Loads a <see cref="Texture"/> from the specified file.
        /// </summary>
        /// <param name="filepath">The file to load.
        /// If this is null or an empty string, null is returned.</param>
        /// <param name="sampleMode">The way the <see cref="Texture"/> should be filtered.</param>
        /// <param name="uvMode">The mode of texture address to use for coordinates outside the [0, 1] range.</param>
        /// <param name="mipLevels">The number of mip levels to generate. Passing zero generates all levels to 1x1.</param>
        /// <param name="colorKey">The <see cref="IntColor"/> to treat as transparency (<see cref="IntColor.Zero"/> by default).
        /// Any pixels in the <see cref="Texture"/> with this <see cref="IntColor"/> will become transparent.</param>
        /// <param name="fixTransparentColors">Whether to adjust the color of transparent pixels.</param>
        /// <param name="preMultiplyByAlpha">Whether color channel values should be premultiplied by the alpha value.
        /// This is ideal for cases like text rendering to prevent border artifacts.</param>
        /// <param name="perfMode">The performance mode of the <see cref="Texture"/>.</param>
        /// <param name="useExisting">Whether to return an already-existing <see cref="Texture"/> that has the same
        /// construction arguments, if one exists, rather than creating a new one from scratch.</param>
        /// <returns>The <see cref="Texture"/> created.</returns>
        public Texture Load(string filepath,
            TextureSampleMode sampleMode = TextureSampleMode.Linear,
            TextureUVMode uvMode = TextureUVMode.Clamp,
            int mipLevels = 0, IntColor colorKey = default(IntColor),
            bool fixTransparentColors = false, bool preMultiplyByAlpha = false,
            PerformanceMode perfMode = PerformanceMode.Immutable, bool useExisting = true)
        {
            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
            { throw new InvalidEnumArgumentException("sampleMode", (int)sampleMode, typeof(TextureSampleMode)); }

            if (!Enum.IsDefined(typeof(TextureUVMode), uvMode))
            { throw new InvalidEnumArgumentException("uvMode", (int)uvMode, typeof(TextureUVMode)); }

            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
            { throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode)); }

            if (string.IsNullOrEmpty(filepath)) { return null; }

            // If a Texture with the same config is already loaded, just return it.
            if (useExisting)
            {
                Texture existing = this.FirstOrDefault(t =>
                    (string)t.CreateParams.FilePath == filepath &&
                    t.CreateParams.ColorKey == colorKey &&
                    t.CreateParams.FixTransparentColors == fixTransparentColors &&
                    t.CreateParams.PreMultiplyByAlpha == preMultiplyByAlpha &&
                    t.SampleMode == sampleMode &&
                    t.UVMode == uvMode &&
                    t.PerformanceMode == perfMode &&
                    (t.MipLevels == mipLevels || (mipLevels == 0 && t.MipLevels == Texture.GetMipLevelsForSize(t.ActualSize)))
                    );
                if (existing != null) { return existing; }
            }

            // Load the Bitmap from the file.
            using (Bitmap bmp = new Bitmap(filepath))
            {
                Texture tex = CreateTexture(bmp, new AbsolutePath(filepath), sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode);

                // Remember this Texture.
                _textures.Add(new WeakReference<Texture>(tex));

                return tex;
            }
        }

        /// <summary>
        /// Creates a new <see cref="Texture"/> from the specified <see cref="Bitmap"/>.
        /// </summary>
        /// <param name="bmp">The <see cref="Bitmap"/> to use as the data source for the <see cref="Texture"/>.
        /// If this is null, null is returned.</param>
        /// <param name="sampleMode">The way the <see cref="Texture"/> should be filtered.</param>
        /// <param name="uvMode">The mode of texture address to use for coordinates outside the [0, 1] range.</param>
        /// <param name="mipLevels">The number of mip levels to generate. Passing zero generates all levels to 1x1.</param>
        /// <param name="colorKey">The <see cref="IntColor"/> to treat as transparency (<see cref="IntColor.Zero"/> by default).
        /// Any pixels in the <see cref="Texture"/> with this <see cref="IntColor"/> will become transparent.</param>
        /// <param name="fixTransparentColors">Whether to adjust the color of transparent pixels.</param>
        /// <param name="preMultiplyByAlpha">Whether color channel values should be premultiplied by the alpha value.
        /// This is ideal for cases like text rendering to prevent border artifacts.</param>
        /// <param name="perfMode">The performance mode of the <see cref="Texture"/>.</param>
        /// <returns>The <see cref="Texture"/> created.</returns>
        public Texture Create(Bitmap bmp,
            TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 0,
            IntColor colorKey = default(IntColor), bool fixTransparentColors = false, bool preMultiplyByAlpha = false,
            PerformanceMode perfMode = PerformanceMode.Immutable)
        {
            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
            { throw new InvalidEnumArgumentException("sampleMode", (int)sampleMode, typeof(TextureSampleMode)); }

            if (!Enum.IsDefined(typeof(TextureUVMode), uvMode))
            { throw new InvalidEnumArgumentException("uvMode", (int)uvMode, typeof(TextureUVMode)); }

            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
            { throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode)); }

            if (bmp == null) { return null; }

            Texture tex = CreateTexture(bmp, null, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode);

            // Remember this Texture.
            _textures.Add(new WeakReference<Texture>(tex));

            return tex;
        }

        /// <summary>
        /// Creates a new <see cref="Texture"/> from the specified <see cref="Fast2DArray{IntColor}"/>.
        /// </summary>
        /// <param name="array">The <see cref="Fast2DArray{IntColor}"/> to use as the data source for the <see cref="Texture"/>.
        /// If this is null, null is returned.</param>
        /// <param name="sampleMode">The way the <see cref="Texture"/> should be filtered.</param>
        /// <param name="uvMode">The mode of texture address to use for coordinates outside the [0, 1] range.</param>
        /// <param name="mipLevels">The number of mip levels to generate. Passing zero generates all levels to 1x1.</param>
        /// <param name="colorKey">The <see cref="IntColor"/> to treat as transparency (<see cref="IntColor.Zero"/> by default).
        /// Any pixels in the <see cref="Texture"/> with this <see cref="IntColor"/> will become transparent.</param>
        /// <param name="fixTransparentColors">Whether to adjust the color of transparent pixels.</param>
        /// <param name="preMultiplyByAlpha">Whether color channel values should be premultiplied by the alpha value.
        /// This is ideal for cases like text rendering to prevent border artifacts.</param>
        /// <param name="perfMode">The performance mode of the <see cref="Texture"/>.</param>
        /// <returns>The <see cref="Texture"/> created.</returns>
        public Texture Create(Fast2DArray<IntColor> array,
            TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 0,
            IntColor colorKey = default(IntColor), bool fixTransparentColors = false, bool preMultiplyByAlpha = false,
            PerformanceMode perfMode = PerformanceMode.Immutable)
        {
            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
            { throw new InvalidEnumArgumentException("sampleMode", (int)sampleMode, typeof(TextureSampleMode)); }

            if (!Enum.IsDefined(typeof(TextureUVMode), uvMode))
            { throw new InvalidEnumArgumentException("uvMode", (int)uvMode, typeof(TextureUVMode)); }

            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
            { throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode)); }

            if (array == null) { return null; }

            Texture tex = CreateTexture(array, null, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode);

            // Remember this Texture.
            _textures.Add(new WeakReference<Texture>(tex));

            return tex;
        }

        /// <summary>
        /// Creates a new <see cref="Texture"/> of the specified size.
        /// </summary>
        /// <param name="size">The size of the <see cref="Texture"/>.
        /// Must have X and Y values of at least 1.</param>
        /// <param name="sampleMode">The way the Texture should be filtered.</param>
        /// <param name="uvMode">The mode of texture address to use for coordinates outside the [0, 1] range.</param>
        /// <param name="mipLevels">The number of mip levels to generate (0 generates all levels to 1x1).</param>
        /// <param name="perfMode">The performance mode of the <see cref="Texture"/>.</param>
        /// <returns>The <see cref="Texture"/> created.</returns>
        public Texture Create(IntVector2D size,
            TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp,
            int mipLevels = 0, PerformanceMode perfMode = PerformanceMode.Static)
        {
            if (size.X < 1 || size.Y < 1) { throw new ArgumentException("Size must be at least 1x1.", "size"); }

            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
            { throw new InvalidEnumArgumentException("sampleMode", (int)sampleMode, typeof(TextureSampleMode)); }

            if (!Enum.IsDefined(typeof(TextureUVMode), uvMode))
            { throw new InvalidEnumArgumentException("uvMode", (int)uvMode, typeof(TextureUVMode)); }

            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
            { throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode)); }

            if (perfMode == PerformanceMode.Immutable)
            { throw new ArgumentException("Cannot create immutable textures without specifying initial pixel data.", "perfMode"); }

            Texture tex = CreateTexture(size, sampleMode, uvMode, mipLevels, perfMode);

            // Remember this Texture.
            _textures.Add(new WeakReference<Texture>(tex));

            return tex;
        }

        #endregion Public Methods

        #region Private Fields

        private readonly List<WeakReference<Texture>> _textures;

        #endregion Private Fields

        #region Private Methods

        #region IEnumerable Members

        public IEnumerator<Texture> GetEnumerator()
        {
            for (int i = 0; i < _textures.Count;)
            {
                Texture tex;
                if (_textures[i].TryGetTarget(out tex))
                {
                    yield return tex;
                    ++i;
                    continue;
                }

                _textures.RemoveAt(i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        { return GetEnumerator(); }

        #endregion IEnumerable Members

        #region IGenericSerializer Members

        bool IGenericSerializer.CanWrite(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            return typeof(Texture).IsAssignableFrom(type);
        }

        void IGenericSerializer.Write(GenericSerialWriter writer,
            object obj, Type type, ProgressTracker progressTracker)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }

            Texture tex = (Texture)obj;

            // Exception if the Texture was not created with a file.
            string filepath = tex == null ? "" : (string)tex.CreateParams.FilePath;
            if (filepath == null)
            { throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file."); }

            // Write the filepath.
            writer.Write("File", (Path)filepath);

            // If not empty, write the rest of the info.
            if (filepath != "")
            {
                writer.Write("SampleMode", tex == null ? TextureSampleMode.Linear : tex.SampleMode);
                writer.Write("UVMode", tex == null ? TextureUVMode.Clamp : tex.UVMode);

                // If default MipLevels (value for the texture's size), write 0.
                int mipLevels = tex == null || tex.MipLevels == Texture.GetMipLevelsForSize(tex.ActualSize) ? 0 : tex.MipLevels;
                writer.Write("MipLevels", mipLevels);

                writer.Write("ColorKey", tex == null ? Color.Zero : (Color)tex.CreateParams.ColorKey);
                writer.Write("FixTransparentColors", tex?.CreateParams.FixTransparentColors ?? false);
                writer.Write("PreMultiplyByAlpha", tex?.CreateParams.PreMultiplyByAlpha ?? false);
                writer.Write("PerformanceMode", tex?.PerformanceMode ?? PerformanceMode.Immutable);
            }
        }

        #endregion IGenericSerializer Members

        #region IObjectTextSerializer Members

        bool IObjectTextSerializer.CanWrite(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            return typeof(Texture).IsAssignableFrom(type);
        }

        void IObjectTextSerializer.Write(ObjectTextSerializer s, INode node,
            object obj, Type type, ProgressTracker progressTracker)
        {
            if (s == null) { throw new ArgumentNullException("s"); }
            if (node == null) { throw new ArgumentNullException("node"); }

            Texture tex = (Texture)obj;

            // Exception if the Texture was not created with a file.
            string filepath = tex == null ? "" : (string)tex.CreateParams.FilePath;
            if (filepath == null)
            { throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file."); }

            // If default MipLevels (value for the texture's size), write 0.
            int mipLevels = tex == null || tex.MipLevels == Texture.GetMipLevelsForSize(tex.ActualSize) ? 0 : tex.MipLevels;

            if (node is Field)
            {
                // If default Texture settings...
                if (tex == null || ((Color)tex.CreateParams.ColorKey == Color.Zero && !tex.CreateParams.FixTransparentColors &&
                    !tex.CreateParams.PreMultiplyByAlpha && tex.SampleMode == TextureSampleMode.Linear &&
                    tex.UVMode == TextureUVMode.Clamp && mipLevels == 0 && tex.PerformanceMode == PerformanceMode.Immutable))
                {
                    // If empty, just write empty String.
                    if (filepath == "") { s.Write(node, ""); return; }

                    // Otherwise, just write the filepath.
                    s.Write(node, (Path)filepath); return;
                }
            }

            // Need to use a Group node.
            Group group = node as Group ?? Group.Replace(node);

            // Write filepath.
            if (filepath != "" || group.Contains("File")) { s.Write(group, "File", (Path)filepath); }

            // If there is a Texture...
            if (tex != null)
            {
                // If the sample mode is different, write it.
                if (tex.SampleMode != TextureSampleMode.Linear || group.Contains("SampleMode"))
                { s.Write(group, "SampleMode", tex.SampleMode); }

                // If the UV mode is different, write it.
                if (tex.UVMode != TextureUVMode.Clamp || group.Contains("UVMode"))
                { s.Write(group, "UVMode", tex.UVMode); }

                // If there are more MipLevels than the default for the Texture's size, write it.
                if (mipLevels != 0 || group.Contains("MipLevels")) { s.Write(group, "MipLevels", mipLevels); }

                // If the ColorKey is different, write it.
                if ((Color)tex.CreateParams.ColorKey != Color.Zero || group.Contains("ColorKey"))
                { s.Write(group, "ColorKey", tex.CreateParams.ColorKey); }

                // If the FixTransparentColors setting is different, write it.
                if (tex.CreateParams.FixTransparentColors || group.Contains("FixTransparentColors"))
                { s.Write(group, "FixTransparentColors", tex.CreateParams.FixTransparentColors); }

                // If the PreMultiplyByAlpha setting is different, write it.
                if (tex.CreateParams.PreMultiplyByAlpha || group.Contains("PreMultiplyByAlpha"))
                { s.Write(group, "PreMultiplyByAlpha", tex.CreateParams.PreMultiplyByAlpha); }

                // If the PerformanceMode is different, write it.
                if (tex.PerformanceMode != PerformanceMode.Immutable || group.Contains("PerformanceMode"))
                { s.Write(group, "PerformanceMode", tex.PerformanceMode); }
            }
        }

        #endregion IObjectTextSerializer Members

        #region IGenericDeserializer Members

        bool IGenericDeserializer.CanRead(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            return type == typeof(Texture);
        }

        object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            if (reader == null) { throw new ArgumentNullException("reader"); }

            // Read the filepath.
            string filepath = reader.Read<string>("File");

            // If we have a file...
            if (!string.IsNullOrEmpty(filepath))
            {
                // Read extra info.
                TextureSampleMode sampleMode = reader.Read<TextureSampleMode>("SampleMode");
                TextureUVMode uvMode = reader.Read<TextureUVMode>("UVMode");
                int mipLevels = reader.Read<int>("MipLevels");
                IntColor colorKey = reader.Read<IntColor>("ColorKey");
                bool fixTransparentColors = reader.Read<bool>("FixTransparentColors");
                bool preMultiplyByAlpha = reader.Read<bool>("PreMultiplyByAlpha");
                PerformanceMode performanceMode = reader.Read<PerformanceMode>("PerformanceMode");
                return Load(filepath, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, performanceMode);
            }

            // No file, so there is no Texture.
            return Load(filepath);
        }

        #endregion IGenericDeserializer Members

        #region IObjectTextDeserializer Members

        bool IObjectTextDeserializer.CanRead(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            return type == typeof(Texture);
        }

        object IObjectTextDeserializer.Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            if (s == null) { throw new ArgumentNullException("s"); }
            if (node == null) { throw new ArgumentNullException("node"); }

            AbsolutePath filepath = null;
            TextureSampleMode sampleMode = TextureSampleMode.Linear;
            TextureUVMode uvMode = TextureUVMode.Clamp;
            int mipLevels = 0;
            IntColor colorKey = IntColor.Zero;
            bool fixTransparentColors = false;
            bool preMultiplyByAlpha = false;
            PerformanceMode performanceMode = PerformanceMode.Immutable;
            if (node is Field)
            { if (s.Read<string>(node) != "") { filepath = s.Read<AbsolutePath>(node); } }
            else
            {
                Group group = (Group)node;

                if (group.Contains("File")) { if (s.Read<string>(group["File"]) != "") { filepath = s.Read<AbsolutePath>(group["File"]); } }

                if (group.Contains("SampleMode")) { sampleMode = s.Read<TextureSampleMode>(group["SampleMode"]); }
                if (group.Contains("UVMode")) { uvMode = s.Read<TextureUVMode>(group["UVMode"]); }
                if (group.Contains("MipLevels")) { mipLevels = s.Read<int>(group["MipLevels"]); }
                if (group.Contains("ColorKey")) { colorKey = s.Read<IntColor>(group["ColorKey"]); }
                if (group.Contains("FixTransparentColors")) { fixTransparentColors = s.Read<bool>(group["FixTransparentColors"]); }
                if (group.Contains("PreMultiplyByAlpha")) { preMultiplyByAlpha = s.Read<bool>(group["PreMultiplyByAlpha"]); }
                if (group.Contains("PerformanceMode")) { performanceMode = s.Read<PerformanceMode>(group["PerformanceMode"]); }
            }

            return Load((string)(Path)filepath, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, performanceMode);
        }

        #endregion IObjectTextDeserializer Members

        #endregion Private Methods
    }
}
