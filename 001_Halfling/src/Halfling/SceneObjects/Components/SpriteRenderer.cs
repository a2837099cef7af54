/*
 * A scene component that draws one textured, colored rectangle centered on its node. It keeps a
 * single quad whose corner positions are recomputed in world space from Size when the node's world
 * transform changes while the component is active, or when Size changes with a node attached.
 * Those same corners give the render bounds. Material settings are copied from another material or
 * sprite, and Draw applies this component as the renderer's material before drawing the quad.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using System;
using System.Collections.Generic;

namespace Halfling.Scene.Dim2
{
    public class SpriteRenderer : Component, ISprite
    {
        /// <summary>
        /// World-space corners cached by OnPointsChanged so GetRenderBounds can use them without
        /// transforming again.
        /// </summary>
        private Vector2D _p1, _p2, _p3, _p4;

        public Shader Shader { get; set; }
        public ShaderConstantCollection ShaderConstants { get; set; }

        public Texture Texture { get; set; }
        public Color Color { get; set; }
        public TargetBlendMode TargetBlendMode { get; set; }

        public Color VertexColor
        {
            // Reads only the first vertex's color.
            get { return _quad.V1.Color; }
            set { _quad.SetColor(value); }
        }
        private Vector2D p_size;
        public Vector2D Size
        {
            get { return p_size; }
            set
            {
                if (value != p_size)
                {
                    p_size = value;
                    // OnPointsChanged dereferences Node, so without a node the corners are left
                    // for activation to compute.
                    if (Node != null) OnPointsChanged(null,null);
                }
            }
        }
        public Rect UVRect
        {
            get
            {
                // V1 and V4 are opposite corners, so their UVs span the whole rectangle.
                Vector2D uv1 = _quad.V1.TextureUV;
                Vector2D uv2 = _quad.V4.TextureUV;
                return Rect.FromEdges(uv1.X, uv1.Y, uv2.X, uv2.Y);
            }
            set { _quad.SetUVs(value); }
        }

        public SpriteRenderer(ISprite sprite) : this()
        {
            CopyFrom(sprite);
        }

        /// <summary>
        /// Starts with zero area and zero color until size, UVs and vertex color are set.
        /// </summary>
        private Quad _quad = new Quad(Rect.Zero, Graphics.Color.Zero, Rect.Zero);

        public SpriteRenderer() : base() { }

        public void CopyFrom(IMaterial material)
        {
            if (material != null)
            {
                Shader = material.Shader;
                // Existing constants are cleared first so the result replaces rather than merges;
                // the collection is only created when the source has constants.
                if (ShaderConstants != null)
                    ShaderConstants.Clear();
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
                // A null material resets to defaults: no shader or texture, white, alpha blending.
                Shader = null;
                if (ShaderConstants != null) ShaderConstants.Clear();
                Texture = null;
                Color = Graphics.Color.White;
                TargetBlendMode = Graphics.TargetBlendMode.BlendAlpha;
            }
        }

        public void CopyFrom(ISprite sprite)
        {
            // A null sprite passes through as a null material, so material defaults are reset too.
            CopyFrom((IMaterial)sprite);
            if (sprite != null)
            {
                VertexColor = sprite.VertexColor;
                Size = sprite.Size;
                UVRect = sprite.UVRect;
            }
            else
            {
                VertexColor = Graphics.Color.Zero;
                Size = Vector2D.Zero;
                UVRect = Rect.Zero;
            }
        }

        protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            // The material must be set before the quad is drawn, or the previous material would be
            // used.
            App.Renderer.SetToMaterial(this);
            App.Renderer.Draw(ref _quad);
        }

        protected override void OnComponentActivated()
        {
            Node.WorldTransformChanged += OnPointsChanged;
            // Recomputes at once because the transform may have changed while the handler was
            // detached.
            OnPointsChanged(null, null);
        }

        protected override void OnComponentDeactivated()
        {
            Node.WorldTransformChanged -= OnPointsChanged;
        }

        private void OnPointsChanged(object sender, EventArgs e)
        {
            // Example: Size (4,2) gives local corners (-2,-1), (2,-1), (-2,1), (2,1), centered on
            // the node's origin.
            Vector2D s = Size;
            float sW2 = s.X / 2;
            float sH2 = s.Y / 2;
            
            _p1 = Node.TransformPointToWorld(new Vector2D(-sW2, -sH2));
            _p2 = Node.TransformPointToWorld(new Vector2D(sW2, -sH2));
            _p3 = Node.TransformPointToWorld(new Vector2D(-sW2, sH2));
            _p4 = Node.TransformPointToWorld(new Vector2D(sW2, sH2));

            _quad.V1.Location = (Vector3D)_p1;
            _quad.V2.Location = (Vector3D)_p2;
            _quad.V3.Location = (Vector3D)_p3;
            _quad.V4.Location = (Vector3D)_p4;
            
            // The cached bounds are now stale.
            SetNeedsReBound();
        }

        protected override Rect? GetRenderBounds(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            // An axis-aligned box around the four corners, which may be rotated.
            return Rect.BoundPoints(_p1, _p2, _p3, _p4);
        }

        protected override Component GetClone(IDictionary<object, object> clones)
        {
            // The copy constructor copies material, vertex color, size and UVs; corners are
            // recomputed when the clone is activated.
            SpriteRenderer clone = new SpriteRenderer(this);
            return clone;
        }
    }
}
