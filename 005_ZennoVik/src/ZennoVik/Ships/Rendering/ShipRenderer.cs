/*
 * Draws a ship's parts and crew as batches of atlas quads, grouped into render layers that the
 * ship's rules split into a lower and an upper list. A quad manager for each layer is created on
 * request by layer name, and at draw time it is looked up by the layer's rules object. Crew quads
 * share one list, with a fixed-size block for each crewman that is kept packed when a block is
 * released. Geometry is rebuilt lazily: objects register for a refresh, and RefreshGeometry runs
 * them before the scene draw, ghost drawing or a screenshot. The scene Draw only queues this
 * renderer into the game's two ship stages, while DrawStage draws one stage under the ship's world
 * transform.
 */
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Scene.Dim2;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Parts;
using System;
using System.Collections.Generic;

namespace ZennoVik.Ships.Rendering
{
    class ShipRenderer : ShipComponent, IDisposable
    {
        /// <summary>
        /// Margin in ship-local units added around the parts' bounding rectangle, both for scene
        /// culling bounds and for screenshot framing.
        /// </summary>
        const float BOUNDS_EXTEND = 3;

        /// <summary>
        /// Draws in bucket 0 of the Ships render layer.
        /// </summary>
        public ShipRenderer()
        {
            RenderBucket = 0;
            RenderLayer = RenderLayers.Ships;
        }

        #region Rules
        public ShipRules Rules { get { return Ship.Rules; } }
        #endregion

        #region Dispose
        /// <summary>
        /// Every manager created by GetLayerQuads is also stored in _layersByRules, so disposing
        /// that dictionary's values reaches all of them.
        /// </summary>
        public void Dispose()
        {
            foreach (var layer in _layersByRules.Values)
                layer.Dispose();
            _layersByRules.Clear();
        }
        #endregion

        #region Layers
        /// <summary>
        /// The layer's rules are looked up before anything is added, so an unknown name fails
        /// without leaving a half-registered entry. The same manager is stored under both the name
        /// and the rules object, so the quads filled in through this method are the ones DrawLayer
        /// and DrawGhostLayer find.
        /// </summary>
        public PrimitiveManager<AtlasQuad> GetLayerQuads(string layerName)
        {
            PrimitiveManager<AtlasQuad> quads;
            if (!_layersByName.TryGetValue(layerName, out quads))
            {
                var ruleLayer = Ship.Rules.RenderLayers[layerName];
                quads = new PrimitiveManager<AtlasQuad>(App.Graphics);
                _layersByName.Add(layerName, quads);
                _layersByRules.Add(ruleLayer, quads);
            }

            return quads;
        }
        readonly Dictionary<string, PrimitiveManager<AtlasQuad>> _layersByName = new Dictionary<string, PrimitiveManager<AtlasQuad>>();
        readonly Dictionary<ShipRenderLayerRules, PrimitiveManager<AtlasQuad>> _layersByRules = new Dictionary<ShipRenderLayerRules, PrimitiveManager<AtlasQuad>>();
        #endregion

        #region DrawStage
        public void DrawStage(ShipRenderStage stage)
        {
            // Everything in the stage, including both shader constants set below, applies while
            // the ship's world transform is pushed; the using block pops that transform
            // afterwards.
            using (App.Graphics.PushTransform(Node.WorldTransform))
            {
                // set ship state
                App.Graphics.SetFloat4(ShaderConstantIDs.AllegianceColor, ZennoVikApp.Rules.GetAllegianceColor(Ship.Metadata.PlayerIndex));
                // The negated ship rotation lets shaders undo the ship's turn; screenshots set
                // identity here instead because they draw the ship unrotated.
                App.Graphics.SetMatrix(ShaderConstantIDs.InvShipRotMatrix, Matrix.RotationZ(-(float)Ship.Rotation));

                // draw it
                var defaultTarget = App.Graphics.RenderTarget;
                switch (stage)
                {
                    case ShipRenderStage.Lower: DrawLowerStage(defaultTarget, Game.Rendering.StencilTarget); break;
                    case ShipRenderStage.Upper: DrawUpperStage(defaultTarget, Game.Rendering.StencilTarget); break;
                    default: throw new NotSupportedException("Unknown ShipRenderStage '{0}'.".Fmt(stage));
                }
                // DrawLayer may switch to the stencil target, so the caller's target is restored
                // once the stage is done.
                App.Graphics.RenderTarget = defaultTarget;
            }
        }
        #endregion

        #region DrawShipGhost
        /// <summary>
        /// Does nothing for a ship with no parts, which also guarantees that BoundingCircle has a
        /// value below. Unless customCenterOffset is given, the ship is positioned and rotated
        /// around its bounding circle's centre, then scaled and tinted with a single colour.
        /// </summary>
        public void DrawShipGhost(Vector2D location, Direction rotation, Color color, float scale = 1, Vector2D? customCenterOffset = null)
        {
            if (Ship.Parts.Count == 0)
                return;

            // refresh
            RefreshGeometry();

            // calculate transform
            var centerOffset = customCenterOffset ?? Ship.Parts.BoundingCircle.Value.Center;
            using (App.Graphics.PushTransform(
                Matrix.Translation(location) * Matrix.RotationZ(rotation) * Matrix.Scaling(scale, scale) * Matrix.Translation(-centerOffset)
            ))
            {
                // draw lower layers
                for (int i = 0, c = Rules.LowerRenderLayers.Count; i < c; i++)
                    DrawGhostLayer(color, Rules.LowerRenderLayers[i]);

                // draw upper layers
                for (int i = 0, c = Rules.UpperRenderLayers.Count; i < c; i++)
                    DrawGhostLayer(color, Rules.UpperRenderLayers[i]);
            }
        }
        #endregion

        #region CaptureScreenShot
        /// <summary>
        /// Frames the blueprint parts' bounds, inflated by BOUNDS_EXTEND, inside rt and draws both
        /// stages into it using a freshly made stencil target of the same size. Transform, clipper
        /// and render target are pushed and restored; the viewport is saved and reset by hand.
        /// </summary>
        public void CaptureScreenShot(RenderTarget rt)
        {
            if (rt == null)
                throw new ArgumentNullException("rt");
            if (Ship.BlueprintParts.Count == 0)
                return;

            // refresh
            RefreshGeometry();

            // set up transform
            var width = rt.SourceSize.X;
            var height = rt.SourceSize.Y;
            var rect = (Rect)Ship.BlueprintParts.BoundingRect.Value;
            rect = rect.Inflate(BOUNDS_EXTEND, BOUNDS_EXTEND);
            // Uses one scale for both axes so the aspect ratio is kept. For a 512x256 target and a
            // 16x10 rectangle the ratio is min(32, 25.6) = 25.6 pixels per unit, so height fits
            // exactly and width leaves margin.
            var ratio = Math.Min(width / rect.Width, height / rect.Height);
            var oldViewport = App.Graphics.Viewport;
            using (App.Graphics.PushTransform())
            using (App.Graphics.PushClipper())
            using (App.Graphics.PushRenderTarget())
            {
                // After centring the rectangle, units become pixels through ratio and then the
                // -1..1 range across the target through 2/size; the Y factor is negated.
                App.Graphics.Transform = Matrix.Scaling(2f / width * ratio, -2f / height * ratio) * Matrix.Translation(-rect.Center);
                App.Graphics.Viewport = new IntRect(0, 0, width, height);
                App.Graphics.Clipper = null;
                App.Graphics.SetMatrix(ShaderConstantIDs.InvShipRotMatrix, Matrix.Identity);

                // capture stencil target
                using (var stencil = App.Graphics.CreateRenderTarget(rt.SourceSize))
                {
                    App.Graphics.RenderTarget = stencil;
                    App.Graphics.Clear(Color.Zero, 1, 0);
                    // The stencil target is bound as a texture for the layers drawn into rt, and
                    // DrawLayer sends layers flagged DrawToStencilTexture into it.
                    App.Graphics.SetTexture(ShaderConstantIDs.StencilTarget, stencil);
                    // Compensates when the allocated texture is larger than the requested size: a
                    // 500-pixel source in a 512-pixel texture gives 500/512 ≈ 0.977.
                    App.Graphics.SetFloat2(
                        ShaderConstantIDs.StencilTargetRatio,
                        new Vector2D(((float)stencil.SourceSize.X / stencil.ActualSize.X), ((float)stencil.SourceSize.Y / stencil.ActualSize.Y))
                    );
                    // Half a texel in texture coordinates, for example 0.5/512 for a
                    // 512-pixel-wide texture.
                    App.Graphics.SetFloat2(
                        ShaderConstantIDs.StencilTargetOffset,
                        new Vector2D(0.5f / stencil.ActualSize.X, 0.5f / stencil.ActualSize.Y)
                    );

                    // capture ship
                    App.Graphics.RenderTarget = rt;
                    App.Graphics.Clear(Color.Zero, 1, 0);
                    // Lower stage and crew first, then the upper stage, in the same order as
                    // in-game drawing.
                    DrawLowerStage(rt, stencil);
                    DrawUpperStage(rt, stencil);
                }
            }
            // The viewport is not among the pushed states, so it is put back here.
            App.Graphics.Viewport = oldViewport;
        }
        #endregion

        #region SaveFullSizeScreenShot
        /// <summary>
        /// Uses the built parts' bounds, unlike CaptureScreenShot, which uses blueprint parts, so
        /// the ship needs at least one part for BoundingRect to hold a value.
        /// </summary>
        public void SaveFullSizeScreenShotAs(string filepath)
        {
            if (filepath == null)
                throw new ArgumentNullException("filepath");

            // create screen shot
            var rect = (Rect)Ship.Parts.BoundingRect.Value;
            rect = rect.Inflate(3f, 3f);
            // 64 pixels per unit, capped at 4096 on each axis: a 20x10 rectangle gives 1280x640,
            // and an 80-unit side would be cut to 4096.
            var size = ((IntVector2D)rect.Size) * 64;
            size.X = Math.Min(size.X, 4096);
            size.Y = Math.Min(size.Y, 4096);
            var target = App.Graphics.CreateRenderTarget(size);
            CaptureScreenShot(target);
            // The render target is copied into a bitmap and released before the file is written.
            var bmp = target.ToBitmap(true);
            target.Dispose();

            // save it to a file
            bmp.Save(filepath);
            bmp.Dispose();
        }
        #endregion

        #region RegisterGeometryRefresh
        /// <summary>
        /// Registers an <see cref="IGeometryRefreshable"/> object for refreshing on next
        /// <see cref="RefreshGeometry"/> call.
        /// </summary>
        /// <param name="toRefresh">Must not be null.</param>
        /// <returns>True if the object was registered, false if it was already registered.</returns>
        public bool RegisterGeometryRefresh(IGeometryRefreshable toRefresh)
        {
            return _geometryRefreshes.Add(toRefresh);
        }
        #endregion

        #region UnregisterGeometryRefresh
        /// <summary>
        /// Unregisters an <see cref="IGeometryRefreshable"/> object from refreshing on its next
        /// <see cref="RefreshGeometry"/> call.
        /// </summary>
        /// <param name="toRefresh">Must not be null.</param>
        /// <returns>True if the object was unregistered, false if it wasn't already registered.</returns>
        public bool UnregisterGeometryRefresh(IGeometryRefreshable toRefresh)
        {
            return _geometryRefreshes.Remove(toRefresh);
        }
        #endregion

        #region RefreshGeometry
        readonly HashSet<IGeometryRefreshable> _geometryRefreshes = new HashSet<IGeometryRefreshable>();
        /// <summary>
        /// Each registered object rebuilds its quads for this ship once, and then the set is
        /// emptied, so an object must register again before it is refreshed again.
        /// </summary>
        public void RefreshGeometry()
        {
            // calculate quads
            foreach (var refresh in _geometryRefreshes)
                refresh.RefreshGeometry(Ship);
            _geometryRefreshes.Clear();
        }
        #endregion

        #region CrewQuads
        /// <summary>
        /// Shared quad list for all crewmen, in contiguous blocks of MaxCarriedAmmoSprites + 1
        /// quads per crewman.
        /// </summary>
        public GraphicsList<AtlasQuad> CrewQuads { get; } = new GraphicsList<AtlasQuad>(App.Graphics, PerformanceMode.Dynamic);
        #endregion

        #region AllocCrewQuads
        /// <summary>
        /// Each new block is appended at the end, and blocks stay packed, so start indices are
        /// multiples of the block size. With MaxCarriedAmmoSprites 2, the blocks start at 0, 3, 6
        /// and so on.
        /// </summary>
        public int AllocCrewQuads(Crewman crewman)
        {
            if (crewman == null)
                throw new ArgumentNullException("crewman");

            // get index
            int startIndex = CrewQuads.Count;
            _crewmenByStartIndex.Add(startIndex, crewman);

            // create quads
            var maxSprites = Rules.MaxCarriedAmmoSprites + 1;
            for (int i = 0; i < maxSprites; i++)
                CrewQuads.Add(default(AtlasQuad));

            return startIndex;
        }
        #endregion

        #region ReleaseCrewQuads
        /// <summary>
        /// The last block is moved into the freed slot so the list stays packed. With blocks at 0,
        /// 3 and 6, releasing 0 copies quads 6..8 into 0..2, records the last crewman at 0, tells
        /// it its new start, and then removes 6..8.
        /// </summary>
        public void ReleaseCrewQuads(Crewman crewman, int startIndex)
        {
            // swap with last element
            var maxSprites = Rules.MaxCarriedAmmoSprites + 1;
            // Start of the last block; when the released block is that one, nothing needs moving.
            int lastElementIndex = CrewQuads.Count - maxSprites;
            if (startIndex < lastElementIndex)
            {
                // copy last element over the data we want to release
                for (int i = 0; i < maxSprites; i++)
                    CrewQuads[startIndex + i] = CrewQuads[lastElementIndex + i];
                // Read before the record is overwritten, so the moved crewman can be notified of
                // its new start.
                var lastCrewman = _crewmenByStartIndex[lastElementIndex];

                // update the record keeping
                _crewmenByStartIndex[startIndex] = lastCrewman;
                _crewmenByStartIndex.Remove(lastElementIndex);

                // notify the crewman it's data was moved
                lastCrewman.OnNewQuadsStartIndex(startIndex);
            }
            else
            {
                // no swap, just remove the old record
                _crewmenByStartIndex.Remove(startIndex);
            }

            // remove the quads (they're now either duplicates or orphaned)
            CrewQuads.RemoveRange(lastElementIndex, maxSprites);
        }
        /// <summary>
        /// Maps each block's start index to the crewman that owns it; ReleaseCrewQuads updates it
        /// when it moves a block.
        /// </summary>
        readonly Dictionary<int, Crewman> _crewmenByStartIndex = new Dictionary<int, Crewman>();
        #endregion

        #region OnActivated, OnDeactivated
        /// <summary>
        /// Part changes and node movement both mark the render bounds for recomputation; the same
        /// handlers are detached on deactivation.
        /// </summary>
        protected override void OnComponentActivated()
        {
            Node.WorldTransformChanged += OnWorldTransformChanged;
            Ship.Parts.PartAdded += OnPartsChanged;
            Ship.Parts.PartRemoved += OnPartsChanged;
        }
        protected override void OnComponentDeactivated()
        {
            Node.WorldTransformChanged -= OnWorldTransformChanged;
            Ship.Parts.PartAdded -= OnPartsChanged;
            Ship.Parts.PartRemoved -= OnPartsChanged;
        }
        #endregion

        #region OnWorldTransformChanged
        void OnWorldTransformChanged(object sender, EventArgs e)
        {
            SetNeedsReBound();
        }
        #endregion

        #region OnPartsChanged
        void OnPartsChanged(Part part)
        {
            SetNeedsReBound();
        }
        #endregion

        #region Drawing
        #region DrawLowerStage
        void DrawLowerStage(RenderTarget defaultRenderTarget, RenderTarget stencilTarget)
        {
            // get modifying color
            var shipColorFactor = Game?.Overlays.GetShipColorFactor(Ship) ?? Color.White;

            // render layers
            for (int i = 0, c = Rules.LowerRenderLayers.Count; i < c; i++)
                DrawLayer(Rules.LowerRenderLayers[i], defaultRenderTarget, stencilTarget, shipColorFactor);

            // render ship's crew
            DrawCrew(shipColorFactor);
        }
        #endregion

        #region DrawCrew
        void DrawCrew(Color shipColorFactor)
        {
            App.Graphics.SetToMaterial(Ship.Rules.Crew.CrewAtlasMaterial);
            // Multiplied after the material is set, so the overlay tint scales the material's own
            // colour instead of replacing it.
            App.Graphics.Color *= shipColorFactor; // attenuate
            App.Graphics.SetFloat(ShaderConstantIDs.CrewTime, Ship.Crew.CrewTime);
            CrewQuads.Draw(App.Graphics);
        }
        #endregion

        #region DrawUpperStage
        void DrawUpperStage(RenderTarget defaultRenderTarget, RenderTarget stencilTarget)
        {
            // get modifying color
            var shipColorFactor = Game?.Overlays.GetShipColorFactor(Ship) ?? Color.White;

            // render layers
            for (int i = 0, c = Rules.UpperRenderLayers.Count; i < c; i++)
                DrawLayer(Rules.UpperRenderLayers[i], defaultRenderTarget, stencilTarget, shipColorFactor);
        }
        #endregion

        #region DrawLayer
        void DrawLayer(ShipRenderLayerRules srlr, RenderTarget defaultRenderTarget, RenderTarget stencilTarget, Color shipColorFactor)
        {
            // only draw if we're the local player or it doesn't matter
            if (!srlr.DrawForLocalPlayerOnly || Ship.IsSelectableByLocalPlayer)
            {
                // only draw if we're not an indicator or indicators are visible
                if (!srlr.IsIndicators || (Settings.ShowOnShipIndicators && (Game == null || (!Game.Overlays.ShowBlueprints && !Game.Overlays.ShowRedprints))))
                {
                    PrimitiveManager<AtlasQuad> layerQuads;
                    if (_layersByRules.TryGetValue(srlr, out layerQuads))
                    {
                        if (layerQuads.Count > 0)
                        {
                            // draw the part
                            App.Graphics.RenderTarget = srlr.DrawToStencilTexture ? stencilTarget : defaultRenderTarget;
                            App.Graphics.SetToMaterial(srlr.Material);
                            App.Graphics.Color *= shipColorFactor;
                            layerQuads.Draw(App.Graphics);
                        }
                    }
                }
            }
        }
        #endregion

        #region DrawGhostLayer
        void DrawGhostLayer(Color color, ShipRenderLayerRules rules)
        {
            // Only layers flagged for ghosts are drawn; their colour is replaced by the given
            // ghost colour, not multiplied.
            if (!rules.DrawWithShipGhost)
                return;

            // get layer
            PrimitiveManager<AtlasQuad> quads;
            if (_layersByRules.TryGetValue(rules, out quads))
            {
                if (quads.Count > 0)
                {
                    // draw it
                    App.Graphics.SetToMaterial(rules.GhostMaterial);
                    App.Graphics.Color = color;
                    quads.Draw(App.Graphics);
                }
            }
        }
        #endregion
        #endregion

        #region OnRender
        protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            // Geometry is refreshed before the renderer is queued into both stages, so the queued
            // draws use current quads.
            RefreshGeometry();
            Game.Rendering.ShipLowerStage.QueueRender(this);
            Game.Rendering.ShipUpperStage.QueueRender(this);
        }
        #endregion

        #region OnGetRenderBounds
        protected override Rect? GetRenderBounds(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            return GetRenderBounds();
        }
        /// <summary>
        /// World-space bounds are the parts' local rectangle, transformed by the node and inflated
        /// by BOUNDS_EXTEND; a ship without parts has no bounds, so the result is null.
        /// </summary>
        protected Rect? GetRenderBounds()
        {
            return Ship.Parts.BoundingRect.HasValue
                ? (Rect?)Node.TransformShapeToWorld((Rect)Ship.Parts.BoundingRect.Value).Inflate(BOUNDS_EXTEND, BOUNDS_EXTEND)
                : null;
        }
        #endregion
    }
}
