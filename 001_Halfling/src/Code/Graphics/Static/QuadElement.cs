/*
 * Renders one quad with a private material: every material property setter writes through to that
 * material and raises RenderStateChanged only when the value changes, while setting the quad
 * recomputes Bounds and raises GeometryChanged. CreateStaticRenderBatch hands the element to a
 * nested batch that keeps, in a GraphicsList, the quads of elements whose material equals its own,
 * and re-applies that list lazily on draw.
 */
using System;

namespace Halfling.Graphics.Static
{
    using Geometry;

    // A single quad drawn with a material
    public class QuadElement : BaseRenderElement, IMaterial
    {
        #region Private Fields

        private Quad _quad;
        /// <summary>
        /// Created with the element; the property setters change its contents, while the field
        /// itself is never reassigned.
        /// </summary>
        private readonly Material _mat = new Material();

        #endregion

        #region Constructors

        public QuadElement()
        { }

        public QuadElement(Quad quad, IMaterial material)
        {
            // Goes through the property setters, so Bounds is computed here unless the quad equals
            // the value _quad already holds, in which case Bounds stays null.
            Quad = quad;
            SetTo(material);
        }

        #endregion

        #region Public Properties

        public Quad Quad
        {
            get { return _quad; }
            set
            {
                if (value != _quad)
                {
                    _quad = value;
                    // Bounds is refreshed before GeometryChanged fires, so a listening batch that
                    // reads Quad or Bounds sees the new values.
                    UpdateBounds();
                    InvokeGeometryChanged();
                }
            }
        }

        public Shader Shader
        {
            get { return _mat.Shader; }
            set
            {
                if (value != _mat.Shader)
                {
                    _mat.Shader = value;
                    InvokeRenderStateChanged();
                }
            }
        }

        public ShaderConstantCollection ShaderConstants
        {
            get { return _mat.ShaderConstants; }
            set
            {
                // Subscriptions move from the old collection to the new one, so edits inside
                // whichever collection is current raise RenderStateChanged; null is allowed on
                // either side.
                if (value != _mat.ShaderConstants)
                {
                    // Unsubscribe from the old constants
                    if (_mat.ShaderConstants != null)
                    {
                        _mat.ShaderConstants.ConstantAdded -= OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantRemoved -= OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantModified -= OnShaderConstantsChanged;
                    }
                    _mat.ShaderConstants = value;
                    // Subscribe to the new constants
                    if (_mat.ShaderConstants != null)
                    {
                        _mat.ShaderConstants.ConstantAdded += OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantRemoved += OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantModified += OnShaderConstantsChanged;
                    }
                    InvokeRenderStateChanged();
                }
            }
        }

        public Texture Texture
        {
            get { return _mat.Texture; }
            set
            {
                if (value != _mat.Texture)
                {
                    _mat.Texture = value;
                    InvokeRenderStateChanged();
                }
            }
        }

        public Color Color
        {
            get { return _mat.Color; }
            set
            {
                if (value != _mat.Color)
                {
                    _mat.Color = value;
                    InvokeRenderStateChanged();
                }
            }
        }

        public TargetBlendMode TargetBlendMode
        {
            get { return _mat.TargetBlendMode; }
            set
            {
                if (value != _mat.TargetBlendMode)
                {
                    _mat.TargetBlendMode = value;
                    InvokeRenderStateChanged();
                }
            }
        }

        #endregion

        #region Public Methods

        // Copies the given material's settings, or resets to defaults when null
        public void SetTo(IMaterial material)
        {
            // Properties are assigned one at a time through their setters, each raising
            // RenderStateChanged only if it changes. Existing constants are cleared first so the
            // source's constants replace rather than join them, and a collection is created only
            // when there is something to copy.
            if (material != null)
            {
                Shader = material.Shader;
                if (ShaderConstants != null)
                { ShaderConstants.Clear(); }
                if (material.ShaderConstants != null && material.ShaderConstants.Count > 0)
                {
                    if (ShaderConstants == null)
                    { ShaderConstants = new ShaderConstantCollection(); }
                    ShaderConstants.AddRange(material.ShaderConstants);
                }
                Texture = material.Texture;
                Color = material.Color;
                TargetBlendMode = material.TargetBlendMode;
                return;
            }

            // With no material the settings fall back to defaults, but an existing constants
            // collection is emptied and kept rather than replaced.
            Shader = null;
            if (ShaderConstants != null)
            { ShaderConstants.Clear(); }
            Texture = null;
            Color = Color.White;
            TargetBlendMode = TargetBlendMode.BlendAlpha;
        }

        public override void Draw(Renderer ren)
        {
            // The material must be set on the renderer before the quad is drawn, since the draw
            // call takes only the quad.
            ren.SetToMaterial(_mat);
            ren.Draw(ref _quad);
        }

        public override IStaticRenderBatch CreateStaticRenderBatch(Renderer ren)
        {
            StaticRenderBatch batch = new StaticRenderBatch(_mat, ren);
            batch.Add(this);
            return batch;
        }

        public new QuadElement Clone()
        {
            // Builds the copy through the constructor, so its settings come from SetTo, which adds
            // the source's constants rather than assigning the source's collection.
            return new QuadElement(_quad, _mat);
        }

        #endregion

        #region Protected Methods

        protected override BaseRenderElement GetClone()
        {
            return Clone();
        }

        #endregion

        #region Private Methods

        private void UpdateBounds()
        {
            // The four vertex locations are cast to Vector2D and passed to Rect.BoundPoints; the
            // Bounds setter then raises BoundsChanged only if the result differs.
            Bounds = Rect.BoundPoints(new Vector2D[] { (Vector2D)_quad.V1.Location, (Vector2D)_quad.V2.Location, (Vector2D)_quad.V3.Location, (Vector2D)_quad.V4.Location });
        }

        private void OnShaderConstantsChanged(object sender, ShaderConstantEventArgs e)
        {
            InvokeRenderStateChanged();
        }

        #endregion

        #region StaticRenderBatch

        // Batches quads that share the same material
        private class StaticRenderBatch : BaseStaticRenderBatch<QuadElement>
        {
            /// <summary>
            /// Built from the material of the element that created the batch; CanBatch compares
            /// candidates against it.
            /// </summary>
            private readonly Material _mat;
            private readonly GraphicsList<Quad> _quads;
            /// <summary>
            /// Set by every geometry edit and cleared after Apply in Draw, so several edits between
            /// draws cost one Apply: inserting three quads and updating one, then drawing, applies
            /// once.
            /// </summary>
            private bool _needsApply;

            public StaticRenderBatch(IMaterial mat, Renderer ren)
            {
                _mat = new Material(mat);
                _quads = new GraphicsList<Quad>(ren);
            }

            public override void Draw(Renderer ren)
            {
                if (_needsApply)
                {
                    _quads.Apply();
                    _needsApply = false;
                }
                ren.SetToMaterial(_mat);
                _quads.Draw(ren);
            }

            public override bool CanBatch(IRenderElement element)
            {
                if (element == null)
                { throw new ArgumentNullException("element"); }
                QuadElement quadElement = element as QuadElement;
                // Only another QuadElement whose material equals this batch's material by
                // Material.Equals can join.
                return quadElement != null && quadElement._mat.Equals(_mat);
            }

            protected override void OnInsertGeometry(int index, QuadElement element)
            {
                // Quads are kept at the same index as their elements, matching the base class's
                // ordering.
                _quads.Insert(index, element.Quad);
                _needsApply = true;
            }

            protected override void OnUpdateGeometry(int index, QuadElement element)
            {
                _quads[index] = element.Quad;
                _needsApply = true;
            }

            protected override void OnRemoveGeometry(int index)
            {
                _quads.RemoveAt(index);
                _needsApply = true;
            }

            protected override void DisposeGeometry()
            {
                _quads.Dispose();
            }
        }

        #endregion
    }
}
