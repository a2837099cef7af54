/*
 * Draws a ship's blueprint parts from four quad batches, both in the scene and off-screen for
 * screenshots. ExternalBlueprintWallsManager adds its wall quads to ExternalWallQuads, and this
 * class only draws the batches. Draw paints them with the node's world transform. DrawBlueprintsAt
 * places them around an arbitrary point and rotation, and CaptureScreenShot and
 * SaveFullSizeScreenShotAs reuse it with a temporary projection, view and target. Each drawing
 * path saves the renderer settings it changes and restores them afterwards, and part and transform
 * events are only listened to between activation and deactivation.
 */
namespace ZennoVik.Ships.Blueprints
{
    using System;
    using Halfling;
    using Halfling.Geometry;
    using Halfling.Graphics;
    using Halfling.Model;
    using Halfling.Scene.Dim2;
    using Halfling.Serialization;
    using Halfling.Serialization.Generic;
    using ZennoVik.Ships.Rendering;

    /// <summary>
    /// The renderer for blueprint parts.
    /// </summary>
    internal class BlueprintRenderer
        : ShipComponent, IDisposable
    {
        /// <summary>
        /// Margin added around the parts' bounding rectangle, both for the scene render bounds and
        /// for framing screenshots.
        /// </summary>
        private const float BOUNDS_EXTEND = 3.0f;

        public PrimitiveManager<AtlasQuad> PartQuads { get { return _partQuads; } }

        public PrimitiveManager<AtlasQuad> InvalidPartQuads { get { return _invalidPartQuads; } }

        public PrimitiveManager<AtlasQuad> ExternalWallQuads { get { return _externalWallQuads; } }

        public PrimitiveManager<AtlasQuad> DoorQuads { get { return _doorQuads; } }

        public ShipBlueprintRules Rules
        {
            get { return Ship.Rules.Blueprints; }
        }

        /// <summary>
        /// There is one batch per kind of quad. Invalid parts get their own batch because they are
        /// always drawn with the invalid material, whatever material the others use.
        /// </summary>
        private readonly PrimitiveManager<AtlasQuad> _partQuads = new PrimitiveManager<AtlasQuad>(App.Renderer);
        private readonly PrimitiveManager<AtlasQuad> _invalidPartQuads = new PrimitiveManager<AtlasQuad>(App.Renderer);
        private readonly PrimitiveManager<AtlasQuad> _externalWallQuads = new PrimitiveManager<AtlasQuad>(App.Renderer);
        private readonly PrimitiveManager<AtlasQuad> _doorQuads = new PrimitiveManager<AtlasQuad>(App.Renderer);
        

        /// <summary>
        /// Initializes a new instance of <see cref="BlueprintRenderer"/>.
        /// </summary>
        public BlueprintRenderer()
            : base(false)
        {
            RenderBucket = 50;
            RenderLayer = 2;
        }

        public void Dispose()
        {
            _partQuads.Dispose();
            _invalidPartQuads.Dispose();
            _externalWallQuads.Dispose();
            _doorQuads.Dispose();
        }

        /// <summary>
        /// draws the blueprints colored for their validity at the specified position.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="rotation"></param>
        /// <param name="valid"></param>
        public void DrawBlueprintsAt(Vector2D location, Direction rotation, bool valid)
        {
            // With no parts, the method returns before touching the renderer's world transform.
            if (Ship.BlueprintParts.Count == 0)
                return;

            Vector2D localCenter = Ship.BlueprintParts.LocalCenter;

            Matrix oldmat = App.Renderer.WorldTransform;

            // Composes three steps: a translation that moves the parts' local center to the
            // origin, the rotation, and a translation to location. The result is that the
            // blueprint turns about its own center. For example, location (10, 5) with zero
            // rotation puts LocalCenter at (10, 5).
            Matrix mat1 = Matrix.Translation(-localCenter);
            Matrix mat2 = Matrix.RotationXY((float)rotation);
            mat1 = Matrix.Product(mat2, mat1);
            mat2 = Matrix.Translation(location);
            mat1 = Matrix.Product(mat2, mat1);

            App.Renderer.WorldTransform = mat1;

            // Part, wall and door quads take the valid or invalid material according to valid.
            // Invalid parts below use the invalid material either way.
            App.Renderer.SetToMaterial(valid ? Rules.Material : Rules.InvalidMaterial);
            _partQuads.Draw(App.Renderer);
            _externalWallQuads.Draw(App.Renderer);
            _doorQuads.Draw(App.Renderer);

            App.Renderer.SetToMaterial(Rules.InvalidMaterial);
            _invalidPartQuads.Draw(App.Renderer);

            // Puts back the caller's world transform so that later draws are unaffected.
            App.Renderer.WorldTransform = oldmat;
        }

        /// <summary>
        /// Draws the current blueprints onto a <see cref="RenderTarget"/>.
        /// </summary>
        /// <param name="rt"></param>
        public void CaptureScreenShot(RenderTarget rt)
        {
            if (rt == null)
                throw new ArgumentNullException("rt");

            if (Ship.BlueprintParts.Count == 0)
                return;

            int width = rt.SourceSize.X;
            int height = rt.SourceSize.Y;

            Rect bounds = (Rect)Ship.BlueprintParts.BoundingRect.Value;
            bounds = bounds.Inflate(BOUNDS_EXTEND, BOUNDS_EXTEND);
            // Uniform scale that fits the inflated bounds inside the target on both axes. For
            // example, a 512 x 256 target and 20 x 8 bounds give min(25.6, 32) = 25.6, so the
            // width fills the image and the height leaves spare room.
            float scale = Math.Min(width / bounds.Width, height / bounds.Height);

            // Saves every renderer setting changed below so it can be restored after drawing.
            Matrix oldproj = App.Renderer.ProjectionTransform;
            Matrix oldview = App.Renderer.ViewTransform;
            IntRect? oldclip = App.Renderer.Clipper;
            IntRect? oldvp = App.Renderer.Viewport;
            RenderTarget oldrt = App.Renderer.RenderTarget;

            // The projection maps pixel coordinates centred on the origin into the -1..1 range and
            // flips Y, while the view scales local units to pixels. Together with the zero
            // location below, this puts the blueprint's local center in the middle of the image.
            App.Renderer.ProjectionTransform = Matrix.Scaling(2.0f / width, -2.0f / height);
            App.Renderer.ViewTransform = Matrix.Scaling(scale, scale);
            App.Renderer.Viewport = new IntRect(0, 0, width, height);
            App.Renderer.Clipper = null;
            App.Renderer.RenderTarget = rt;

            App.Renderer.Clear(Halfling.Graphics.Color.Zero, 1, 0);

            // Draws unrotated at the origin with the valid material, so invalid parts still appear
            // in the invalid material.
            DrawBlueprintsAt(Vector2D.Zero, Direction.Zero, true);

            App.Renderer.RenderTarget = oldrt;
            App.Renderer.Clipper = oldclip;
            App.Renderer.Viewport = oldvp;
            App.Renderer.ViewTransform = oldview;
            App.Renderer.ProjectionTransform = oldproj;
        }

        public void SaveFullSizeScreenShotAs(string filepath)
        {
            if (filepath == null)
                throw new ArgumentNullException("filepath");

            if (Ship.BlueprintParts.Count == 0)
                return;

            Rect bounds = (Rect)Ship.BlueprintParts.BoundingRect.Value;
            bounds = bounds.Inflate(BOUNDS_EXTEND, BOUNDS_EXTEND);
            // The cast truncates the inflated size to whole units before multiplying by 64 pixels
            // per unit. For example, 20.5 x 9.3 becomes (20, 9) * 64 = 1280 x 576.
            IntVector2D size = (IntVector2D)bounds.Size * 64;
            // Each side is capped at 4096 pixels, and CaptureScreenShot then lowers the scale so
            // the bounds still fit.
            size.X = Math.Min(size.X, 4096);
            size.Y = Math.Min(size.Y, 4096);

            // The target is disposed once the bitmap has been taken from it. The bitmap is then
            // saved to filepath and disposed.
            RenderTarget rt = App.Renderer.CreateRenderTarget(size);
            CaptureScreenShot(rt);
            
            var bitmap = rt.ToBitmap(true);
            rt.Dispose();
            bitmap.Save(filepath);
            bitmap.Dispose();
        }

        protected override void OnNetworkedComponentActivated()
        {
            // Moving the node and changing the part set both alter the world rectangle that
            // GetRenderBounds returns, so each triggers SetNeedsReBound.
            // OnNetworkedComponentDeactivated detaches the same three handlers.
            Node.WorldTransformChanged += OnWorldTransformChanged;
            Ship.BlueprintParts.PartAdded += OnBlueprintPartsChanged;
            Ship.BlueprintParts.PartRemoved += OnBlueprintPartsChanged;
        }

        protected override void OnNetworkedComponentDeactivated()
        {
            Node.WorldTransformChanged -= OnWorldTransformChanged;
            Ship.BlueprintParts.PartAdded -= OnBlueprintPartsChanged;
            Ship.BlueprintParts.PartRemoved -= OnBlueprintPartsChanged;
        }

        private void OnWorldTransformChanged(object sender, EventArgs e)
        {
            SetNeedsReBound();
        }

        private void OnBlueprintPartsChanged(BlueprintPart part)
        {
            SetNeedsReBound();
        }

        protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            Matrix oldmat = App.Renderer.WorldTransform;
            RenderTarget oldRT = App.Renderer.RenderTarget;

            // Uses the node's transform, so the quads appear at the ship's scene position rather
            // than recentred as in DrawBlueprintsAt.
            App.Renderer.WorldTransform = Node.WorldTransform;

            App.Renderer.SetToMaterial(Rules.Material);
            // Multiplies the colour's alpha by GameRoot.BlueprintShowFactor to fade the blueprint.
            // The same factor is applied again after the material switch below.
            App.Renderer.Color *= new Halfling.Graphics.Color(1, 1, 1, GameRoot.BlueprintShowFactor);
            _partQuads.Draw(App.Renderer);
            _externalWallQuads.Draw(App.Renderer);
            _doorQuads.Draw(App.Renderer);

            App.Renderer.SetToMaterial(Rules.InvalidMaterial);
            App.Renderer.Color *= new Halfling.Graphics.Color(1, 1, 1, GameRoot.BlueprintShowFactor);
            _invalidPartQuads.Draw(App.Renderer);

            // Restores the world transform and render target captured on entry.
            App.Renderer.WorldTransform = oldmat;
            App.Renderer.RenderTarget = oldRT;
        }

        protected override Rect? GetRenderBounds(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            return GetRenderBounds();
        }

        protected Rect? GetRenderBounds()
        {
            // Returns null while there is no bounding rectangle. Otherwise the local rectangle is
            // moved into world space through the node and then inflated by BOUNDS_EXTEND.
            if (Ship.BlueprintParts.BoundingRect != null)
            {
                Rect r = (Rect)Node.TransformShapeToWorld((Rect)Ship.BlueprintParts.BoundingRect.Value);
                return r.Inflate(BOUNDS_EXTEND, BOUNDS_EXTEND);
            }
            return null;
        }
    }
}
