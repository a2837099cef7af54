/*
 * Provides factories that reuse already loaded, file-based textures and sounds and convert them to
 * and from the generic and object-text serialization formats. Create by file name first calls the
 * matching Find. It asks the graphics or audio manager for a new asset only when no live asset
 * with the same path and settings exists, then records the new one with Store. The caches hold
 * WeakReferences, so cached assets stay collectable, and Find and Remove prune dead entries as
 * they scan. The Read methods rebuild assets through Create, so reading the same file with the
 * same settings returns the cached instance while it is alive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Performance;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Color = Halfling.Graphics.Color;

namespace Halfling.Factories
{
    public partial class TextureFactory : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer
    {
        /// <summary>
        /// Throws ArgumentNullException for a null gfx; every Create overload forwards to this
        /// manager.
        /// </summary>
        public TextureFactory(GraphicsManager gfx)
        {
            _textures = new List<WeakReference<Texture>>();

            if (gfx == null)
                throw new ArgumentNullException(nameof(gfx));

            _gfx = gfx;
        }

        /// <summary>
        /// A null or empty file name returns null rather than throwing, and the Read methods rely
        /// on this to turn an empty stored path back into a null texture. The cache is searched
        /// with all settings, so the same file loaded with a different sample mode or color key
        /// gets its own texture.
        /// </summary>
        public Texture Create(string filename, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp,
            int mipLevels = 0, IntColor colorKey = new IntColor(), bool fixTransparentColors = false, bool preMultiplyByAlpha = false)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            // Find compares against CreateParams.ColorKey as a Color, so the IntColor key is
            // converted before the lookup.
            var result = Find(filename, sampleMode, uvMode, mipLevels, (Color)colorKey, fixTransparentColors, preMultiplyByAlpha);
            if (result != null)
                return result;

            result = _gfx.CreateTexture(filename, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha);
            Store(result);

            return result;
        }
        /// <summary>
        /// The bitmap, array and size overloads bypass the cache. They neither look up nor Store,
        /// so each call creates a new texture, and Find will not see it unless the caller passes it
        /// to Store.
        /// </summary>
        public Texture Create(Bitmap bmp, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp,
            int mipLevels = 0, IntColor colorKey = new IntColor(), bool fixTransparentColors = false, bool preMultiplyByAlpha = false)
        {
            return _gfx.CreateTexture(bmp, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha);
        }
        public Texture Create(Fast2DArray<IntColor> array, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp,
            int mipLevels = 0, IntColor colorKey = new IntColor(), bool fixTransparentColors = false, bool preMultiplyByAlpha = false)
        {
            return _gfx.CreateTexture(array, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha);
        }
        public Texture Create(IntVector2D size, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 0)
        {
            return _gfx.CreateTexture(size, sampleMode, uvMode, mipLevels);
        }

        /// <summary>
        /// Only a weak reference is kept, so the cache never keeps a texture alive; null is
        /// ignored.
        /// </summary>
        public void Store(Texture tex)
        {
            if (tex != null)
            {
                var weakRef = new WeakReference<Texture>(tex);
                _textures.Add(weakRef);
            }
        }
        /// <summary>
        /// Returns true only if tex was cached. The same pass drops every entry whose texture was
        /// collected, and every entry for tex if it was stored more than once.
        /// </summary>
        public bool Remove(Texture tex)
        {
            if (tex == null)
                return false;

            bool removed = false;
            _textures.RemoveAll(wr =>
            {
                if (!wr.TryGetTarget(out var _tex))
                    return true;

                if (_tex == tex)
                {
                    removed = true;
                    return true;
                }

                return false;
            });
            return removed;
        }

        /// <summary>
        /// Returns the first live texture loaded from the same absolute path, whatever its
        /// settings.
        /// </summary>
        public Texture Find(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Texture result = null;
            // Dead entries are gathered here and removed after the loop, because changing
            // _textures inside the foreach would make the enumerator throw.
            var toRemove = new List<WeakReference<Texture>>();

            var path = new AbsolutePath(filename);
            foreach (var weakRef in _textures)
            {
                if (weakRef.TryGetTarget(out var tex))
                {
                    // After a match is found, the loop keeps running only to find dead entries to
                    // prune.
                    if (result == null)
                    {
                        if (tex.CreateParams.FilePath == path)
                            result = tex;
                    }
                }
                else
                {
                    toRemove.Add(weakRef);
                }
            }

            foreach (var rem in toRemove)
                _textures.Remove(rem);

            return result;
        }
        /// <summary>
        /// Matches only when path, color key, transparency fix, premultiplication, sample mode, UV
        /// mode and mip count all agree.
        /// </summary>
        public Texture Find(string filename, TextureSampleMode sampleMode, TextureUVMode uvMode, int mipLevels, Color colorKey, bool fixTransparentColors, bool preMultiplyByAlpha)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Texture result = null;
            var toRemove = new List<WeakReference<Texture>>();

            var path = new AbsolutePath(filename);
            foreach (var weakRef in _textures)
            {
                if (weakRef.TryGetTarget(out var tex))
                {
                    if (result == null)
                    {
                        if (tex.CreateParams.FilePath == path)
                        {
                            if (tex.CreateParams.ColorKey == colorKey &&
                                tex.CreateParams.FixTransparentColors == fixTransparentColors &&
                                tex.CreateParams.PreMultiplyByAlpha == preMultiplyByAlpha)
                            {
                                if (tex.SampleMode == sampleMode && tex.UVMode == uvMode)
                                {
                                    // A requested mip count of 0 also matches a texture whose
                                    // count equals GetMipLevelsForSize of its ActualSize. For
                                    // example, if that call gives 9 and the texture has 9 levels,
                                    // a request for 0 reuses it, but a request for 4 does not.
                                    if (tex.MipLevels == mipLevels || (mipLevels == 0 && tex.MipLevels == Texture.GetMipLevelsForSize(tex.ActualSize)))
                                        result = tex;
                                }
                            }
                        }
                    }
                }
                else
                {
                    toRemove.Add(weakRef);
                }
            }

            foreach (var rem in toRemove)
                _textures.Remove(rem);

            return result;
        }

        /// <summary>
        /// Writing accepts Texture and its subtypes, while CanRead accepts only the exact Texture
        /// type.
        /// </summary>
        bool IObjectTextSerializer.CanWrite(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return (typeof(Texture).IsAssignableFrom(type));
        }
        bool IGenericSerializer.CanWrite(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return (typeof(Texture).IsAssignableFrom(type));
        }

        void IGenericSerializer.Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            var tex = (Texture)obj;
            // A null texture is written as an empty path. A texture whose FilePath is null cannot
            // be written.
            string path = tex != null ? tex.CreateParams.FilePath : "";

            if (path == null)
                throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file.");

            // File is always written. The other fields follow only for a non-empty path, which is
            // also when the generic Read reads them.
            writer.Write("File", (Path)path);

            if (path != "")
            {
                writer.Write("SampleMode", tex != null ? tex.SampleMode : TextureSampleMode.Linear);
                writer.Write("UVMode", tex != null ? tex.UVMode : TextureUVMode.Clamp);

                var mipLevels = (tex != null && tex.MipLevels != Texture.GetMipLevelsForSize(tex.ActualSize)) ? tex.MipLevels : 0;
                writer.Write("MipLevels", tex != null ? tex.MipLevels : mipLevels);

                writer.Write("ColorKey", tex?.CreateParams.ColorKey ?? Color.Zero);

                writer.Write("FixTransparentColors", tex?.CreateParams.FixTransparentColors ?? false);
                writer.Write("PreMultiplyByAlpha", tex?.CreateParams.PreMultiplyByAlpha ?? false);
            }
        }

        void IObjectTextSerializer.Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            var tex = (Texture)obj;
            string path = (tex != null) ? tex.CreateParams.FilePath : "";

            if (path == null)
                throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file.");

            // A mip count equal to the count GetMipLevelsForSize gives for the texture's size is
            // stored as 0, and Find treats 0 as that same count, so the texture read back matches
            // the cached one.
            var mipLevels = (tex != null && tex.MipLevels != Texture.GetMipLevelsForSize(tex.ActualSize)) ? tex.MipLevels : 0;

            // A plain field node gets the compact form when the texture is null or every setting
            // is at its default: zero color key, no fixes, Linear sampling, Clamp UVs and a mip
            // value of 0. The compact form is just the path, or an empty string.
            if (node is Field)
            {
                if (tex == null ||
                    !(tex.CreateParams.ColorKey != Color.Zero ||
                      tex.CreateParams.FixTransparentColors ||
                      tex.CreateParams.PreMultiplyByAlpha ||
                      tex.SampleMode != TextureSampleMode.Linear ||
                      tex.UVMode != TextureUVMode.Clamp ||
                      mipLevels != 0))
                {
                    if (path == "")
                        s.Write(node, "");
                    else
                        s.Write(node, (Path)path);

                    return;
                }
            }

            // Otherwise the node becomes a group. Each setting is written when it differs from its
            // default or when the group already has that key, so an existing entry is overwritten
            // instead of keeping an old value. Read supplies the same defaults for keys that are
            // left out.
            var grp = node as Group ?? Group.Replace(node);
            if (path != "" || grp.Contains("File"))
                s.Write(grp, "File", (Path)path);
            if (tex != null)
            {
                if (tex.SampleMode != TextureSampleMode.Linear || grp.Contains("SampleMode"))
                    s.Write(grp, "SampleMode", tex.SampleMode);
                if (tex.UVMode != TextureUVMode.Clamp || grp.Contains("UVMode"))
                    s.Write(grp, "UVMode", tex.UVMode);
                if (mipLevels != 0 || grp.Contains("MipLevels"))
                    s.Write(grp, "MipLevels", mipLevels);
                if (tex.CreateParams.ColorKey != Color.Zero || grp.Contains("ColorKey"))
                    s.Write(grp, "ColorKey", tex.CreateParams.ColorKey);
                if (tex.CreateParams.FixTransparentColors || grp.Contains("FixTransparentColors"))
                    s.Write(grp, "FixTransparentColors", tex.CreateParams.FixTransparentColors);
                if (tex.CreateParams.PreMultiplyByAlpha || grp.Contains("PreMultiplyByAlpha"))
                    s.Write(grp, "PreMultiplyByAlpha", tex.CreateParams.PreMultiplyByAlpha);
            }
        }

        bool IObjectTextDeserializer.CanRead(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return (type == typeof(Texture));
        }
        bool IGenericDeserializer.CanRead(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return (type == typeof(Texture));
        }
        object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // An empty path means a null texture was written with no further fields, so the
            // settings are read only when a path is present.
            var path = reader.Read<string>("File");
            if (!string.IsNullOrEmpty(path))
            {
                var sampleMode = reader.Read<TextureSampleMode>("SampleMode");
                var uvMode = reader.Read<TextureUVMode>("UVMode");
                var mipLevels = reader.Read<int>("MipLevels");
                var colorKey = reader.Read<IntColor>("ColorKey");
                var fixTransparentColors = reader.Read<bool>("FixTransparentColors");
                var preMultiplyByAlpha = reader.Read<bool>("PreMultiplyByAlpha");
                var tex = Create((string)path, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha);
                return tex;
            }

            // The path is null or empty here, so the string overload of Create returns null.
            return Create(path, TextureSampleMode.Linear, TextureUVMode.Clamp, 0);
        }
        object IObjectTextDeserializer.Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            // Each setting starts at the default that the object-text writer omits, so keys that
            // are absent read as these values.
            AbsolutePath path = null;
            TextureSampleMode sampleMode = TextureSampleMode.Linear;
            TextureUVMode uvMode = TextureUVMode.Clamp;
            int mipLevels = 0;
            IntColor colorKey = IntColor.Zero;
            bool fixTransparentColors = false;
            bool preMultiplyByAlpha = false;

            if (node is Field)
            {
                // The field is first read as a string, so that an empty value, which is written
                // for a null texture, leaves path null instead of being read as an AbsolutePath.
                var filename = s.Read<string>(node);
                if (filename != "")
                    path = s.Read<AbsolutePath>(node);
            }
            else
            {
                var grp = (Group)node;
                if (grp.Contains("File"))
                {
                    // The same empty-string check as for a plain field applies to the group's File
                    // entry.
                    var filename_s = s.Read<string>(grp["File"]);
                    if (filename_s != "")
                        path = s.Read<AbsolutePath>(grp["File"]);
                }
                if (grp.Contains("SampleMode"))
                    sampleMode = s.Read<TextureSampleMode>(grp["SampleMode"]);
                if (grp.Contains("UVMode"))
                    uvMode = s.Read<TextureUVMode>(grp["UVMode"]);
                if (grp.Contains("MipLevels"))
                    mipLevels = s.Read<int>(grp["MipLevels"]);
                if (grp.Contains("ColorKey"))
                    colorKey = s.Read<IntColor>(grp["ColorKey"]);
                if (grp.Contains("FixTransparentColors"))
                    fixTransparentColors = s.Read<bool>(grp["FixTransparentColors"]);
                if (grp.Contains("PreMultiplyByAlpha"))
                    preMultiplyByAlpha = s.Read<bool>(grp["PreMultiplyByAlpha"]);
            }

            // Going through Create returns an already cached texture with the same path and
            // settings instead of loading it again.
            return Create((string)path, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha);
        }
    }

    public partial class SoundFactory : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer
    {
        /// <summary>
        /// Uses the same weak caching scheme as TextureFactory, with StreamingMode as the only
        /// setting besides the path.
        /// </summary>
        public SoundFactory(AudioManager aud)
        {
            _sounds = new List<WeakReference<Sound>>();

            if (aud == null)
                throw new ArgumentNullException(nameof(aud));

            _aud = aud;
        }

        /// <summary>
        /// Returns null for a null or empty name. Otherwise it reuses a live sound with the same
        /// path and streaming mode, or creates one through the audio manager and caches it weakly.
        /// </summary>
        public Sound Create(string filename, StreamingMode streamingMode = StreamingMode.Auto)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            var result = Find(filename, streamingMode);
            if (result != null)
                return result;

            result = _aud.CreateSound(filename, streamingMode);
            Store(result);

            return result;
        }

        public void Store(Sound sound)
        {
            if (sound != null)
            {
                var weakRef = new WeakReference<Sound>(sound);
                _sounds.Add(weakRef);
            }
        }
        /// <summary>
        /// The loop runs over a ToList snapshot, so entries can be removed from _sounds inside it.
        /// Collected entries are dropped along with every entry for sound, and nothing reports
        /// whether a removal happened.
        /// </summary>
        public void Remove(Sound sound)
        {
            if (sound == null)
                return;

            foreach (var weakRef in _sounds.ToList())
            {
                if (!weakRef.TryGetTarget(out var snd) || snd == sound)
                    _sounds.Remove(weakRef);
            }
        }

        /// <summary>
        /// Returns the first live sound loaded from the same absolute path, regardless of streaming
        /// mode, and prunes collected entries after the scan.
        /// </summary>
        public Sound Find(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Sound result = null;
            var toRemove = new List<WeakReference<Sound>>();

            var path = new AbsolutePath(filename);
            foreach (var weakRef in _sounds)
            {
                if (weakRef.TryGetTarget(out var tex))
                {
                    if (result == null)
                    {
                        if (tex.CreateParams.FilePath == path)
                            result = tex;
                    }
                }
                else
                {
                    toRemove.Add(weakRef);
                }
            }

            foreach (var rem in toRemove)
                _sounds.Remove(rem);

            return result;
        }

        /// <summary>
        /// Also requires the streaming mode stored at creation to equal the requested one, so a
        /// request for Auto does not match a sound created with another mode.
        /// </summary>
        public Sound Find(string filename, StreamingMode streamingMode)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Sound result = null;
            var toRemove = new List<WeakReference<Sound>>();

            var path = new AbsolutePath(filename);
            foreach (var weakRef in _sounds)
            {
                if (weakRef.TryGetTarget(out var tex))
                {
                    if (result == null)
                    {
                        if (tex.CreateParams.FilePath == path && tex.CreateParams.StreamingMode == streamingMode)
                            result = tex;
                    }
                }
                else
                {
                    toRemove.Add(weakRef);
                }
            }

            foreach (var rem in toRemove)
                _sounds.Remove(rem);

            return result;
        }

        /// <summary>
        /// A null type gives false here, since Type.IsAssignableFrom returns false for null,
        /// whereas TextureFactory throws ArgumentNullException.
        /// </summary>
        bool IGenericSerializer.CanWrite(Type type)
        {
            return (typeof(Sound).IsAssignableFrom(type));
        }
        bool IObjectTextSerializer.CanWrite(Type type)
        {
            return (typeof(Sound).IsAssignableFrom(type));
        }

        void IGenericSerializer.Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            var snd = (Sound)obj;
            string path = (snd != null) ? snd.CreateParams.FilePath : "";

            // A sound with a null FilePath cannot be written; a null sound is written as an empty
            // path.
            if (path == null)
                throw new SerializeException("Cannot serialize the path of a sound that was not originally created from a file.");

            if (path == "")
                writer.Write("File", (Path)path);
            else
                writer.Write("File", (Path)path);

            // StreamingMode follows only for a non-empty path, which is when the generic Read
            // reads it.
            if (path != "")
                writer.Write("StreamingMode", snd.CreateParams.StreamingMode);
        }
        void IObjectTextSerializer.Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            var snd = (Sound)obj;
            string path = (snd != null) ? snd.CreateParams.FilePath : "";

            if (path == null)
                throw new SerializeException("Cannot serialize the path of a sound that was not originally created from a file.");

            // A field node stays compact, holding only the path, when the sound is null or uses
            // Auto. Any other mode needs a group to carry StreamingMode.
            if (node is Field)
            {
                if (snd == null || snd.CreateParams.StreamingMode == StreamingMode.Auto)
                {
                    s.Write(node, (Path)path);
                    return;
                }
            }

            // Group keys are written when they are not at their default or are already present, as
            // in the texture writer.
            var grp = node as Group ?? Group.Replace(node);
            if (path != "" || grp.Contains("File"))
                s.Write(grp, "File", (Path)path);
            if (snd != null)
            {
                if (snd.CreateParams.StreamingMode != StreamingMode.Auto || grp.Contains("StreamingMode"))
                    s.Write(grp, "StreamingMode", snd.CreateParams.StreamingMode);
            }
        }

        /// <summary>
        /// Only the exact Sound type is read, although writing accepts subtypes.
        /// </summary>
        bool IGenericDeserializer.CanRead(Type type)
        {
            return type == typeof(Sound);
        }
        bool IObjectTextDeserializer.CanRead(Type type)
        {
            return type == typeof(Sound);
        }
        object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // An empty path means a null sound was written without StreamingMode.
            var path = reader.Read<string>("File");
            if (!string.IsNullOrEmpty(path))
            {
                var streamingMode = reader.Read<StreamingMode>("StreamingMode");
                return Create(path, streamingMode);
            }

            // This is reached with a null or empty path, for which Create returns null.
            return Create(path, StreamingMode.Auto);
        }
        object IObjectTextDeserializer.Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            AbsolutePath path = null;
            // Auto is the default that the object-text writer omits, so a missing StreamingMode
            // key reads as Auto.
            StreamingMode streamingMode = StreamingMode.Auto;

            if (node is Field)
            {
                // An empty field, as written for a null sound, leaves path null.
                var filename = s.Read<string>(node);
                if (filename != "")
                    path = s.Read<AbsolutePath>(node);
            }
            else
            {
                var grp = (Group)node;
                if (grp.Contains("File"))
                {
                    var filename_s = s.Read<string>(grp["File"]);
                    if (filename_s != "")
                        path = s.Read<AbsolutePath>(grp["File"]);
                }
                if (grp.Contains("StreamingMode"))
                    streamingMode = s.Read<StreamingMode>(grp["StreamingMode"]);
            }

            // Going through Create returns a cached sound with the same path and mode when one is
            // still alive.
            return Create((string)path, streamingMode);
        }
    }
}
