using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Bitmap = System.Drawing.Bitmap;
using Color = Halfling.Graphics.Color;

namespace Halfling.Factories
{
    /// <summary>
    /// Texture factory.
    /// </summary>
    public class TextureFactory :
        ITextureFactory, IGenericSerializer, IGenericDeserializer, IObjectTextSerializer, IObjectTextDeserializer
    {
        private readonly Renderer _ren;

        private readonly List<WeakReference<Texture>> _textures =
            new List<WeakReference<Texture>>();

        /// <summary>
        /// Initializes a new texture factory that uses the given renderer
        /// to create textures.
        /// </summary>
        /// <param name="ren">Graphics renderer</param>
        /// <exception cref="ArgumentNullException">if the renderer is null.</exception>
        public TextureFactory(Renderer ren)
        {
            if (ren == null)
                throw new ArgumentNullException(nameof(ren));

            _ren = ren;
        }

        /// <summary>
        /// Creates a new texture using the supplied information.
        /// If the texture for the given filename is already
        /// open, then the existing texture is returned. While
        /// the texture is in use, it is cached and reused so
        /// that it the texture resource is only used once.
        /// </summary>
        /// <param name="filename">Path of the file to load. May be 
        /// absolute or relative.</param>
        /// <param name="sampleMode">Sample mode. Only applies when
        /// the texture is rendered at least twice its original size.</param>
        /// <param name="mipLevels">Mip map levels to generate. 
        /// This improves performance when the texture is rendered
        /// &lt;= 50% of its original size, but it reduces image 
        /// quality a little bit between 50% and 99% so only 
        /// use this for textures
        /// that will frequently be rendered less than 50% of
        /// their actual size.</param>
        /// <param name="colorKey">Source color to make transparent.</param>
        /// <param name="fixTransparentColors">Fix transparent colors.</param>
        /// <param name="preMultiplyByAlpha">Pre-multiply colors by alpha.</param>
        /// <returns>Gets the texture.</returns>
        public Texture Create(string filename,
            TextureSampleMode sampleMode = TextureSampleMode.Linear,
            int mipLevels = 0, IntColor colorKey = default(IntColor),
            bool fixTransparentColors = false, bool preMultiplyByAlpha = false)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            var existing = Find(filename, sampleMode, mipLevels, (Color) colorKey, fixTransparentColors, preMultiplyByAlpha);
            if (existing != null)
                return existing;

            var created = _ren.CreateTexture(filename, sampleMode, mipLevels, colorKey, fixTransparentColors,
                preMultiplyByAlpha);
            Store(created);
            return created;
        }

        /// <summary>
        /// Creates a new texture using the supplied information.
        /// </summary>
        /// <param name="bmp">Bitmap to load into the texture.</param>
        /// <param name="sampleMode">Sample mode. Only applies when
        /// the texture is rendered at least twice its original size.</param>
        /// <param name="mipLevels">Mip map levels to generate. 
        /// This improves performance when the texture is rendered
        /// &lt;= 50% of its original size, but it reduces image 
        /// quality a little bit between 50% and 99% so only 
        /// use this for textures
        /// that will frequently be rendered less than 50% of
        /// their actual size.</param>
        /// <param name="colorKey">Source color to make transparent.</param>
        /// <param name="fixTransparentColors">Fix transparent colors.</param>
        /// <param name="preMultiplyByAlpha">Pre-multiply colors by alpha.</param>
        /// <returns>Gets the texture.</returns>
        public Texture Create(Bitmap bmp,
            TextureSampleMode sampleMode = TextureSampleMode.Linear,
            int mipLevels = 0, IntColor colorKey = default(IntColor),
            bool fixTransparentColors = false,
            bool preMultiplyByAlpha = false)
        {
            return _ren.CreateTexture(bmp, sampleMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha);
        }

        /// <summary>
        /// Creates a new texture using the supplied information.
        /// </summary>
        /// <param name="array">Array to load into the texture.</param>
        /// <param name="sampleMode">Sample mode. Only applies when
        /// the texture is rendered at least twice its original size.</param>
        /// <param name="mipLevels">Mip map levels to generate. 
        /// This improves performance when the texture is rendered
        /// &lt;= 50% of its original size, but it reduces image 
        /// quality a little bit between 50% and 99% so only 
        /// use this for textures
        /// that will frequently be rendered less than 50% of
        /// their actual size.</param>
        /// <param name="colorKey">Source color to make transparent.</param>
        /// <param name="fixTransparentColors">Fix transparent colors.</param>
        /// <param name="preMultiplyByAlpha">Pre-multiply colors by alpha.</param>
        /// <returns>Gets the texture.</returns>
        public Texture Create(Fast2DArray<IntColor> array,
            TextureSampleMode sampleMode = TextureSampleMode.Linear,
            int mipLevels = 0, IntColor colorKey = default(IntColor),
            bool fixTransparentColors = false, bool preMultiplyByAlpha = false)
        {
            return _ren.CreateTexture(array, sampleMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha);
        }

        /// <summary>
        /// Creates a new texture of the given size with 
        /// nothing initially loaded into it.
        /// </summary>
        /// <param name="size">Initial size of the texture</param>
        /// <param name="sampleMode">Sample mode. Only applies when
        /// the texture is rendered at least twice its original size.</param>
        /// <param name="mipLevels">Mip map levels to generate. 
        /// This improves performance when the texture is rendered
        /// &lt;= 50% of its original size, but it reduces image 
        /// quality a little bit between 50% and 99% so only 
        /// use this for textures
        /// that will frequently be rendered less than 50% of
        /// their actual size.</param>
        /// <returns>Gets the texture.</returns>
        public Texture Create(IntVector2D size,
            TextureSampleMode sampleMode = TextureSampleMode.Linear,
            int mipLevels = 0)
        {
            return _ren.CreateTexture(size, sampleMode, mipLevels);
        }

        /// <summary>
        /// Stores the given texture in this factory.
        /// </summary>
        /// <param name="tex">Texture to store.</param>
        public void Store(Texture tex)
        {
            if (tex == null)
                return;

            var weakRef = new WeakReference<Texture>(tex, false);
            _textures.Add(weakRef);
        }

        /// <summary>
        /// Removes the given texture from being stored
        /// in this factory.
        /// </summary>
        /// <param name="tex">Texture to remove.</param>
        /// <returns>True if the texture was removed
        /// from this factory.</returns>
        public bool Remove(Texture tex)
        {
            if (tex == null)
                return false;

            bool removed = false;
            _textures.RemoveAll(wr =>
            {
                Texture t;
                if (!wr.TryGetTarget(out t))
                {
                    return true;
                }
                if (ReferenceEquals(t, tex))
                {
                    removed = true;
                    return true;
                }
                return false;
            });
            return removed;
        }

        /// <summary>
        /// Sees if a texture has already been created
        /// for the given filename.
        /// </summary>
        /// <param name="filename">Filename to search for.</param>
        /// <returns>Gets the found texture, if any.</returns>
        public Texture Find(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Texture found = null;
            var cleanup = new List<WeakReference<Texture>>();
            var filePath = new AbsolutePath(filename);
            foreach (var weakRef in _textures)
            {
                Texture t;
                if (weakRef.TryGetTarget(out t))
                {
                    if (found == null && t.CreateParams.FilePath == filePath)
                    {
                        found = t;
                    }
                }
                else
                {
                    cleanup.Add(weakRef);
                }
            }

            foreach (var dead in cleanup)
            {
                _textures.Remove(dead);
            }

            return found;
        }

        /// <summary>
        /// Sees if a texture has already been created
        /// for the given filename.
        /// </summary>
        /// <param name="filename">Filename to search for.</param>
        /// <param name="sampleMode">Sample mode. Only applies when
        /// the texture is rendered at least twice its original size.</param>
        /// <param name="mipLevels">Mip map levels to generate. 
        /// This improves performance when the texture is rendered
        /// &lt;= 50% of its original size, but it reduces image 
        /// quality a little bit between 50% and 99% so only 
        /// use this for textures
        /// that will frequently be rendered less than 50% of
        /// their actual size.</param>
        /// <param name="colorKey">Source color to make transparent.</param>
        /// <param name="fixTransparentColors">Fix transparent colors.</param>
        /// <param name="preMultiplyByAlpha">Pre-multiply colors by alpha.</param>
        /// <returns>Gets the found texture, if any.</returns>
        public Texture Find(string filename,
            TextureSampleMode sampleMode,
            int mipLevels, Color colorKey, bool fixTransparentColors, bool preMultiplyByAlpha)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Texture found = null;
            var cleanup = new List<WeakReference<Texture>>();
            var filePath = new AbsolutePath(filename);
            foreach (var weakRef in _textures)
            {
                Texture t;
                if (weakRef.TryGetTarget(out t))
                {
                    if (found == null && t.CreateParams.FilePath == filePath &&
                        (Color) t.CreateParams.ColorKey == colorKey &&
                        t.CreateParams.FixTransparentColors == fixTransparentColors &&
                        t.CreateParams.PreMultiplyByAlpha == preMultiplyByAlpha &&
                        t.SampleMode == sampleMode &&
                        (t.MipLevels == mipLevels ||
                         (mipLevels == 0 && t.MipLevels == Texture.GetMipLevelsForSize(t.ActualSize))))
                    {
                        found = t;
                    }
                }
                else
                {
                    cleanup.Add(weakRef);
                }
            }

            foreach (var dead in cleanup)
            {
                _textures.Remove(dead);
            }

            return found;
        }


        public bool CanWrite(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return typeof(Texture).IsAssignableFrom(type);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type,
            ProgressTracker progressTracker)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            var tex = (Texture) obj;
            string filePath = tex != null ? (string) tex.CreateParams.FilePath : "";
            if (filePath == null)
            {
                throw new SerializeException("Cannot serialize the path of a Texture that " +
                                             "was not originally created from a file.");
            }

            writer.Write("File", (Path) filePath);

            // Can only load sample settings if we have a file.
            if (filePath != "")
            {
                writer.Write("SampleMode", tex?.SampleMode ?? TextureSampleMode.Nearest);
                var mipLevels = tex != null && tex.MipLevels != Texture.GetMipLevelsForSize(tex.ActualSize) ?
                    tex.MipLevels : 0;
                writer.Write("MipLevels", tex?.MipLevels ?? mipLevels);
                writer.Write("ColorKey", tex != null ? (Color) tex.CreateParams.ColorKey : Color.Zero);
                writer.Write("FixTransparentColors", tex?.CreateParams.FixTransparentColors ?? false);
                writer.Write("PreMultiplyByAlpha", tex?.CreateParams.PreMultiplyByAlpha ?? false);
            }
        }

        public void Write(ObjectTextSerializer s, ObjectText.INode node, object obj, Type type,
            ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            var tex = (Texture) obj;
            string filePath = tex != null ? (string) tex.CreateParams.FilePath : "";
            if (filePath == null)
            {
                throw new SerializeException("Cannot serialize the path of a Texture that " +
                                             "was not originally created from a file.");
            }
            int mipLevels = tex != null && tex.MipLevels != Texture.GetMipLevelsForSize(tex.ActualSize) ?
                tex.MipLevels : 0;
            bool simplifyTex = node is ObjectText.Field &&
                               (tex == null ||
                                ((Color) tex.CreateParams.ColorKey == Color.Zero &&
                                 !tex.CreateParams.FixTransparentColors &&
                                 !tex.CreateParams.PreMultiplyByAlpha &&
                                 tex.SampleMode == TextureSampleMode.Linear &&
                                 mipLevels == 0));
            if (simplifyTex)
            {
                if (filePath == "")
                {
                    s.Write(node, "");
                }
                else
                {
                    s.Write(node, (Path) filePath);
                }
            }
            else
            {
                var grp = node as ObjectText.Group;
                if (grp == null)
                {
                    grp = ObjectText.Group.Replace(node);
                }

                if (filePath != "" || grp.Contains("File"))
                {
                    s.Write(grp, "File", (Path) filePath);
                }
                if (tex != null)
                {
                    if (tex.SampleMode != TextureSampleMode.Linear || grp.Contains("SampleMode"))
                    {
                        s.Write(grp, "SampleMode", tex.SampleMode);
                    }
                    if (mipLevels != 0 || grp.Contains("MipLevels"))
                    {
                        s.Write(grp, "MipLevels", mipLevels);
                    }
                    if ((Color) tex.CreateParams.ColorKey != Color.Zero || grp.Contains("ColorKey"))
                    {
                        s.Write(grp, "ColorKey", tex.CreateParams.ColorKey);
                    }
                    if (tex.CreateParams.FixTransparentColors || grp.Contains("FixTransparentColors"))
                    {
                        s.Write(grp, "FixTransparentColors", tex.CreateParams.FixTransparentColors);
                    }
                    if (tex.CreateParams.PreMultiplyByAlpha || grp.Contains("PreMultiplyByAlpha"))
                    {
                        s.Write(grp, "PreMultiplyByAlpha", tex.CreateParams.PreMultiplyByAlpha);
                    }
                }
            }
        }

        public bool CanRead(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return type == typeof(Texture);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            var file = reader.Read<string>("File");

            if (!string.IsNullOrEmpty(file))
            {
                var sampleType = reader.Read<TextureSampleMode>("SampleMode");
                var mipLevels = reader.Read<int>("MipLevels");
                var colorKey = reader.Read<IntColor>("ColorKey");
                var fixTransparent = reader.Read<bool>("FixTransparentColors");
                var preMultiply = reader.Read<bool>("PreMultiplyByAlpha");
                return Create(file, sampleType, mipLevels, colorKey, fixTransparent, preMultiply);
            }
            return Create(file, TextureSampleMode.Linear, 0, default(IntColor), false, false);
        }

        public object Read(ObjectTextSerializer s, ObjectText.INode node, Type type,
            ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            AbsolutePath file = null;
            TextureSampleMode sample = TextureSampleMode.Linear;
            int mipLevels = 0;
            IntColor colorKey = IntColor.Zero;
            bool fixTransparency = false;
            bool preMultiply = false;

            if (node is ObjectText.Field)
            {
                var fileStr = s.Read<string>(node);
                if (fileStr != "")
                    file = s.Read<AbsolutePath>(node);
            }
            else
            {
                var grp = (ObjectText.Group) node;
                if (grp.Contains("File"))
                {
                    var fileStr = s.Read<string>(grp["File"]);
                    if (fileStr != "")
                        file = s.Read<AbsolutePath>(grp["File"]);
                }
                if (grp.Contains("SampleMode"))
                    sample = s.Read<TextureSampleMode>(grp["SampleMode"]);
                if (grp.Contains("MipLevels"))
                    mipLevels = s.Read<int>(grp["MipLevels"]);
                if (grp.Contains("ColorKey"))
                    colorKey = s.Read<IntColor>(grp["ColorKey"]);
                if (grp.Contains("FixTransparentColors"))
                    fixTransparency = s.Read<bool>(grp["FixTransparentColors"]);
                if (grp.Contains("PreMultiplyByAlpha"))
                    preMultiply = s.Read<bool>(grp["PreMultiplyByAlpha"]);
            }

            return Create((string) file, sample, mipLevels, colorKey, fixTransparency, preMultiply);
        }
    }
}
