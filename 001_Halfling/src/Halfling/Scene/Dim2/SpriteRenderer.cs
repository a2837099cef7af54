/*
 * Draws a material-backed quad centred on its node, sized by Size and textured over UVRect. Corner
 * positions are not worked out at draw time: transform changes, activation and Size changes only
 * mark the bounds stale through SetNeedsReBound. GetRenderBounds later writes the world-space
 * corners into _quad and returns their bounding box, and Draw then submits that quad. CopyFrom
 * copies material, then sprite, settings from another instance, or resets them when given null.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using System;
using System.Collections.Generic;

namespace Halfling.Scene.Dim2
{
    public partial class SpriteRenderer : Component
    { 
        public Halfling.Graphics.Color VertexColor
        {
            // Only V1's color is read back as the value for the whole quad.
            get => _quad.V1.Color;
            set => _quad.SetColor(value);
        }

        /// <summary>
        /// The node check skips marking bounds stale while detached; activation marks them anyway.
        /// </summary>
        public Vector2D Size { get => p_size; set { if (value.Equals(p_size) == false) { p_size = value; if (this.Node != null) { OnPointsChanged(null, null); } } } }

        /// <summary>
        /// V1 and V4 are opposite corners, so their UVs give the rectangle's edges.
        /// </summary>
        public Rect UVRect { get { Vector2D v1 = _quad.V1.TextureUV; Vector2D v2 = _quad.V4.TextureUV; return Rect.FromEdges(v1.X, v1.Y, v2.X, v2.Y); } set { _quad.SetUVs(value); } }


        public new int RenderBucket { get => base.RenderBucket; set => base.RenderBucket = value; }
        public new int RenderLayer { get => base.RenderLayer; set => base.RenderLayer = value; }


        public SpriteRenderer(ISprite sprite) : this()
        {
            CopyFrom(sprite);
        }

        public void CopyFrom(IMaterial material)
        {
            if (material != null)
            {
                this.Shader = material.Shader;
                // Old constants are cleared so none from an earlier material survive; the
                // collection is created only when there is something to copy.
                this.ShaderConstants?.Clear();
                if (material.ShaderConstants != null && material.ShaderConstants.Count > 0)
                {
                    if (this.ShaderConstants == null)
                    {
                        this.ShaderConstants = new Halfling.Graphics.ShaderConstantCollection();
                    }
                    this.ShaderConstants.AddRange(material.ShaderConstants);
                }

                this.Texture = material.Texture;
                this.Color = material.Color;
                this.TargetBlendMode = material.TargetBlendMode;
            }
            else
            {
                this.Shader = null;
                this.ShaderConstants?.Clear();
                this.Texture = null;
                this.Color = Halfling.Graphics.Color.White;
                this.TargetBlendMode = Graphics.TargetBlendMode.AlphaBlend;
            }
        }

        public void CopyFrom(ISprite sprite)
        {
            // Material settings, including the null reset, are applied before the sprite-only
            // values.
            CopyFrom((IMaterial)sprite);
            if (sprite != null)
            {
                VertexColor = sprite.VertexColor;
                Size = sprite.Size;
                UVRect = sprite.UVRect;
            }
            else
            {
                VertexColor = Halfling.Graphics.Color.Zero;
                Size = Vector2D.Zero;
                UVRect = Rect.Zero;

            }
        }

        protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            App.Graphics.SetToMaterial(this);
            App.Graphics.Draw<Quad>(ref _quad);
        }

        protected override void OnComponentActivated()
        {
            this.Node.WorldTransformChanged += OnPointsChanged;
            // Marks bounds stale at once so the quad gets placed for the node's current transform.
            OnPointsChanged(null, null);
        }

        protected override void OnComponentDeactivated()
        {
            // Unsubscribing keeps a deactivated component from reacting to transform changes.
            this.Node.WorldTransformChanged -= OnPointsChanged;
        }

        private void OnPointsChanged(object sender, EventArgs e)
        {
            SetNeedsReBound();
        }

        protected override Rect? GetRenderBounds(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            // Corners lie around the node's origin: Size (4,2) with an identity transform gives
            // (-2,-1), (2,-1), (-2,1), (2,1), bounded by (-2,-1) to (2,1).
            Halfling.Geometry.Vector2D size = Size;
            float xRadius = size.X / 2;
            float yRadius = size.Y / 2;
            var t = this.Node.WorldTransform;

            Halfling.Geometry.Vector2D p1 = t.Transform(new Halfling.Geometry.Vector2D(-xRadius , -yRadius ), false);
            Halfling.Geometry.Vector2D p2 = t.Transform(new Halfling.Geometry.Vector2D(xRadius , -yRadius ), false);
            Halfling.Geometry.Vector2D p3 = t.Transform(new Halfling.Geometry.Vector2D(-xRadius , yRadius ), false);
            Halfling.Geometry.Vector2D p4 = t.Transform(new Halfling.Geometry.Vector2D(xRadius , yRadius ), false);

            // These assignments are where the quad's drawn positions get updated.
            _quad.V1.Location = (Vector3D)p1;
            _quad.V2.Location = (Vector3D)p2;
            _quad.V3.Location = (Vector3D)p3;
            _quad.V4.Location = (Vector3D)p4;

            return Rect.BoundPoints( p1, p2, p3, p4   );
        }


        protected override Component GetClone(IDictionary<object, object> clones)
        {
            // The clone is built from this instance through CopyFrom, so it takes the same
            // material, vertex color, size and UVs.
            return new SpriteRenderer((ISprite)this);
        }
    }
}
