/*
 * Draws one textured quad, sized by Size, at its node's world transform, with material and
 * geometry copied from a sprite. CopyFrom fills the shader, constants, texture, color, blend mode,
 * vertex color, size and UVs, but not the corner locations. Those are written in GetRenderBounds,
 * which runs after SetNeedsReBound is triggered by a world transform change or a size change. Draw
 * then only sets the material and submits the stored quad.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Resources;
using Halfling.Serialization;

namespace Halfling.Scene.Dim2.Sprites
{
    public partial class SceneSpriteRenderer : SceneComponent
    {
        /// <summary>
        /// Reads the first vertex only, relying on the setter having given every corner the same
        /// color.
        /// </summary>
        public Color VertexColor
        {
            get => _quad.V1.Color;
            set => _quad.SetColor(value);
        }

        public Vector2D Size
        {
            get => p_size;
            set
            {

                // An equal size skips the rebound request, and with no node there is nothing to
                // rebound yet.
                if (!value.Equals(p_size))
                {
                    p_size = value;

                    //Since the worldTransform doesn't call this method, we need to call it here to make sure the render bounds are correct.
                    if (Node != null)
                        OnPointsChanged(null, null);
                }
            }
        }

        public Rect UVRect
        {
            // V1 holds the top-left UV and V4 the bottom-right, matching the corner order written
            // in GetRenderBounds.
            get
            {
                var uv1 = _quad.V1.TextureUV;
                var uv2 = _quad.V4.TextureUV;
                return Rect.FromEdges(uv1.X, uv1.Y, uv2.X, uv2.Y);
            }
            set => _quad.SetUVs(value);
        }

        public Int32 RenderBucket
        {
            get => base.RenderBucket;
            set => base.RenderBucket = value;
        }

        public Int32 RenderLayer
        {
            get => base.RenderLayer;
            set => base.RenderLayer = value;
        }

        public SceneSpriteRenderer(ISprite sprite)
            : this()
        {
            CopyFrom(sprite);
        }

        /// <summary>
        /// Existing constants are cleared in place, and a collection is allocated only when the
        /// source has some. A null material resets to no shader or texture, white color and alpha
        /// blending.
        /// </summary>
        public void CopyFrom(IMaterial material)
        {
            if (material != null)
            {
                Shader = material.Shader;

                ShaderConstants?.Clear();
                if (material.ShaderConstants != null && material.ShaderConstants.Count > 0)
                {
                    if (ShaderConstants == null)
                        ShaderConstants = new ShaderConstantCollection();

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

        public void CopyFrom(ISprite sprite)
        {
            CopyFrom((IMaterial)sprite);

            // A null sprite zeroes size and UVs and sets the vertex color to Color.Zero, leaving
            // an empty quad.
            if (sprite != null)
            {
                VertexColor = sprite.VertexColor;
                Size = sprite.Size;
                UVRect = sprite.UVRect;
            }
            else
            {
                VertexColor = Color.Zero;
                Size = Vector2D.Zero;
                UVRect = Rect.Zero;
            }
        }

        protected override void Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
        {
            //Our vertices are updated when we're parented to a node, so no transform here.
            App.Graphics.SetToMaterial(this);
            App.Graphics.Draw(ref _quad);
        }

        protected override void OnComponentActivated()
        {
            //Always update our points when our node's transform changes
            Node.WorldTransformChanged += OnPointsChanged;
            // Requests a rebound once at activation, since no transform change may follow to
            // trigger one.
            OnPointsChanged(null, null);
        }

        protected override void OnComponentDeactivated()
        {
            //Stop the association when we get detached.
            Node.WorldTransformChanged -= OnPointsChanged;
        }

        private void OnPointsChanged(Object sender, EventArgs e)
        {
            SetNeedsReBound();
        }

        /// <summary>
        /// Each corner is the half-size offset passed through the world matrix without its
        /// translation. For example, Size (64, 32) with an identity matrix gives corners at plus or
        /// minus 32 and 16, and bounds 64 by 32 around the origin. Storing the corners in _quad
        /// here is what keeps Draw current.
        /// </summary>
        protected override Rect? GetRenderBounds(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
        {
            var width = Size.X / 2.0f;
            var height = Size.Y / 2.0f;

            var worldMatrix = Node.WorldTransform;

            var tl = worldMatrix.Transform(new Vector2D(-width, -height), transformTranslation: false);
            var tr = worldMatrix.Transform(new Vector2D(width, -height), transformTranslation: false);
            var bl = worldMatrix.Transform(new Vector2D(-width, height), transformTranslation: false);
            var br = worldMatrix.Transform(new Vector2D(width, height), transformTranslation: false);

            _quad.V1.Location = tl;
            _quad.V2.Location = tr;
            _quad.V3.Location = bl;
            _quad.V4.Location = br;

            return Rect.BoundPoints(tl, tr, bl, br);
        }

        protected override SceneComponent GetClone(IDictionary<Object, Object> clones)
        {
            // Passes this renderer as the sprite source, so the clone copies its material, vertex
            // color, size and UVs.
            return new SceneSpriteRenderer(this);
        }
    }
}
