/*
 * Packs a render-target blend state into one 32-bit value, and maps texture files to shared
 * texture objects that are tracked weakly. TargetBlendMode keeps seven settings in 4-bit fields of
 * _mode. Its properties check values and shift them in and out, equality and hashing compare the
 * packed value, and binary and ObjectBits serialization copy it as one uint. ObjectText writes a
 * preset's name when the value matches a preset. TextureFactory checks arguments, hands creation
 * to CreateTexture, records each result as a weak reference in _textures under a lock, and prunes
 * collected entries while enumerating; its ObjectText reader and writer round-trip a texture's
 * creation settings, leaving out defaults, and reading goes back through Load so an identical
 * request reuses an existing texture.
 */
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Halfling.Graphics
{
    /// <summary>
    /// Describes how the output of a pixel shader is blended with the 
    /// render target.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    public partial struct TargetBlendMode : IBinarySerializable, IObjectTextSerializable, IObjectBitsSerializable
    {
        /// <summary>
        /// Gets or sets the blend factor applied to the <see cref="PixelShader"/> 
        /// RGB output.
        /// </summary>
        public BlendFactor SourceRgbFactor
        {
            get
            {
                // The setter stores this factor in bits 0-3, so masking alone recovers it with no
                // shift.
                return (BlendFactor)(MODE_SOURCERGBFACTOR_MASK & _mode);
            }
            set
            {
                // The value is checked before any bits change, so a rejected value leaves _mode
                // untouched.
                if (!Enum.IsDefined(typeof(BlendFactor), value))
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(BlendFactor));

                // The old nibble must be cleared first, because OR alone would merge old and new
                // bits. Example: _mode 0x00000125 with a new factor of 3 becomes 0x00000120, then
                // 0x00000123.
                _mode &= 0xFFFFFFF0;
                _mode |= (uint)value;
            }
        }


        /// <summary>
        /// Gets or sets the blend factor applied to the render target RGB 
        /// value before blending.
        /// </summary>
        public BlendFactor DestRgbFactor
        {
            get
            {
                // Bits 4-7 hold the destination RGB factor; shifting right by 4 turns them back
                // into an enum value.
                return  (BlendFactor)((MODE_DESTRGBFACTOR_MASK & _mode) >> 4);
            }
            set
            {
                if (!Enum.IsDefined(typeof(BlendFactor), value))
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(BlendFactor));

                // Clears bits 4-7 only, so the source factor in bits 0-3 and every higher field
                // survive.
                _mode &= 0xFFFFFF0F;
                _mode |= ((uint)value << 4);
            }
        }


        /// <summary>
        /// Gets or sets the mathematical operator used for blending 
        /// RGB values.
        /// </summary>
        public BlendOperator RgbOperator
        {
            get
            {
                // The RGB operator sits in bits 8-11.
                return (BlendOperator)((MODE_RGBOPERATOR_MASK & _mode) >> 8);
            }
            set
            {
                if (!Enum.IsDefined(typeof(BlendOperator), value))
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(BlendOperator));

                // Example: with _mode 0x00000A51 and an operator whose value is 2, clearing gives
                // 0x00000051 and the shifted OR gives 0x00000251.
                _mode &= 0xFFFFF0FF;
                _mode |= ((uint)value << 8);
            }
        }


        /// <summary>
        /// Gets or sets the blend factor applied to the <see cref="PixelShader"/> 
        /// alpha channel value.
        /// </summary>
        public BlendFactor SourceAlphaFactor
        {
            get
            {
                // The setter clears bits 12-15 with 0xFFFF0FFF, and the same offset constant
                // shifts both ways so getter and setter stay in step.
                return (BlendFactor)((MODE_SOURCEALPHAFACTOR_MASK & _mode) >> MODE_SOURCEALPHAFACTOR_OFFSET);
            }
            set
            {
                if (!Enum.IsDefined(typeof(BlendFactor), value))
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(BlendFactor));

                // Alpha factors may not be any of the four *Color factors. The check sits in the
                // setter, so both the public constructor and every direct assignment enforce it.
                if (value == BlendFactor.SourceColor
                    || value == BlendFactor.InverseSourceColor
                    || value == BlendFactor.DestColor
                    || value == BlendFactor.InverseDestColor)
                    throw new ArgumentException("Cannot use a *Color BlendFactor with SourceAlphaFactor or DestAlphaFactor.", "value");

                // Clears bits 12-15 before the shifted factor is OR-ed in.
                _mode &= 0xFFFF0FFF;
                _mode |= ((uint)value << MODE_SOURCEALPHAFACTOR_OFFSET);
            }
        }


        /// <summary>
        /// Gets or sets the blend factor applied to the render target alpha 
        /// channel value before blending.
        /// </summary>
        public BlendFactor DestAlphaFactor
        {
            get
            {
                // The destination alpha factor is in bits 16-19, which the setter clears with
                // 0xFFF0FFFF.
                return (BlendFactor)((MODE_DESTALPHAFACTOR_MASK & _mode) >> MODE_DESTALPHAFACTOR_OFFSET);
            }
            set
            {
                if (!Enum.IsDefined(typeof(BlendFactor), value))
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(BlendFactor));

                // Same restriction as SourceAlphaFactor, applied on its own.
                if (value == BlendFactor.SourceColor
                    || value == BlendFactor.InverseSourceColor
                    || value == BlendFactor.DestColor
                    || value == BlendFactor.InverseDestColor)
                    throw new ArgumentException("Cannot use a *Color BlendFactor with SourceAlphaFactor or DestAlphaFactor.", "value");

                _mode &= 0xFFF0FFFF;
                _mode |= ((uint)value << MODE_DESTALPHAFACTOR_OFFSET);
            }
        }


        /// <summary>
        /// Gets or sets the mathematical operator used for blending 
        /// alpha channel values.
        /// </summary>
        public BlendOperator AlphaOperator
        {
            get
            {
                // The alpha operator is in bits 20-23.
                return (BlendOperator)((MODE_ALPHAOPERATOR_MASK & _mode) >> MODE_ALPHAOPERATOR_OFFSET);
            }
            set
            {
                if (!Enum.IsDefined(typeof(BlendOperator), value))
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(BlendOperator));

                _mode &= 0xFF0FFFFF;
                _mode |= ((uint)value << MODE_ALPHAOPERATOR_OFFSET);
            }
        }


        /// <summary>
        /// Gets or sets which components of the render target can be modified.
        /// </summary>
        public ChannelMask ChannelWriteMask
        {
            get
            {
                // The channel write mask is in bits 24-27; no setter here writes bits 28-31.
                return (ChannelMask)((MODE_CHANNELMASK_MASK & _mode) >> MODE_CHANNELMASK_OFFSET);
            }
            set
            {
                // Unlike the other setters there is no Enum.IsDefined check, so a value that is
                // not a named ChannelMask member is still shifted in as given.
                _mode &= 0xF0FFFFFF;
                _mode |= ((uint)value << MODE_CHANNELMASK_OFFSET);
            }
        }


        /// <summary>
        /// Creates a new blend mode from its individual settings.
        /// </summary>
        public TargetBlendMode(BlendFactor sourceRgbFactor, BlendFactor destRgbFactor, BlendOperator rgbOperator, BlendFactor sourceAlphaFactor, BlendFactor destAlphaFactor, BlendOperator alphaOperator, ChannelMask channelWriteMask)
        {
            // A struct constructor must assign every field before it may call property setters on
            // this. Starting from zero also means each setter's clear-then-OR leaves only the
            // given values. Any invalid argument throws from its setter and no instance is
            // produced.
            _mode = 0;
            SourceRgbFactor = sourceRgbFactor;
            DestRgbFactor = destRgbFactor;
            RgbOperator = rgbOperator;
            SourceAlphaFactor = sourceAlphaFactor;
            DestAlphaFactor = destAlphaFactor;
            AlphaOperator = alphaOperator;
            ChannelWriteMask = channelWriteMask;
        }


        #region ----- Serialization Constructors -----

        [BinaryConstructor]
        [ObjectBitsConstructor]
        TargetBlendMode(BinaryReader reader)
        {
            // Reads the four bytes that IBinarySerializable.WriteTo emits and stores them as they
            // are, without running the setters' checks.
            _mode = reader.ReadUInt32();
        }


        [ObjectTextConstructor]
        TargetBlendMode(ObjectTextSerializer s, IOTNode node)
        {
            // A field node holds a preset name, and the lookup in s_builtinModes ignores case. A
            // name that is not a key makes the Dictionary indexer throw KeyNotFoundException. Any
            // other node is read member by member, and only its packed value is kept.
            if (node is OTFieldNode)
                _mode = s_builtinModes[s.Read<string>(node)]._mode;

            else
                _mode = s.ReflectiveRead<TargetBlendMode>(node)._mode;
        }
        #endregion

        #region ----- Overriden Operator Methods -----

        /// <inheritdoc/>
        public bool Equals(TargetBlendMode other)
        {
            // Two modes are equal exactly when all seven fields match, since every field lives in
            // _mode.
            return _mode == other._mode;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // The type test also rejects boxed values of other types, so the cast cannot fail.
            return obj is TargetBlendMode && Equals((TargetBlendMode)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Reuses the packed value as the hash. In the default unchecked context, values at or
            // above 0x80000000 become negative, and equal modes still hash equally.
            return (int)_mode;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
           // Decodes each field through its getter, so the text shows enum names rather than the
           // packed number.
           return string.Format(
                "SourceRgbFactor: {0}, DestRgbFactor: {1}, RgbOperator: {2}, "
                + "SourceAlphaFactor: {3}, DestAlphaFactor: {4}, AlphaOperator: {5}, "
                + "ChannelWriteMask: {6}",
                SourceRgbFactor, DestRgbFactor, RgbOperator,
                SourceAlphaFactor, DestAlphaFactor, AlphaOperator, ChannelWriteMask);
        }

        public static bool operator ==(TargetBlendMode tbm1, TargetBlendMode tbm2)
        {
            return tbm1.Equals(tbm2);
        }

        public static bool operator !=(TargetBlendMode tbm1, TargetBlendMode tbm2)
        {
            return !tbm1.Equals(tbm2);
        }

        /// <summary>
        /// Exposes the packed layout directly, from the RGB source factor in bits 0-3 up to the
        /// channel mask in bits 24-27.
        /// </summary>
        public static explicit operator uint(TargetBlendMode tbm)
        {
            return tbm._mode;
        }
        #endregion

        #region ----- Serialization Methods -----

        void IBinarySerializable.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
        {
            // The whole state is one uint, matching the BinaryReader constructor.
            writer.Write(_mode);
        }

        void IObjectBitsSerializable.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker)
        {
            // The node's writer is disposed after the single uint is written. The ObjectBits
            // constructor is the same BinaryReader constructor, so both sides agree on four bytes.
            using (BinaryWriter writer = node.GetDataWriter())
                writer.Write(_mode);
        }

        void IObjectTextSerializable.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
        {
            // Only a field node or an empty node can hold a bare preset name; group nodes always
            // get the reflective form.
            if (node is OTFieldNode || node is OTVoidNode)
            {
                // Contains on the value collection compares with Equals, that is by packed value,
                // so a mode built field by field that happens to equal a preset is still written
                // by name.
                if (s_builtinModes.Values.Contains(this))
                {
                    // A lambda inside a struct instance member cannot capture this, so the value
                    // is copied into a local first.
                    var tbm = this;
                    // Writes the dictionary key, which is the preset's field name, so the
                    // ObjectText constructor can look it up again.
                    s.Write(node, s_builtinModes.First(kvp => kvp.Value == tbm).Key);
                    return;
                }
            }
            // Fallback for values that match no preset, and for group nodes.
            s.ReflectiveWrite(node, this);
        }
        #endregion

        #region ----- Statics -----

        /// <summary>
        /// A static lookup for the built-in TargetBlendModes.
        /// </summary>
        static readonly Dictionary<string, TargetBlendMode> s_builtinModes;

        /// <summary>
        /// The presets are assigned first and only then collected by reflection; collecting them
        /// earlier would store zero values.
        /// </summary>
        static TargetBlendMode()
        {
                        // Alpha uses its own factors here: with Add, the result alpha is source
                        // alpha times (1 - dest alpha) plus dest alpha.
                        AlphaBlend               = new TargetBlendMode(BlendFactor.SourceAlpha,         BlendFactor.InverseSourceAlpha,    BlendOperator.Add,            BlendFactor.InverseDestAlpha,    BlendFactor.One,    BlendOperator.Add,            ChannelMask.RGBA);
            AlphaBlendPreMultiplied = new TargetBlendMode(BlendFactor.One,                 BlendFactor.InverseSourceAlpha,    BlendOperator.Add,            BlendFactor.InverseDestAlpha,    BlendFactor.One,    BlendOperator.Add,            ChannelMask.RGBA);
                   ReplaceNoBlend   = new TargetBlendMode(BlendFactor.One,                 BlendFactor.Zero,                  BlendOperator.Add,            BlendFactor.One,    BlendFactor.Zero,   BlendOperator.Add,            ChannelMask.RGBA);
                               Add  = new TargetBlendMode(BlendFactor.One,                 BlendFactor.One,                   BlendOperator.Add,            BlendFactor.One,    BlendFactor.One,    BlendOperator.Add,            ChannelMask.RGBA);
            SubtractSourceFromDest  = new TargetBlendMode(BlendFactor.One,                 BlendFactor.One,                   BlendOperator.ReverseSubtract,BlendFactor.One,    BlendFactor.One,    BlendOperator.ReverseSubtract,ChannelMask.RGBA);
            SubtractDestFromSource  = new TargetBlendMode(BlendFactor.One,                 BlendFactor.One,                   BlendOperator.Subtract,       BlendFactor.One,    BlendFactor.One,    BlendOperator.Subtract,       ChannelMask.RGBA);
                          // RGB becomes source times destination color plus zero. Alpha uses
                          // DestAlpha because *Color factors are rejected for alpha.
                          Multiply  = new TargetBlendMode(BlendFactor.DestColor,           BlendFactor.Zero,                  BlendOperator.Add,            BlendFactor.DestAlpha,   BlendFactor.Zero,    BlendOperator.Add,            ChannelMask.RGBA);
                               Min  = new TargetBlendMode(BlendFactor.One,                 BlendFactor.One,                   BlendOperator.Min,            BlendFactor.One,    BlendFactor.One,    BlendOperator.Min,            ChannelMask.RGBA);
                               Max  = new TargetBlendMode(BlendFactor.One,                 BlendFactor.One,                   BlendOperator.Max,            BlendFactor.One,    BlendFactor.One,    BlendOperator.Max,            ChannelMask.RGBA);
                     // With ChannelMask.None nothing is written to the target, whatever the
                     // factors are.
                     DisableWriting = new TargetBlendMode(BlendFactor.Zero,                BlendFactor.Zero,                  BlendOperator.Add,            BlendFactor.Zero,   BlendFactor.Zero,   BlendOperator.Add,            ChannelMask.None);

            // OrdinalIgnoreCase lets serialized names match in any letter case; Add throws if two
            // field names differ only by case.
            s_builtinModes = new Dictionary<string, TargetBlendMode>(StringComparer.OrdinalIgnoreCase);
            var type = typeof(TargetBlendMode);
            // Every public static field of this type is picked up, so a new preset field is
            // registered by name with no further code.
            foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                if (fieldInfo.FieldType == type)
                    s_builtinModes.Add(fieldInfo.Name, (TargetBlendMode)fieldInfo.GetValue(null));
        }
        #endregion
    }


    /// <summary>
    /// Provides access to texture resources.
    /// </summary>
    public abstract partial class TextureFactory : IEnumerable<Texture>, IObjectTextSerializer, IObjectTextDeserializer
    {
        /// <summary>
        /// Textures are held through weak references, so the factory's list does not keep them
        /// alive; collected entries are pruned during enumeration.
        /// </summary>
        protected TextureFactory()
        {
            _textures = new List<WeakReference<Texture>>();
        }

        #region ----- Factory Methods -----
        public Texture Load(string filepath, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 0, IntColor colorKey = default(IntColor), bool fixTransparentColors = false, bool preMultiplyByAlpha = false, PerformanceMode perfMode = PerformanceMode.Immutable, bool useExisting = true)
        {
            // The enums are checked before the null-path test, so an invalid mode throws even when
            // the path is empty.
            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
                throw new InvalidEnumArgumentException("sampleMode", (int)sampleMode, typeof(TextureSampleMode));

            if (!Enum.IsDefined(typeof(TextureUVMode), uvMode))
                throw new InvalidEnumArgumentException("uvMode", (int)uvMode, typeof(TextureUVMode));

            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
                throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode));

            // A null or empty path gives null rather than an exception.
            if (string.IsNullOrEmpty(filepath))
                return null;

            if (useExisting)
            {
                // Enumerating this walks only live textures and holds the _textures lock until
                // FirstOrDefault finishes. A requested mipLevels of 0 also matches a texture whose
                // level count equals the full chain for its actual size, so 0 and an explicit full
                // count share one texture.
                var tex = this.FirstOrDefault(t => (string)t.CreateParams.FilePath == filepath &&
                                                   t.CreateParams.ColorKey == colorKey &&
                                                   t.CreateParams.FixTransparentColors == fixTransparentColors &&
                                                   t.CreateParams.PreMultiplyByAlpha == preMultiplyByAlpha &&
                                                   t.SampleMode == sampleMode &&
                                                   t.UVMode == uvMode &&
                                                   t.PerformanceMode == perfMode &&
                                                   (t.MipLevels == mipLevels || (mipLevels == 0 && t.MipLevels == Texture.GetMipLevelsForSize(t.ActualSize))));
                // When a match is found, the existing instance is returned and the file is not
                // read again.
                if (tex != null)
                    return tex;
            }

            // The bitmap is disposed when this block ends, so CreateTexture must be done with its
            // pixels before it returns. A missing or unreadable file throws from the Bitmap
            // constructor.
            using (var bmp = new System.Drawing.Bitmap(filepath))
            {
                // The path passed here becomes CreateParams.FilePath, which the reuse search and
                // the text writer read back.
                var tex = CreateTexture(bmp, new IO.AbsolutePath(filepath), sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode);
                // Registration takes the lock because enumeration and other creators use the same
                // list.
                lock (_textures)
                    _textures.Add(new WeakReference<Texture>(tex));
                return tex;
            }
        }

        public Texture Create(System.Drawing.Bitmap bmp, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 0, IntColor colorKey = default(IntColor), bool fixTransparentColors = false, bool preMultiplyByAlpha = false, PerformanceMode perfMode = PerformanceMode.Immutable)
        {
            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
                throw new InvalidEnumArgumentException("sampleMode", (int)sampleMode, typeof(TextureSampleMode));

            if (!Enum.IsDefined(typeof(TextureUVMode), uvMode))
                throw new InvalidEnumArgumentException("uvMode", (int)uvMode, typeof(TextureUVMode));

            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
                throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode));

            if (bmp == null)
                return null;

            // The null path marks a texture not made from a file, and the ObjectText writer throws
            // for such a texture.
            var tex = CreateTexture(bmp, null, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode);
            lock (_textures)
                _textures.Add(new WeakReference<Texture>(tex));
            return tex;
        }

        public Texture Create(Performance.Fast2DArray<IntColor> array, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 0, IntColor colorKey = default(IntColor), bool fixTransparentColors = false, bool preMultiplyByAlpha = false, PerformanceMode perfMode = PerformanceMode.Immutable)
        {
            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
                throw new InvalidEnumArgumentException("sampleMode", (int)sampleMode, typeof(TextureSampleMode));

            if (!Enum.IsDefined(typeof(TextureUVMode), uvMode))
                throw new InvalidEnumArgumentException("uvMode", (int)uvMode, typeof(TextureUVMode));

            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
                throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode));

            if (array == null)
                return null;

            // This texture also has no file path, so Load's reuse search, which needs a non-empty
            // path to match, never returns it.
            var tex = CreateTexture(array, null, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode);
            lock (_textures)
                _textures.Add(new WeakReference<Texture>(tex));
            return tex;
        }

        public Texture Create(Geometry.IntVector2D size, TextureSampleMode sampleMode = TextureSampleMode.Linear, TextureUVMode uvMode = TextureUVMode.Clamp, int mipLevels = 0, PerformanceMode perfMode = PerformanceMode.Static)
        {
            // Checked before the enums: a zero or negative dimension throws.
            if (size.X < 1 || size.Y < 1)
                throw new ArgumentException("Size must be at least 1x1.", "size");

            if (!Enum.IsDefined(typeof(TextureSampleMode), sampleMode))
                throw new InvalidEnumArgumentException("sampleMode", (int)sampleMode, typeof(TextureSampleMode));

            if (!Enum.IsDefined(typeof(TextureUVMode), uvMode))
                throw new InvalidEnumArgumentException("uvMode", (int)uvMode, typeof(TextureUVMode));

            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
                throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode));

            // Immutable textures need pixel data when they are created, and this overload has
            // none; that is why its default is Static.
            if (perfMode == PerformanceMode.Immutable)
                throw new ArgumentException("Cannot create immutable textures without specifying initial pixel data.", "perfMode");

            var tex = CreateTexture(size, sampleMode, uvMode, mipLevels, perfMode);
            lock (_textures)
                _textures.Add(new WeakReference<Texture>(tex));
            return tex;
        }
        #endregion
        #region ----- Enumeration -----
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        /// <summary>
        /// The lock is taken on the first MoveNext and held until the loop ends or the enumerator
        /// is disposed, so other threads cannot add textures while a caller iterates.
        /// </summary>
        public IEnumerator<Texture> GetEnumerator()
        {
            lock (_textures)
            {
                // There is no increment in the loop header: i moves only past live entries,
                // because RemoveAt shifts the next entry into slot i. Example: entries [A, dead,
                // B] yield A, remove the dead entry at index 1, then yield B from index 1.
                for (int i = 0; i < _textures.Count; )
                {
                    Texture t;
                    if (_textures[i].TryGetTarget(out t))
                    {
                        yield return t;
                        i++;
                    }

                    else
                        _textures.RemoveAt(i);
                }
            }
        }
        #endregion
        #region ----- Serialization -----
        /// <summary>
        /// Accepts Texture and any derived type, whereas CanRead accepts exactly Texture.
        /// </summary>
        bool IObjectTextSerializer.CanWrite(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");

            return typeof(Texture).IsAssignableFrom(type);
        }

        void IObjectTextSerializer.Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (node == null) throw new ArgumentNullException("node");

            var tex = (Texture)obj;
            // A null texture is written as an empty path. A texture not created from a file gives
            // a null FilePath, which throws below.
            string filePath = tex != null ? (string)tex.CreateParams.FilePath : "";
#pragma warning disable
            if (filePath == null)
                throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file.");
#pragma warning restore
            // The full mip chain is written as 0, matching Load, where 0 selects that chain; only
            // other counts are kept. Example: if the full count for the size is 9, a 9-level
            // texture writes 0 and a 4-level texture writes 4.
            int mipLevels = tex != null && tex.MipLevels != Texture.GetMipLevelsForSize(tex.ActualSize) ? tex.MipLevels : 0;

            if (node is OTFieldNode)
            {
                // A field node gets the short form only when every setting is at its default, so
                // the path alone rebuilds the texture exactly.
                if (tex == null ||
                    (tex.CreateParams.ColorKey == Color.Zero &&
                     !tex.CreateParams.FixTransparentColors &&
                     !tex.CreateParams.PreMultiplyByAlpha &&
                     tex.SampleMode == TextureSampleMode.Linear &&
                     tex.UVMode == TextureUVMode.Clamp &&
                     tex.PerformanceMode == PerformanceMode.Immutable &&
                     mipLevels == 0))
                {
                    if (filePath == "")
                        s.Write(node, "");

                    else
                        s.Write(node, (IO.Path)filePath);
                    return;
                }
            }

            // Otherwise the node becomes a group; an existing group is reused so its keys stay in
            // place.
            var groupNode = node as OTGroupNode ?? OTGroupNode.Replace(node);

            // Each key is written when its value differs from the default or when the group
            // already has it, so keys already present are updated rather than left stale.
            if (filePath != "" || groupNode.Contains("File"))
                s.Write(groupNode, "File", (IO.Path)filePath);

            if (tex != null)
            {
                if (tex.SampleMode != TextureSampleMode.Linear || groupNode.Contains("SampleMode"))
                    s.Write(groupNode, "SampleMode", tex.SampleMode);
                if (tex.UVMode != TextureUVMode.Clamp || groupNode.Contains("UVMode"))
                    s.Write(groupNode, "UVMode", tex.UVMode);
                if (mipLevels != 0 || groupNode.Contains("MipLevels"))
                    s.Write(groupNode, "MipLevels", mipLevels);
                if (tex.CreateParams.ColorKey != Color.Zero || groupNode.Contains("ColorKey"))
                    s.Write(groupNode, "ColorKey", tex.CreateParams.ColorKey);
                if (tex.CreateParams.FixTransparentColors || groupNode.Contains("FixTransparentColors"))
                    s.Write(groupNode, "FixTransparentColors", tex.CreateParams.FixTransparentColors);
                if (tex.CreateParams.PreMultiplyByAlpha || groupNode.Contains("PreMultiplyByAlpha"))
                    s.Write(groupNode, "PreMultiplyByAlpha", tex.CreateParams.PreMultiplyByAlpha);
                if (tex.PerformanceMode != PerformanceMode.Immutable || groupNode.Contains("PerformanceMode"))
                    s.Write(groupNode, "PerformanceMode", tex.PerformanceMode);
            }
        }

        bool IObjectTextDeserializer.CanRead(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");

            // Only exact Texture requests are read; the result comes from Load.
            return type == typeof(Texture);
        }

        object IObjectTextDeserializer.Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (node == null) throw new ArgumentNullException("node");

            // These defaults are the same values the writer leaves out, so a missing key restores
            // the same value.
            IO.AbsolutePath absPath = null;
            var sampleMode = TextureSampleMode.Linear;
            var uvMode = TextureUVMode.Clamp;
            int mipLevels = 0;
            var colorKey = IntColor.Zero;
            bool fixTransparentColors = false;
            bool preMultiplyByAlpha = false;
            var perfMode = PerformanceMode.Immutable;

            if (node is OTFieldNode)
            {
                // The value is read as a string first to detect an empty path, which then stays
                // null instead of being resolved as an AbsolutePath.
                var pathStr = s.Read<string>(node);
                if (pathStr != "")
                    absPath = s.Read<IO.AbsolutePath>(node);
            }
            else
            {
                // Any node that is not a field node is cast to a group, and a different node kind
                // throws InvalidCastException.
                var groupNode = (OTGroupNode)node;
                if (groupNode.Contains("File"))
                {
                    var pathStr = s.Read<string>(groupNode["File"]);
                    if (pathStr != "")
                        absPath = s.Read<IO.AbsolutePath>(groupNode["File"]);
                }
                if (groupNode.Contains("SampleMode"))
                    sampleMode = s.Read<TextureSampleMode>(groupNode["SampleMode"]);
                if (groupNode.Contains("UVMode"))
                    uvMode = s.Read<TextureUVMode>(groupNode["UVMode"]);
                if (groupNode.Contains("MipLevels"))
                    mipLevels = s.Read<int>(groupNode["MipLevels"]);
                if (groupNode.Contains("ColorKey"))
                    colorKey = s.Read<IntColor>(groupNode["ColorKey"]);
                if (groupNode.Contains("FixTransparentColors"))
                    fixTransparentColors = s.Read<bool>(groupNode["FixTransparentColors"]);
                if (groupNode.Contains("PreMultiplyByAlpha"))
                    preMultiplyByAlpha = s.Read<bool>(groupNode["PreMultiplyByAlpha"]);
                if (groupNode.Contains("PerformanceMode"))
                    perfMode = s.Read<PerformanceMode>(groupNode["PerformanceMode"]);
            }

            // Loading goes through Load with reuse on, so several references to the same file and
            // settings deserialize to one shared texture. Load returns null for a null or empty
            // path.
            return Load((string)(IO.Path)absPath, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha, perfMode);
        }
        #endregion
    }
}
