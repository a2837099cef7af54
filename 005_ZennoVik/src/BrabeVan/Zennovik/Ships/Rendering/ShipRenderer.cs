/*
 * Draws a ship's parts as named layers of atlas quads, with each layer drawn in either a lower or
 * an upper stage. GetLayerQuads creates one quad manager per layer name the first time it is asked
 * for. It also files that name under its stage, keyed by the layer's bucket number. Each drawing
 * path saves the renderer state it changes, draws the registered layers in ascending bucket order,
 * and then restores that state. The event handlers flag the render bounds for recomputing when the
 * node moves or parts change, and Dispose releases every manager.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Network;
using Halfling.Scene.Dim2;
using Halfling.Timing;
using ZennoVik.Game.Sandbox;
using ZennoVik.Ships.Parts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoVik.Ships.Rendering {
    class ShipRenderer : ShipComponent, IDisposable {
        public ShipRules Rules { get { return Ship.Rules; } }
        /// <summary>
        /// Holds one quad manager per layer name. GetLayerQuads fills it on demand, and Dispose
        /// empties it.
        /// </summary>
        private readonly Dictionary<string, PrimitiveManager<AtlasQuad>> _layersByName =
            new Dictionary<string, PrimitiveManager<AtlasQuad>>();
        /// <summary>
        /// Maps each layer's UniqueBucket to its name. A SortedDictionary enumerates keys in
        /// ascending order, so lower bucket numbers draw first. Add throws if two layers in one
        /// stage share a bucket.
        /// </summary>
        private readonly SortedDictionary<int, string> _lowerStages = new SortedDictionary<int, string>();
        private readonly SortedDictionary<int, string> _upperStages = new SortedDictionary<int, string>();

        #region implement ISceneComponent
        public ShipRenderer() : base(false) {
            RenderBucket = GameRoot.SandboxRenderBucket;
            RenderLayer = RenderBucketBaseLayer.ComponentUnderShapeOutlines;
        }

        /// <summary>
        /// Only the managers are disposed and removed here. The stage maps keep their names.
        /// </summary>
        public void Dispose() {
            foreach (var pm in _layersByName.Values) {
                pm.Dispose();
            }
            _layersByName.Clear();
        }
        #endregion

        #region layers
        /// <summary>
        /// Registration in a stage map happens only when the manager is first created, so each
        /// layer name appears once in its stage. Callers fill the returned manager with quads, and
        /// DrawLayer later draws it.
        /// </summary>
        public PrimitiveManager<AtlasQuad> GetLayerQuads(string layerName) {
            PrimitiveManager<AtlasQuad> manager;
            if (!_layersByName.TryGetValue(layerName, out manager)) {
                manager = new PrimitiveManager<AtlasQuad>(App.Renderer);
                _layersByName.Add(layerName, manager);

                var layer = Ship.Rules.RenderLayers[layerName];
                switch (layer.RenderStage) {
                    case ShipRenderStage.Lower:
                        _lowerStages.Add(layer.UniqueBucket, layerName);
                        break;
                    case ShipRenderStage.Upper:
                        _upperStages.Add(layer.UniqueBucket, layerName);
                        break;
                    default:
                        throw new NotSupportedException(
                            "Unknown ShipRenderStage '" + layer.RenderStage + "'.");
                }
            }
            return manager;
        }
        #endregion

        #region manual rendering
        /// <summary>
        /// Sets the world transform to the node's world transform, so quads stored in ship-local
        /// space land at the ship's position. It then sets the allegiance colour from the owner's
        /// player index and draws one stage with GameRoot.StencilTarget as the stencil texture. The
        /// render target must be restored because DrawLayer switches it per layer.
        /// </summary>
        public void DrawStage(ShipRenderStage stage) {
            // save current renderer state
            var oldWorld = App.Renderer.WorldTransform;
            var oldRT = App.Renderer.RenderTarget;

            // set for our transforms
            App.Renderer.WorldTransform = Node.WorldTransform;
            // ship allegiance color
            App.Renderer.SetFloat4("_allegianceColor", 
                ZennoVikApp.Rules.GetAllegianceColor(Ship.Metadata.PlayerIndex));

            // draw each layer
            switch (stage) {
                case ShipRenderStage.Lower:
                    DrawLowerStage(oldRT, GameRoot.StencilTarget);
                    break;
                case ShipRenderStage.Upper:
                    DrawUpperStage(oldRT, GameRoot.StencilTarget);
                    break;
                default:
                    throw new NotSupportedException(
                        "Unknown ShipRenderStage '" + stage + "'.");
            }

            // restore renderer state
            App.Renderer.WorldTransform = oldWorld;
            App.Renderer.RenderTarget = oldRT;
        }

        /// <summary>
        /// Tints only discontiguous parts that still belong to a ship. The colour blends between
        /// two rule colours by t, which is derived from the clock time and the rule interval, so
        /// the tint changes as time passes.
        /// </summary>
        public void DrawEditorOverlay(SandboxRules sandboxRules) {
            if (sandboxRules == null) {
                throw new ArgumentNullException("sandboxRules");
            }
            var oldWorld = App.Renderer.WorldTransform;
            App.Renderer.WorldTransform = Node.WorldTransform;

            float t = Mathx.Wave((float)App.Clock.Time,
                (float)sandboxRules.InvalidExistingPartInterval);
            Color overlayColor = Color.Lerp(sandboxRules.InvalidExistingPartColor1,
                sandboxRules.InvalidExistingPartColor2, t);

            var parts = Ship.StructureContiguity.DiscontiguousParts.Where(p => p.Ship != null);
            foreach (var part in parts) {
                part.DrawOverlay(overlayColor, Ship.Rules.PartsOverlayShader);
            }

            App.Renderer.WorldTransform = oldWorld;
        }

        /// <summary>
        /// Nothing is drawn for a ship without parts, and the bounding circle is not read in that
        /// case.
        /// </summary>
        public void DrawShipGhost(Vector2D location, Direction rotation, Color color) {
            if (Ship.Parts.Count == 0) { return; }

            // get centered around ship
            var focus = Ship.Parts.BoundingCircle.Value.Center;
            var oldWorld = App.Renderer.WorldTransform;
            // The steps run in this order: move the bounding-circle centre to the origin, rotate
            // about it, then move it to location. For example, with focus (5,2), location (100,50)
            // and zero rotation, a part at (5,2) lands at (100,50).
            var newWorld = Matrix.Translation(-focus);
            // then rotate into position
            var m2 = Matrix.RotationXY(rotation);
            newWorld = Matrix.Product(m2, newWorld);
            // then move into position at mouse world
            m2 = Matrix.Translation(location);
            newWorld = Matrix.Product(m2, newWorld);
            App.Renderer.WorldTransform = newWorld;

            // render all of our quads into the surface of our texture
            foreach (string layer in _lowerStages.Values.Concat(_upperStages.Values)) {
                // Only layers already registered through GetLayerQuads and flagged
                // DrawWithShipGhost are drawn, lower stage before upper.
                if (!Ship.Rules.RenderLayers[layer].DrawWithShipGhost) { continue; }

                var manager = _layersByName[layer];
                App.Renderer.SetToMaterial(Ship.Rules.RenderLayers[layer].Material);
                // The ghost shader and tint are reapplied after each layer's material is set.
                App.Renderer.Shader = Ship.Rules.PartsGhostShader;
                App.Renderer.Color = color;
                manager.Draw(App.Renderer);
            }

            // restore renderer world matrix
            App.Renderer.WorldTransform = oldWorld;
        }

        /// <summary>
        /// Draws a 64-segment ring from radius out to radius plus the sprite height times
        /// cameraScale, in the current world transform. For example, radius 10, sprite height 8 and
        /// scale 0.5 give an outer radius of 14.
        /// </summary>
        public void DrawShipCircle(ISprite sprite, Vector2D location, Color colorFactor, float radius, float cameraScale) {
            if (sprite == null) {
                throw new ArgumentNullException("sprite");
            }

            App.Renderer.SetToMaterial(sprite);

            var circ = new Circle(location, radius);
            float outerRadius = circ.Radius + sprite.Size.Y * cameraScale;
            Color vertColor = sprite.VertexColor * colorFactor;
            var circle = new Halfling.Graphics.Circ(circ.Center, circ.Radius, outerRadius,
                64, vertColor, sprite.UVRect);
            circle.Draw(App.Renderer);
        }

        /// <summary>
        /// Fits the blueprint parts, not the built parts, into rt and draws both stages into it.
        /// Every renderer setting it changes is restored afterwards.
        /// </summary>
        public void CaptureScreenShot(RenderTarget rt) {
            if (rt == null) {
                throw new ArgumentNullException("rt");
            }

            // don't query focus/zoom if there are no parts
            if (Ship.BlueprintParts.Count == 0) { return; }

            // set up camera projection to take screenshot with
            var subfocus = (Rect)Ship.BlueprintParts.BoundingRect.Value;
            subfocus = subfocus.Inflate(3f, 3f);

            int width = rt.SourceSize.X, height = rt.SourceSize.Y;
            // This takes the smaller scale, so both axes fit. For a 512x256 target and a 40x10
            // rect, zoom is min(12.8, 25.6) = 12.8, so the width fills the target.
            float zoom2 = Math.Min(width / subfocus.Width, height / subfocus.Height);

            // save current renderer state
            var oldProj = App.Renderer.ProjectionTransform;
            var oldView = App.Renderer.ViewTransform;
            var oldWorld = App.Renderer.WorldTransform;
            var oldClipper = App.Renderer.Clipper;
            var oldViewport = App.Renderer.Viewport;
            var oldRT = App.Renderer.RenderTarget;

            // set for our transforms
            App.Renderer.ProjectionTransform = Matrix.Scaling(2f / width, -2f / height);
            App.Renderer.ViewTransform = Matrix.Scaling(zoom2, zoom2);
            App.Renderer.WorldTransform = Matrix.Translation(-subfocus.Center);
            App.Renderer.Viewport = new IntRect(0, 0, width, height);
            App.Renderer.Clipper = null;

            // set up new rendertarget for rendering into
            var stencilTarget = App.Renderer.CreateRenderTarget(rt.SourceSize);
            App.Renderer.RenderTarget = stencilTarget;
            // clear the target to prepare for rendering
            App.Renderer.Clear(Color.Zero, 1.0f);
            // set this renderbuffer as the stencil texture
            App.Renderer.SetSampler2D("_stencilTarget", stencilTarget);
            // The actual size can exceed the source size, so this ratio scales coordinates to the
            // used region. The offset is half a texel in each axis.
            App.Renderer.SetFloat2("_stencilTargetRatio", new Vector2D(
                ((float)stencilTarget.SourceSize.X / stencilTarget.ActualSize.X),
                ((float)stencilTarget.SourceSize.Y / stencilTarget.ActualSize.Y)));
            App.Renderer.SetFloat2("_stencilTargetOffset", new Vector2D(
                0.5f/stencilTarget.ActualSize.X,
                0.5f/stencilTarget.ActualSize.Y));

            // render to our target
            App.Renderer.RenderTarget = rt;
            App.Renderer.Clear(Color.Zero, 1.0f);
            DrawLowerStage(rt, stencilTarget);
            DrawUpperStage(rt, stencilTarget);

            // cleanup
            stencilTarget.Dispose();
            App.Renderer.RenderTarget = oldRT;
            App.Renderer.Clipper = oldClipper;
            App.Renderer.Viewport = oldViewport;
            App.Renderer.WorldTransform = oldWorld;
            App.Renderer.ViewTransform = oldView;
            App.Renderer.ProjectionTransform = oldProj;
        }

        /// <summary>
        /// Renders the built parts at 64 pixels per world unit, with each axis capped at 4096. For
        /// example, 30x80 bounds give 1920x5120, which becomes 1920x4096. CaptureScreenShot then
        /// shrinks the zoom so everything fits.
        /// </summary>
        public void SaveFullSizeScreenShotAs(string filepath) {
            if (filepath == null) {
                throw new ArgumentNullException("filepath");
            }

            var worldBounds = (Rect)Ship.Parts.BoundingRect.Value;
            worldBounds = worldBounds.Inflate(3f, 3f);

            // Casting before multiplying truncates fractional world sizes.
            var fullSize = (IntVector2D)worldBounds.Size * 64;
            fullSize.X = Math.Min(fullSize.X, 4096);
            fullSize.Y = Math.Min(fullSize.Y, 4096);

            var rt = App.Renderer.CreateRenderTarget(fullSize);

            CaptureScreenShot(rt);

            // The pixels are read into a bitmap with a top-left origin, so the target can be
            // disposed before the file is written.
            var bmp = rt.ToBitmap(topLeftOrigin: true);
            rt.Dispose();
            bmp.Save(filepath);
            bmp.Dispose();
        }
        #endregion

        #region rendering
        /// <summary>
        /// These subscriptions must mirror those removed on deactivation. Otherwise the handlers
        /// would keep firing after deactivation.
        /// </summary>
        protected override void OnNetworkedComponentActivated() {
            Node.WorldTransformChanged += OnWorldTransformChanged;
            Ship.Parts.PartAdded += OnPartsChanged;
            Ship.Parts.PartRemoved += OnPartsChanged;
        }

        protected override void OnNetworkedComponentDeactivated() {
            Node.WorldTransformChanged -= OnWorldTransformChanged;
            Ship.Parts.PartAdded -= OnPartsChanged;
            Ship.Parts.PartRemoved -= OnPartsChanged;
        }

        /// <summary>
        /// GetRenderBounds depends on both the node transform and the part set, so any change to
        /// either marks the bounds stale.
        /// </summary>
        private void OnWorldTransformChanged(object sender, EventArgs e) {
            SetNeedsReBound();
        }

        private void OnPartsChanged(Part part) {
            SetNeedsReBound();
        }

        /// <summary>
        /// The crew is drawn after every lower layer, so it sits above them. In CaptureScreenShot
        /// it stays beneath the upper stage, which is drawn next.
        /// </summary>
        private void DrawLowerStage(RenderTarget defaultRenderTarget,
            RenderTarget stencilTarget) {
            // draw each layer in the time from lowest to greatest
            foreach (string layer in _lowerStages.Values) {
                DrawLayer(layer, defaultRenderTarget, stencilTarget);
            }
            // put crew on last
            Ship.Crew.Draw();
        }

        private void DrawUpperStage(RenderTarget defaultRenderTarget,
            RenderTarget stencilTarget) {
            // draw each layer in the time from lowest to greatest
            foreach (string layer in _upperStages.Values) {
                DrawLayer(layer, defaultRenderTarget, stencilTarget);
            }
        }

        /// <summary>
        /// Unknown or empty layers are skipped. Each layer picks its target, either the stencil
        /// texture or the default target, according to its rules.
        /// </summary>
        private void DrawLayer(string layerName, RenderTarget defaultRenderTarget, RenderTarget stencilTarget) {
            PrimitiveManager<AtlasQuad> manager;
            if (!_layersByName.TryGetValue(layerName, out manager) || manager.Count <= 0) {
                return;
            }
            var layerRules = Ship.Rules.RenderLayers[layerName];

            App.Renderer.RenderTarget = layerRules.DrawToStencilTexture
                ? stencilTarget : defaultRenderTarget;
            App.Renderer.SetToMaterial(layerRules.Material);

            // Multiplies the material colour by a blend from white toward the darken colour. A
            // factor of 0 leaves the colour unchanged, and 0.5 lands halfway.
            if (GameRoot != null && GameRoot.BlueprintShowFactor != 0f) {
                App.Renderer.Color *= Color.Lerp(
                    Color.White, Rules.Blueprints.DarkenColorWhenShowingBlueprints,
                    GameRoot.BlueprintShowFactor);
            }

            manager.Draw(App.Renderer);
        }

        /// <summary>
        /// Nothing is drawn here. The component is queued with both stage renderers, which hold it
        /// until they render.
        /// </summary>
        protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect) {
            // and then queue our renders for later
            GameRoot.ShipLowerStageRenderer.QueueRender(this);
            GameRoot.ShipUpperStageRenderer.QueueRender(this);
        }

        protected override Rect? GetRenderBounds(Viewport viewport, Camera camera,
            SceneRoot root, Rect viewRect) {
            return GetRenderBounds();
        }

        /// <summary>
        /// This is a margin in world units added on each axis around the ship's world bounds.
        /// </summary>
        private const float BOUNDS_EXTEND = 3f;
        /// <summary>
        /// Transforms the parts' local bounding rect into world space and widens it by the margin.
        /// The result is null when the parts have no bounding rect.
        /// </summary>
        protected Rect? GetRenderBounds() {
            if (Ship.Parts.BoundingRect != null) {
                var bounds = (Rect)Node.TransformShapeToWorld(
                    (Rect)Ship.Parts.BoundingRect.Value);
                return bounds.Inflate(BOUNDS_EXTEND, BOUNDS_EXTEND);
            }
            else {
                return null;
            }
        }
        #endregion
    }
}
