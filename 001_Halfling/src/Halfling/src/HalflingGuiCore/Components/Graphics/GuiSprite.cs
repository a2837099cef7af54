using System;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Rects;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;
using Halfling.ObjectText;
using static Halfling.GlobalExtensions;
using Halfling.Serialization.XMLText;

namespace Halfling.Gui.Components.Graphics
{
    /// <summary>
    /// Copy of Quad class, where the rect is handled by a rect provider.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class GuiSprite :
        IMaterial,
        ISprite,
        IBaseSerializable<ObjectTextSerializer, IOTNode>,
        IBaseContentDeserializable<ObjectTextSerializer, IOTNode>
    {
        #region Fields/Properties

        /// <summary>
        /// The shader used when drawing this quad.
        /// </summary>
        [Serialize(Optional = true)]
        public Shader Shader
        {
            get { return _quadNode.Shader; }
            set { _quadNode.Shader = value; }
        }

        /// <summary>
        /// The shader constants to be provided to <see cref="Shader"/> when this quad is drawn.
        /// </summary>
        [Serialize(Optional = true)]
        public ShaderConstantCollection ShaderConstants
        {
            get { return _quadNode.ShaderConstants; }
            set { _quadNode.ShaderConstants = value; }
        }

        /// <summary>
        /// The texture of this material.
        /// </summary>
        [Serialize(Optional = true)]
        public Texture Texture
        {
            get { return _quadNode.Texture; }
            set { _quadNode.Texture = value; }
        }

        /// <summary>
        /// The color of this material, dictating the blend mode used when drawing.
        /// This is a premultiplied value.
        /// </summary>
        [Serialize(Optional = true)]
        public Color Color
        {
            get { return _quadNode.Color; }
            set { _quadNode.Color = value; }
        }

        /// <summary>
        /// Color and graphics settings to provide to the target.
        /// </summary>
        [Serialize(Optional = true)]
        public TargetBlendMode TargetBlendMode
        {
            get { return _quadNode.TargetBlendMode; }
            set { _quadNode.TargetBlendMode = value; }
        }

        /// <summary>
        /// The color of all vertices in this quad, multiplied by the
        /// value of <see cref="IMaterial.Color"/> when drawn.
        /// </summary>
        [Serialize(Optional = true)]
        public Color VertexColor
        {
            get { return _quadNode.Quad.V1.Color; }
            set
            {
                Quad q = _quadNode.Quad;
                q.SetColor(value);
                _quadNode.Quad = q;
            }
        }

        /// <summary>
        /// The UV rect of this quad, determining what part of the texture to actually display.
        /// </summary>
        [Serialize(Optional = true)]
        public Rect UVRect
        {
            get
            {
                Quad q = _quadNode.Quad;
                Vector2D tl = q.V1.TextureUV;
                Vector2D br = q.V4.TextureUV;
                return Rect.FromEdges(tl.X, tl.Y, br.X, br.Y);
            }
            set
            {
                Quad q = _quadNode.Quad;
                q.SetUVs(value);
                _quadNode.Quad = q;
            }
        }

        /// <summary>
        /// The <see cref="Borders"/> to apply to the edges of this sprite when drawing,
        /// effectively increasing the size of the sprite on all sides.
        /// <para/>
        /// This is mostly meant to be used with image editing programs that bleed the pixels
        /// at the edge out one pixel, to make the edge lines look solid.
        /// </summary>
        [Serialize(Optional = true)]
        public Borders Bleed
        {
            get { return p_bleed; }
            set
            {
                if (p_bleed != value)
                {
                    p_bleed = value;
                    OnScreenRectChanged(null, null);
                }
            }
        }

        /// <summary>
        /// The <see cref="IRenderTreeLeafNode"/> used to render this widget.
        /// </summary>
        public IRenderTreeLeafNode LeafNode => _quadNode;

        Vector2D ISprite.Size => _rectProvider.ScreenRect.Size;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new, blank material with no texture, shader, etc.
        /// </summary>
        public GuiSprite(IRectProvider rectProvider)
        {
            _quadNode = new QuadNode();

            if (rectProvider == null)
                throw new ArgumentNullException(nameof(rectProvider));

            _quadNode.Name = nameof(GuiSprite);
            _rectProvider = rectProvider;
            _rectProvider.ScreenRectChanged += OnScreenRectChanged;
            OnScreenRectChanged(null, null);
        }

        /// <summary>
        /// Initializes a new quad and copies the settings from the given <see cref="ISprite"/>.
        /// </summary>
        public GuiSprite(IRectProvider rectProvider, ISprite sprite) : this(rectProvider) 
        {
            CopyFrom(sprite);
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Copies the settings determined by <see cref="IMaterial"/> from the given sprite.
        /// </summary>
        public void CopyFrom(IMaterial material)
        {
            if (material != null)
            {
                Shader = material.Shader;
                ShaderConstants?.Clear();
                if (material.ShaderConstants != null && material.ShaderConstants.Count > 0)
                {
                    if (ShaderConstants == null) ShaderConstants = new ShaderConstantCollection();
                    ShaderConstants.AddRange(material.ShaderConstants);
                }
                Texture = material.Texture;
                Color = material.Color;
                TargetBlendMode = material.TargetBlendMode;
            }
            else
            {
                Shader = null;
                ShaderConstants?.Clear();
                Texture = null;
                Color = Color.White;
                TargetBlendMode = TargetBlendMode.AlphaBlend;
            }
        }

        /// <summary>
        /// Copies the settings determined by <see cref="ISprite"/> from the given sprite.
        /// </summary>
        public void CopyFrom(ISprite sprite)
        {
            CopyFrom((IMaterial)sprite);
            if (sprite != null)
            {
                VertexColor = sprite.VertexColor;
                UVRect = sprite.UVRect;
            }
            else
            {
                VertexColor = Color.Zero;
                UVRect = Rect.Zero;
            }
        }

        /// <summary>Same as <see cref="CopyFrom(IMaterial)"/> (the name the widget sprite components use).</summary>
        public void CopySpriteFrom(IMaterial material)
        {
            CopyFrom(material);
        }

        /// <summary>Same as <see cref="CopyFrom(ISprite)"/> (the name the widget sprite components use).</summary>
        public void CopySpriteFrom(ISprite sprite)
        {
            CopyFrom(sprite);
        }

        /// <summary>
        /// Copies all settings (not including rects) from <paramref name="other"/>.
        /// </summary>
        public void CopySettingsFrom(GuiSprite other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            CopyFrom((ISprite)other);
            Bleed = other.Bleed;
        }

        #endregion
        #region XMLText

        /// <summary>
        /// Writes this material to an <see cref="OTGroupNode"/>.
        /// </summary>
        void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
        {
            OTGroupNode group = node as OTGroupNode;
            if (group == null)
                group = OTGroupNode.Replace(node);

            if (Shader != null)
            {
                s.WriteToPath(group, nameof(Shader), Shader);
                if (ShaderConstants != null)
                {
                    foreach ((var pair, object constant) in ShaderConstants)
                    {
                        (var id, var type) = pair;
                        if (Shader.DefinesConstant(id, type))
                            s.WriteToPath(group, id.GetConstantName(type), constant);
                    }
                }
            }
            else
            {
                if (group.Contains(nameof(Shader)))
                    group[nameof(Shader)].Parent.LocalChildren.Remove(group[nameof(Shader)]);
            }

            if (Texture != null || group.Contains(nameof(Texture)))
                s.WriteToPath(group, nameof(Texture), Texture);

            if (TargetBlendMode != TargetBlendMode.AlphaBlend || group.Contains(nameof(TargetBlendMode)))
                s.WriteToPath(group, nameof(TargetBlendMode), TargetBlendMode);

            if (!Color.Equals(Material.GetDefaultColor(group)) || group.Contains(nameof(Color)))
                s.WriteToPath(group, nameof(Color), Color);

            if (VertexColor != Color.White || group.Contains(nameof(VertexColor)))
                s.WriteToPath(group, nameof(VertexColor), VertexColor);

            if (Bleed != Borders.Zero || group.Contains(nameof(Bleed)))
                s.WriteToPath(group, nameof(Bleed), Bleed);

            if (group.Contains(nameof(UVRect)))
                s.WriteToPath(group, nameof(UVRect), UVRect);
            else if (Texture != null)
            {
                if (!UVRect.Equals(Texture.SourceUVRect) || group.Contains("Source"))
                    s.WriteToPath(group, "Source", Texture.GetPixelSourceRect(UVRect));
            }
            else if (UVRect != Rect.Zero)
            {
                s.WriteToPath(group, nameof(UVRect), UVRect);
            }
        }

        /// <summary>
        /// Prepares for reading values from an <see cref="OTGroupNode"/>.
        /// </summary>
        void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker pt)
        {
            OTGroupNode group = source as OTGroupNode;
            if (group == null)
                throw new DeserializeException("Unable to read Material from non-Group node at path '" + source.PathWithFile + "'.");

            using (pt?.BeginSubOperation(2.1f))
            {
                using (pt?.BeginSubOperation(1, nameof(Shader)))
                {
                    if (group.Contains(nameof(Shader)))
                    {
                        Shader = s.Read<Shader>(group[nameof(Shader)], ReadFlags.None, pt);
                        foreach (ShaderConstant c in Shader.Constants)
                        {
                            if (group.Contains(c.Name))
                            {
                                object o = s.Read(group[c.Name], c.SystemType);
                                if (ShaderConstants == null)
                                    ShaderConstants = new ShaderConstantCollection();
                                ShaderConstants.Add(c.ID, c.Type, o);
                            }
                        }
                    }
                }
                using (pt?.BeginSubOperation(1, nameof(Texture)))
                {
                    if (group.Contains(nameof(Texture))) Texture = s.Read<Texture>(group[nameof(Texture)], ReadFlags.None, pt);
                    else Texture = null;
                }

                if (group.Contains(nameof(TargetBlendMode))) TargetBlendMode = s.Read<TargetBlendMode>(group[nameof(TargetBlendMode)]);
                else TargetBlendMode = TargetBlendMode.AlphaBlend;

                if (group.Contains(nameof(Color))) Color = s.Read<Color>(group[nameof(Color)]);
                else Color = Material.GetDefaultColor(group);
            }

            if (group.Contains(nameof(UVRect)))
            {
                UVRect = s.Read<Rect>(group[nameof(UVRect)]);
            }
            else if (Texture != null)
            {
                if (group.Contains("Source")) UVRect = Texture.GetUVRect(s.Read<Rect>(group["Source"]));
                else UVRect = Texture.SourceUVRect;
            }
            else
            {
                UVRect = Rect.Zero;
            }

            if (group.Contains(nameof(VertexColor))) VertexColor = s.Read<Color>(group[nameof(VertexColor)]);
            else VertexColor = Color.White;

            if (group.Contains(nameof(Bleed))) Bleed = s.Read<Borders>(group[nameof(Bleed)]);
            else Bleed = Borders.Zero;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Moves the quad to the rect provider's screen rect, extended by <see cref="Bleed"/>.
        /// </summary>
        private void OnScreenRectChanged(object sender, RectEventArgs e)
        {
            Quad q = _quadNode.Quad;
            q.SetPosition(Bleed.ExtendRect(_rectProvider.ScreenRect));
            _quadNode.Quad = q;
        }

        #endregion
    }
}
