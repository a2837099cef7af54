/*
 * Turns a GUI rect provider into a drawable quad. Material properties pass straight through to an
 * internal QuadNode. Vertex color, UVs and position are changed by reading the node's Quad,
 * editing it, and assigning it back. The constructor subscribes to the provider's screen-rect
 * changes and places the quad once, so the quad's position follows the rect from the start.
 * CopyFrom takes another sprite's material and quad settings, or resets them when the source is
 * null.
 */
using System;

namespace Halfling.Gui.Components.Graphics
{
    using Geometry;
    using Halfling.Graphics;
    using Halfling.Graphics.RenderTrees;
    using Rects;

    public class GuiSprite : ISprite, IMaterial
    {
        private readonly IRectProvider _rectProvider;

        private readonly QuadNode _quadNode = new QuadNode();

        #region IMaterial

        public Shader Shader
        {
            get { return _quadNode.Shader; }
            set { _quadNode.Shader = value; }
        }

        public ShaderConstantCollection ShaderConstants
        {
            get { return _quadNode.ShaderConstants; }
            set { _quadNode.ShaderConstants = value; }
        }

        public Texture Texture
        {
            get { return _quadNode.Texture; }
            set { _quadNode.Texture = value; }
        }

        public Color Color
        {
            get { return _quadNode.Color; }
            set { _quadNode.Color = value; }
        }

        public TargetBlendMode TargetBlendMode
        {
            get { return _quadNode.TargetBlendMode; }
            set { _quadNode.TargetBlendMode = value; }
        }

        #endregion

        #region ISprite
     
        public Color VertexColor
        {
            // Reads only V1's color, even though the setter goes through SetColor on the whole
            // quad.
            get { return _quadNode.Quad.V1.Color; }
            set
            {
                Quad quad = _quadNode.Quad;
                quad.SetColor(value);
                _quadNode.Quad = quad;
            }
        }

        public Rect UVRect
        {
            get
            {
                // V1 and V4 are treated as opposite corners: with V1 UV (0,0) and V4 UV (1,1), the
                // rect has edges 0, 0, 1, 1.
                Quad quad = _quadNode.Quad;
                Vector2D uv1 = quad.V1.TextureUV;
                Vector2D uv2 = quad.V4.TextureUV;

                return Rect.FromEdges(uv1.X, uv1.Y, uv2.X, uv2.Y);
            }
            set
            {
                Quad quad = _quadNode.Quad;
                quad.SetUVs(value);
                _quadNode.Quad = quad;
            }
        }

        /// <summary>
        /// Computed from the provider's current ScreenRect on every read, so it never goes stale
        /// between change events.
        /// </summary>
        Vector2D ISprite.Size { get { return _rectProvider.ScreenRect.Size; } }

        #endregion

        public IRenderTreeLeafNode LeafNode { get { return _quadNode; } }

        public GuiSprite(IRectProvider rectProvider)
        {
            if (rectProvider == null)
            {
                throw new ArgumentNullException("rectProvider");
            }

            _quadNode.Name = "GuiSprite";

            _rectProvider = rectProvider;
            _rectProvider.ScreenRectChanged += OnScreenRectChanged;
            // Places the quad right away, before any change event fires; the handler ignores its
            // arguments, so nulls are acceptable.
            OnScreenRectChanged(null, null);
        }

        public GuiSprite(IRectProvider rectProvider, ISprite sprite) : this(rectProvider)
        {
            CopyFrom(sprite);
        }

        public void CopyFrom(IMaterial material)
        {
            if (material != null)
            {
                Shader = material.Shader;

                // Clears the old constants first so they are not merged with the source's. A new
                // collection is created only when the source actually has constants to add.
                ShaderConstants?.Clear();

                if (material.ShaderConstants != null && material.ShaderConstants.Count > 0)
                {
                    if (ShaderConstants == null)
                    {
                        ShaderConstants = new ShaderConstantCollection();
                    }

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

                TargetBlendMode = TargetBlendMode.BlendAlpha;
            }
        }

        public void CopyFrom(ISprite sprite)
        {
            // The cast selects the IMaterial overload; without it this call would resolve to this
            // same method and recurse. A null sprite still reaches it and resets the material.
            CopyFrom((IMaterial)sprite);

            if (sprite != null)
            {
                VertexColor = sprite.VertexColor;

                UVRect = sprite.UVRect;
            }
            else
            { 
                // A null sprite zeroes vertex color and UVs, unlike the material defaults of White
                // and BlendAlpha.
                VertexColor = Color.Zero;

                UVRect = Rect.Zero;
            }
        }

        private void OnScreenRectChanged(Object sender, RectEventArgs e)
        {
            Quad quad = _quadNode.Quad;
            quad.SetPosition(_rectProvider.ScreenRect);
            _quadNode.Quad = quad;
        }
    }
}
