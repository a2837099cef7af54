/*
 * Maps a camera's view of a scene onto a pixel region of the current render target, and converts
 * points, vectors, shapes and rotations between world, viewport and screen space. Draw and Input
 * first resize the lens if requested, then rebuild stale cached rectangles and matrices. They pass
 * the camera rect or the mouse world point down the camera's node tree, with events raised before
 * and after. The caches form a chain: UpdateCachedValues builds the viewport rect, the camera rect
 * and the world-to-viewport matrix, then marks the inverse and screen matrices stale, and each of
 * those is rebuilt on demand from the one before it. Changing the region, camera or aspect mode, a
 * camera transform change, or a new render size marks the chain stale.
 */
#define PROFILER

using System;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    public partial class SceneViewport
    {
        /// <summary>
        /// Both are raised inside Draw with the viewport transform set. BeforeDraw comes after the
        /// clear and before the node tree draws; AfterDraw comes after it.
        /// </summary>
        public event EventHandler<DrawEventArgs> BeforeDraw;
        public event EventHandler<DrawEventArgs> AfterDraw;

        /// <summary>
        /// Raised inside Input around the node tree's input pass, carrying the mouse position in
        /// world space.
        /// </summary>
        public event EventHandler<InputEventArgs> BeforeInput;
        public event EventHandler<InputEventArgs> AfterInput;

        /// <summary>
        /// Null means the whole render target, which is why the cache also tracks the render size.
        /// </summary>
        public IntRect? Region
        {
            get => p_region;
            set
            {
                if (p_region != value)
                {
                    p_region = value;
                    _hasCachedValues = false;
                }
            }
        }

        /// <summary>
        /// Moves the transform-change subscription to the new camera, so camera movement keeps
        /// invalidating this viewport's cache.
        /// </summary>
        public SceneCamera Camera
        {
            get => p_camera;
            set
            {
                if (p_camera != value)
                {
                    if (p_camera != null)
                        p_camera.CameraTransformChanged -= OnCameraTransformChanged;

                    p_camera = value;

                    if (p_camera != null)
                        p_camera.CameraTransformChanged += OnCameraTransformChanged;

                    _hasCachedValues = false;
                }
            }
        }
    
        /// <summary>
        /// The same bits as RenderMask, viewed as flags.
        /// </summary>
        public MaskFlags RenderMaskFlags
        {
            get => (Halfling.Scene.Dim2.MaskFlags)RenderMask;
            set => RenderMask = (UInt32)value;
        }

        public AspectMode AspectMode
        {
            get => p_aspectMode;
            set
            {
                if (p_aspectMode != value)
                {
                    p_aspectMode = value;
                    _hasCachedValues = false;
                }
            }
        }

        /// <summary>
        /// World-to-viewport matrix with aspect correction and a Y flip. It maps the visible area
        /// onto the range -1 to 1 and is rebuilt only when stale.
        /// </summary>
        public Matrix WorldToViewportTransform
        {
            get
            {
                if (Camera == null)
                    throw new InvalidOperationException("No camera set.");

                if (Camera.RootNode == null)
                    throw new InvalidOperationException("Camera is not parented to scene.");

                UpdateCachedValues();
                return _cachedViewportTransform;
            }
        }

        /// <summary>
        /// Inverse of the world-to-viewport matrix, refreshed after the forward one is checked.
        /// </summary>
        public Matrix ViewportToWorldTransform
        {
            get
            {
                if (Camera == null)
                    throw new InvalidOperationException("No camera set.");

                if (Camera.RootNode == null)
                    throw new InvalidOperationException("Camera is not parented to scene.");

                UpdateCachedInverseViewportTransform();

                return _cachedInverseViewportTransform;
            }
        }

        /// <summary>
        /// World-to-screen matrix: the viewport transform followed by the mapping of its -1 to 1
        /// range onto the viewport's pixel rect.
        /// </summary>
        public Matrix WorldToScreenTransform
        {
            get
            {
                if (Camera == null)
                    throw new InvalidOperationException("No camera set.");

                if (Camera.RootNode == null)
                    throw new InvalidOperationException("Camera is not parented to scene.");

                UpdateCachedScreenTransform();

                return _cachedScreenTransform;
            }
        }

        /// <summary>
        /// Inverse of the screen matrix, used to turn mouse pixels into world points.
        /// </summary>
        public Matrix ScreenToWorldTransform
        {
            get
            {
                if (Camera == null)
                    throw new InvalidOperationException("No camera set.");

                if (Camera.RootNode == null)
                    throw new InvalidOperationException("Camera is not parented to scene.");

                UpdateCachedInverseScreenTransform();

                return _cachedInverseScreenTransform;
            }
        }

        /// <summary>
        /// Lens size after aspect correction. A 16 by 9 lens in an 800 by 800 region under Crop
        /// gets a camXFactor of 9/16, giving a 9 by 9 lens.
        /// </summary>
        public Vector2D EffectiveCameraLensSize
        {
            get
            {
                if (Camera == null)
                    throw new InvalidOperationException("Cannot get the EffectiveCameraLensSize while the Camera is null.");

                UpdateCachedValues();

                var viewportRect = GetBaseViewportRect();

                float camXFactor, camYFactor;
                float viewportXFactor, viewportYFactor;
                GetXYFactors(Camera.LensSize, viewportRect, AspectMode, out camXFactor, out camYFactor, out viewportXFactor, out viewportYFactor);

                var result = Camera.LensSize;
                result.X *= camXFactor;
                result.Y *= camYFactor;

                return result;
            }
        }

        public virtual void Input()
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot handle input with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot handle input if the camera component's is not attached to a node in a scene.");

            Developer.Profiling.Profiler.BeginSample("SceneViewport.Input");

            // The lens is set before the cache check, so any rebuild uses the current region size.
            UpdateCameraLens();
            UpdateCachedValues();

            // The mouse location is in screen pixels, so it goes through the inverse screen
            // transform.
            var screenPoint = (Vector2D)App.Mouse.Location;
            var mouseWorldPoint = TransformScreenPointToWorld(screenPoint);

            Developer.Profiling.Profiler.BeginSample("before input viewport events");
            BeforeInput?.Invoke(this, new InputEventArgs(mouseWorldPoint, this, Camera.RootNode));
            Developer.Profiling.Profiler.EndSample();

            //UpdateCachedValues could get invalidated by 'BeforeInput' event receivers.
            Camera.RootNode.Input(mouseWorldPoint, this);

            Developer.Profiling.Profiler.BeginSample("after input viewport events");
            AfterInput?.Invoke(this, new InputEventArgs(mouseWorldPoint, this, Camera.RootNode));
            Developer.Profiling.Profiler.EndSample();

            Developer.Profiling.Profiler.EndSample();
        }

        public virtual void Draw()
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot render with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot render if the camera component's is not attached to a node in a scene.");

            Developer.Profiling.Profiler.BeginSample("SceneViewport.Draw");

            UpdateCameraLens();
            UpdateCachedValues();

            // The graphics viewport is switched to the cached pixel rect, which Letterbox may have
            // shrunk, and the original is put back at the end.
            var originalViewport = App.Graphics.Viewport;
            App.Graphics.Viewport = _cachedViewportRect;

            var originalClipper = App.Graphics.Clipper;
            if (originalClipper != null)
            {
                var clipper = originalClipper.Value;
                // Shifts the clipper into the viewport's local pixels. A clip at (100, 50) with
                // the viewport at (40, 20) becomes (60, 30).
                clipper.Location -= _cachedViewportRect.Location;
                App.Graphics.Clipper = clipper;
            }

            // The using block restores the previous transform when drawing ends.
            using (App.Graphics.PushTransform())
            {
                App.Graphics.Transform = _cachedViewportTransform;
                // Clearing happens with this viewport's state in place, before any handler or node
                // draws.
                App.Graphics.Clear(ClearColor, ClearDepth, ClearStencil);

                Developer.Profiling.Profiler.BeginSample("before draw viewport events");
                BeforeDraw?.Invoke(
                    this, new DrawEventArgs(this, Camera, Camera.RootNode, _cachedCameraRect));
                Developer.Profiling.Profiler.EndSample();

                //Combine the RenderMask of this viewport with the RenderMask of the Camera that is being rendered from.
                var renderMask = (RenderMask & Camera.RenderMask);
                Camera.RootNode.Draw(this, Camera, _cachedCameraRect, renderMask);

                Developer.Profiling.Profiler.BeginSample("after draw viewport events");
                AfterDraw?.Invoke(
                    this, new DrawEventArgs(this, Camera, Camera.RootNode, _cachedCameraRect));
                Developer.Profiling.Profiler.EndSample();
            }

            App.Graphics.Viewport = originalViewport;
            App.Graphics.Clipper = originalClipper;

            Developer.Profiling.Profiler.EndSample();
        }

        /// <summary>
        /// With ForcePixelOrthographicLens set, the lens follows the region's pixel size. An 800 by
        /// 600 region with a factor of 0.5 gives a 400 by 300 lens.
        /// </summary>
        public void UpdateCameraLens()
        {
            if (ForcePixelOrthographicLens)
                Camera.LensSize = (Vector2D)GetBaseViewportRect().Size * PixelOrthographicFactor;
        }

        public Vector2D TransformScreenPointToWorld(Vector2D screenPoint)
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");

            UpdateCachedInverseScreenTransform();

            // Translation is applied because a screen point carries the viewport's pixel offset.
            return _cachedInverseScreenTransform.Transform(screenPoint, transformTranslation: true);
        }

        public T TransformScreenShapeToWorld<T>(T shape) where T : Halfling.Geometry.IShape
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");

            UpdateCachedInverseScreenTransform();

            return (T)_cachedInverseScreenTransform.Transform(shape);
        }

        /// <summary>
        /// The result is the difference of two transformed points, so any translation cancels and
        /// only the vector's world direction and length remain.
        /// </summary>
        public Vector2D TransformScreenVectorToWorld(Vector2D vector)
        {
            var originPoint = TransformScreenPointToWorld(Vector2D.Zero);
            var tipPoint = TransformScreenPointToWorld(vector);
            return (tipPoint - originPoint);
        }

        /// <summary>
        /// Uses the inverse of the world-to-viewport matrix, rebuilt on demand.
        /// </summary>
        public Vector2D TransformViewportPointToWorld(Vector2D viewportPoint)
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");

            UpdateCachedInverseViewportTransform();

            return _cachedInverseViewportTransform.Transform(viewportPoint, transformTranslation: false);
        }

        public T TransformViewportShapeToWorld<T>(T shape) where T : Halfling.Geometry.IShape
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");

            UpdateCachedInverseViewportTransform();

            return (T)_cachedInverseViewportTransform.Transform(shape);
        }

        /// <summary>
        /// Same point-difference approach as the screen version, here through the viewport
        /// matrices.
        /// </summary>
        public Vector2D TransformViewportVectorToWorld(Vector2D vector)
        {
            var originPoint = TransformViewportPointToWorld(Vector2D.Zero);
            var tipPoint = TransformViewportPointToWorld(vector);
            return (tipPoint - originPoint);
        }

        public Direction TransformRotationToWorld(Direction rotation)
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot convert from screen/viewport coordinates with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot convert from screen/viewport coordinates if the camera component's is not attached to a node in a scene.");

            return Camera.Node.TransformRotationFromWorld(rotation);
        }

        public Vector2D TransformScreenPointFromWorld(Vector2D worldPoint)
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");

            UpdateCachedScreenTransform();

            return _cachedScreenTransform.Transform(worldPoint, transformTranslation: false);
        }

        public T TransformScreenShapeFromWorld<T>(T shape) where T : Halfling.Geometry.IShape
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");

            UpdateCachedScreenTransform();

            return (T)_cachedScreenTransform.Transform(shape);
        }

        public Vector2D TransformScreenVectorFromWorld(Vector2D vector)
        {
            var originPoint = TransformScreenPointFromWorld(Vector2D.Zero);
            var tipPoint = TransformScreenPointFromWorld(vector);
            return (tipPoint - originPoint);
        }

        public Vector2D TransformViewportPointFromWorld(Vector2D worldPoint)
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");

            // The forward viewport matrix is rebuilt directly by UpdateCachedValues, so no
            // separate step is needed.
            UpdateCachedValues();

            return _cachedViewportTransform.Transform(worldPoint, transformTranslation: false);
        }

        public T TransformViewportShapeFromWorld<T>(T shape) where T : Halfling.Geometry.IShape
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");

            UpdateCachedValues();

            return (T)_cachedViewportTransform.Transform(shape);
        }

        public Vector2D TransformViewportVectorFromWorld(Vector2D vector)
        {
            var originPoint = TransformViewportPointFromWorld(Vector2D.Zero);
            var tipPoint = TransformViewportPointFromWorld(vector);
            return (tipPoint - originPoint);
        }

        public Direction TransformRotationFromWorld(Direction rotation)
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot convert to viewport/screen coordinates with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot convert to viewport/screen coordinates if the camera component's is not attached to a node in a scene.");

            return Camera.Node.TransformRotationToWorld(rotation);
        }

        /// <summary>
        /// The world rectangle the camera sees after aspect correction, built from the lens
        /// corners.
        /// </summary>
        public RotRect GetWorldViewRect()
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot get world view rect with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot get world view rect if the camera component's is not attached to a node in a scene.");

            UpdateCachedValues();

            var viewportRect = GetBaseViewportRect();

            float camXFactor, camYFactor;
            float viewportXFactor, viewportYFactor;
            GetXYFactors(Camera.LensSize, viewportRect, AspectMode, out camXFactor, out camYFactor, out viewportXFactor, out viewportYFactor);

            var result = GetCameraRect(camXFactor, camYFactor);

            // A region or lens with zero size makes the aspect-ratio division able to yield NaN.
            // The inputs are logged before throwing so the cause can be seen.
            if ((float.IsNaN(result.X) || float.IsNaN(result.Y) || float.IsNaN(result.Width) || float.IsNaN(result.Height)) || float.IsNaN(result.Rotation))
            {
                Logging.Logger.Log("viewportRect: " + viewportRect);
                Logging.Logger.Log("Camera.LensSize: " + Camera.LensSize);
                Logging.Logger.Log("AspectMode: " + AspectMode);
                Logging.Logger.Log("camXFactor: " + camXFactor);
                Logging.Logger.Log("camYFactor: " + camYFactor);
                Logging.Logger.Log("Camera.InverseCameraTransform: " + Camera.InverseCameraTransform);
                throw new Exception("GetWorldViewRect() returned NaN.");
            }

            return result;
        }

        /// <summary>
        /// The pixel rect the scene draws into, after any Letterbox shrinking.
        /// </summary>
        public IntRect GetViewportRect()
        {
            if (Camera == null)
                throw new InvalidOperationException("Cannot get viewport rect with no camera set.");

            if (Camera.RootNode == null)
                throw new InvalidOperationException("Cannot get viewport rect if the camera component's is not attached to a node in a scene.");

            UpdateCachedValues();

            var viewportRect = GetBaseViewportRect();
            
            float camXFactor, camYFactor;
            float viewportXFactor, viewportYFactor;
            // The out arguments are passed in swapped order, so the locals named camXFactor and
            // camYFactor receive the viewport factors here.
            GetXYFactors(Camera.LensSize, viewportRect, AspectMode, out viewportXFactor, out viewportYFactor, out camXFactor, out camYFactor);

            // Each side moves by (factor - 1) times half the size. Letterbox with a 16:9 lens in
            // an 800 by 800 region gives a Y factor of 0.5625, so top and bottom each move in by
            // 175, leaving 450.
            var result = viewportRect.Inflate((int)(viewportRect.Width * (camXFactor - 1.0f) * 0.5f), (int)(viewportRect.Height * (camYFactor - 1.0f) * 0.5f));
            return result;
        }

        /// <summary>
        /// The Region, or a rect at the origin covering the whole current render size.
        /// </summary>
        private IntRect GetBaseViewportRect()
        {
            return Region ?? new IntRect(IntVector2D.Zero, App.Graphics.CurrentRenderSize);
        }

        /// <summary>
        /// The lens corners (plus or minus 1, scaled by the factors) go through the inverse camera
        /// transform. Width and height are the lengths of the top and left edges, and rotation is
        /// the direction of the top edge, so the rect keeps the camera's rotation.
        /// </summary>
        private RotRect GetCameraRect(float camXFactor, float camYFactor)
        {
            var inverseMatrix = Camera.InverseCameraTransform;
            var worldTopLeft = inverseMatrix.Transform(new Vector2D(-1 * camXFactor, -1 * camYFactor), transformTranslation: false);
            var worldTopRight = inverseMatrix.Transform(new Vector2D(1 * camXFactor, -1 * camYFactor), transformTranslation: false);
            var worldBottomLeft = inverseMatrix.Transform(new Vector2D(-1 * camXFactor, 1 * camYFactor), transformTranslation: false);

            float width = worldTopLeft.DistanceTo(worldTopRight);
            float height = worldTopLeft.DistanceTo(worldBottomLeft);
            var rotation = worldTopLeft.DirectionTo(worldTopRight);

            var result = new RotRect(worldTopLeft.X, worldTopLeft.Y, width, height, rotation);
            return result;
        }

        /// <summary>
        /// Camera factors scale how much of lens space is shown: above 1 shows more, below 1 shows
        /// less. Viewport factors shrink the pixel region and differ from 1 only in Letterbox.
        /// </summary>
        private static void GetXYFactors(Vector2D camLensSize, Rect viewportRect, AspectMode mode, out float camXFactor, out float camYFactor, out float viewportXFactor, out float viewportYFactor)
        {
            //Get the aspect ratios of the viewport and lens.
            float viewportAspectRatio = (viewportRect.Width / viewportRect.Height);
            float cameraAspectRatio = (camLensSize.X / camLensSize.Y);
            
            //Dividing the cam aspect ratio by the viewport aspect ratio gives us that the dimament that is too long
            // is to the other one. A number greater than one means we need to adjust our lens x and a number less than one
            // means we need to adjust our lens y. This number will be used in the switch statement below to determine 
            // which aspect ratio adjustments should be made according to the mode
            float cameraToViewportAspectRatioAdjuster = cameraAspectRatio / viewportAspectRatio;

            // For example, a 4:3 lens on a 16:9 viewport gives an adjuster of 0.75, and a 16:9
            // lens on a square viewport gives 1.78.
            switch (mode)
            {
                case AspectMode.Stretch:
                    viewportXFactor = 1.0f;
                    viewportYFactor = 1.0f;
                    camXFactor = 1.0f;
                    camYFactor = 1.0f;
                    break;

                // Crop shrinks the longer lens side so nothing is stretched, cutting off part of
                // the lens. An adjuster of 1.78 gives a camXFactor of 0.5625.
                case AspectMode.Crop:
                    viewportXFactor = 1.0f;
                    viewportYFactor = 1.0f;
                    if (cameraToViewportAspectRatioAdjuster > 1.0f)
                    {
                        camXFactor = 1.0f / cameraToViewportAspectRatioAdjuster; //Here the '1.0f' represents the target unadjusted max.
                        camYFactor = 1.0f;
                    }
                    else
                    {
                        camXFactor = 1.0f;
                        camYFactor = cameraToViewportAspectRatioAdjuster; //Here the '1.0f' represents the target unadjusted max.
                    }
                    break;

                // Enlarge grows the shorter side instead, showing more than the lens. An adjuster
                // of 0.75 gives a camXFactor of 1.33.
                case AspectMode.Enlarge:
                    viewportXFactor = 1.0f;
                    viewportYFactor = 1.0f;
                    if (cameraToViewportAspectRatioAdjuster > 1.0f)
                    {
                        camXFactor = 1.0f;
                        camYFactor = cameraToViewportAspectRatioAdjuster; //Here the '1.0f' represents the target unadjusted max.
                    }
                    else
                    {
                        camXFactor = 1.0f / cameraToViewportAspectRatioAdjuster; //Here the '1.0f' represents the target unadjusted max.
                        camYFactor = 1.0f;
                    }
                    break;

                // AdjustX always corrects width, and AdjustY always corrects height, whichever
                // side is too long, so the factor can be above or below 1.
                case AspectMode.AdjustX:
                    viewportXFactor = 1.0f;
                    viewportYFactor = 1.0f;
                    camXFactor = 1.0f / cameraToViewportAspectRatioAdjuster; //Here the '1.0f' represents the target unadjusted max.
                    camYFactor = 1.0f;
                    break;

                case AspectMode.AdjustY:
                    viewportXFactor = 1.0f;
                    viewportYFactor = 1.0f;
                    camXFactor = 1.0f;
                    camYFactor = cameraToViewportAspectRatioAdjuster; //Here the '1.0f' represents the target unadjusted max.
                    break;

                // Letterbox leaves the lens alone and shrinks the pixel region. An adjuster of
                // 0.75 gives a viewportXFactor of 0.75, which leaves bars at left and right.
                case AspectMode.Letterbox:
                    if (cameraToViewportAspectRatioAdjuster > 1.0f)
                    {
                        viewportXFactor = 1.0f;
                        viewportYFactor = 1.0f / cameraToViewportAspectRatioAdjuster; //Here the '1.0f' represents the target unadjusted max.
                    }
                    else
                    {
                        viewportXFactor = cameraToViewportAspectRatioAdjuster;
                        viewportYFactor = 1.0f; //Here the '1.0f' represents the target unadjusted max.
                    }
                    camXFactor = 1.0f;
                    camYFactor = 1.0f;
                    break;

                default:
                    throw new NotSupportedException(string.Format("AspectMode '{0}' is not supported.", mode));
            }
        }

        private void UpdateCachedValues()
        {
            // A null Region is sized from the render target, so a resize has to force a rebuild.
            if (App.Graphics.CurrentRenderSize != _lastRenderSize)
            {
                _hasCachedValues = false;
                _lastRenderSize = App.Graphics.CurrentRenderSize;
            }

            if (!_hasCachedValues)
            {
                _cachedViewportRect = GetBaseViewportRect();

                float camXFactor, camYFactor;
                float viewportXFactor, viewportYFactor;
                // Factors come from the uninflated rect, which is then shrunk by the viewport
                // factors.
                GetXYFactors(Camera.LensSize, _cachedViewportRect, AspectMode, out camXFactor, out camYFactor, out viewportXFactor, out viewportYFactor);

                _cachedCameraRect = GetCameraRect(camXFactor, camYFactor);
                _cachedViewportRect = _cachedViewportRect.Inflate((int)(_cachedViewportRect.Width * (viewportXFactor - 1.0f) * 0.5f), (int)(_cachedViewportRect.Height * (viewportYFactor - 1.0f) * 0.5f));

                // Dividing by the camera factors maps the visible lens area onto -1 to 1, and the
                // negative Y scale flips the vertical axis.
                _cachedViewportTransform = Matrix.Scaling(1.0f / camXFactor, -1.0f / camYFactor) * Camera.CameraTransform;

                _hasCachedValues = true;

                // Dependent matrices are marked stale only when this rebuild runs, which is why
                // each of them calls this first.
                _hasCachedInverseViewportTransform = false;
                _hasCachedScreenTransform = false;
                _hasCachedInverseScreenTransform = false;
            }
        }

        /// <summary>
        /// Checks the forward cache first, since a rebuild there clears the flag tested below.
        /// </summary>
        private void UpdateCachedInverseViewportTransform()
        {
            UpdateCachedValues();

            if (!_hasCachedInverseViewportTransform)
            {
                _cachedInverseViewportTransform = _cachedViewportTransform.Invert();
                _hasCachedInverseViewportTransform = true;
            }
        }

        private void UpdateCachedScreenTransform()
        {
            UpdateCachedValues();

            if (!_hasCachedScreenTransform)
            {
                // GetViewportRect gives the pixel rect after any Letterbox shrinking.
                var viewportRect = GetViewportRect();
                // Read right to left, coordinates from -1 to 1 are Y-flipped, shifted by 1, scaled
                // by half the size and moved to the rect's corner. So x = -1 lands on
                // viewportRect.X, and x = 1 lands on X plus Width.
                _cachedScreenTransform =
                    Matrix.Translation(viewportRect.X, viewportRect.Y) *
                    Matrix.Scaling(viewportRect.Width / 2.0f, viewportRect.Height / 2.0f) *
                    Matrix.Translation(1.0f, 1.0f) *
                    Matrix.YFlip *
                    _cachedViewportTransform;

                _hasCachedScreenTransform = true;
                // A new forward matrix makes its inverse stale.
                _hasCachedInverseScreenTransform = false;
            }
        }

        private void UpdateCachedInverseScreenTransform()
        {
            UpdateCachedScreenTransform();

            if (!_hasCachedInverseScreenTransform)
            {
                _cachedInverseScreenTransform = _cachedScreenTransform.Invert();
                _hasCachedInverseScreenTransform = true;
            }
        }

        /// <summary>
        /// Clears only the master flag; UpdateCachedValues clears the dependent flags when it
        /// rebuilds.
        /// </summary>
        private void OnCameraTransformChanged(Object sender, EventArgs e)
        {
            _hasCachedValues = false;
        }

        #region CachedValues
        /// <summary>
        /// Master flag: while it is false, every cached value below is stale.
        /// </summary>
        private Boolean _hasCachedValues;
        /// <summary>
        /// The render size seen at the last check, compared each time because a null Region depends
        /// on it.
        /// </summary>
        private IntVector2D _lastRenderSize;

        private IntRect _cachedViewportRect;
        private RotRect _cachedCameraRect;
        private Matrix _cachedViewportTransform;

        private Boolean _hasCachedInverseViewportTransform;
        private Matrix _cachedInverseViewportTransform;

        private Boolean _hasCachedScreenTransform;
        private Matrix _cachedScreenTransform;

        private Boolean _hasCachedInverseScreenTransform;
        private Matrix _cachedInverseScreenTransform;
        #endregion
    }
}
