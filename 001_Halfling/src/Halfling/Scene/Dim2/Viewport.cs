/*
 * Maps a camera's view onto a rectangle of the render target, draws and routes mouse input through
 * the camera's scene root, and converts points, vectors, shapes and rotations between world,
 * viewport and screen space. The viewport rect, the camera's world bounds and the
 * world-to-viewport matrix are built lazily in UpdateCachedValues and reused until Region, Camera,
 * AspectMode, the camera's transform or the render size changes. The screen matrix and both
 * inverses sit on top of that cache with their own flags, and each is rebuilt from the level below
 * it. Most entry points first require a camera attached to a scene root. Draw swaps in its own
 * graphics viewport, clipper and transform, and puts the viewport and clipper back when it is
 * done.
 */
using System;
using Halfling.Core;
using Halfling.Geometry;

namespace Halfling.Scene.Dim2 {

	// Viewport

	public partial class Viewport {

		// Events

		public event EventHandler<DrawEventArgs> BeforeDraw;
		public event EventHandler<DrawEventArgs> AfterDraw;
		public event EventHandler<InputEventArgs> BeforeInput;
		public event EventHandler<InputEventArgs> AfterInput;

		// Properties

		public IntRect? Region {
			get { return p_region; }
			set {
				// Assigning an equal value keeps the cache. A null Region means the whole current
				// render size (see GetBaseViewportRect).
				if (p_region != value) {
					p_region = value;
					_hasCachedValues = false;
				}
			}
		}

		public Camera Camera {
			get { return p_camera; }
			set {
				// The handler is detached from the old camera before the swap, so a replaced
				// camera's transform changes stop invalidating this viewport's cache. It is then
				// attached to the new camera if one is given.
				if (p_camera != value) {
					if (p_camera != null) {
						p_camera.CameraTransformChanged -= OnCameraTransformChanged;
					}
					p_camera = value;
					if (p_camera != null) {
						p_camera.CameraTransformChanged += OnCameraTransformChanged;
					}
					_hasCachedValues = false;
				}
			}
		}

		public MaskFlags RenderMaskFlags {
			// This is a typed view over the uint RenderMask and has no storage of its own.
			get { return (MaskFlags)RenderMask; }
			set { RenderMask = (uint)value; }
		}

		public AspectMode AspectMode {
			get { return p_aspectMode; }
			set {
				if (p_aspectMode != value) {
					p_aspectMode = value;
					_hasCachedValues = false;
				}
			}
		}

		public Matrix WorldToViewportTransform {
			get {
				// Every guarded member checks in the same order: a null camera first, then a
				// camera with no RootNode. Both throw before any cache is touched.
				if (Camera == null) { throw new InvalidOperationException("No camera set."); }
				if (Camera.RootNode == null) {
					throw new InvalidOperationException("Camera is not parented to scene.");
				}
				UpdateCachedValues();
				return _cachedViewportTransform;
			}
		}

		public Matrix ViewportToWorldTransform {
			get {
				if (Camera == null) { throw new InvalidOperationException("No camera set."); }
				if (Camera.RootNode == null) {
					throw new InvalidOperationException("Camera is not parented to scene.");
				}
				// This rebuilds the base cache first if it is stale, then inverts it only if the
				// inverse flag was cleared.
				UpdateCachedInverseViewportTransform();
				return _cachedInverseViewportTransform;
			}
		}

		public Matrix WorldToScreenTransform {
			get {
				if (Camera == null) { throw new InvalidOperationException("No camera set."); }
				if (Camera.RootNode == null) {
					throw new InvalidOperationException("Camera is not parented to scene.");
				}
				// The screen matrix depends on the base cache, and UpdateCachedScreenTransform
				// refreshes both.
				UpdateCachedScreenTransform();
				return _cachedScreenTransform;
			}
		}

		public Matrix ScreenToWorldTransform {
			get {
				if (Camera == null) { throw new InvalidOperationException("No camera set."); }
				if (Camera.RootNode == null) {
					throw new InvalidOperationException("Camera is not parented to scene.");
				}
				UpdateCachedInverseScreenTransform();
				return _cachedInverseScreenTransform;
			}
		}

		// Publics

		public virtual void Input() {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot handle input with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot handle input if the camera component's is not attached to a node in a scene.");
			}
			// This repeats UpdateCameraLens inline, so input uses the same lens size that Draw
			// would use.
			if (ForcePixelOrthographicLens) {
				Camera.LensSize = (Vector2D)GetBaseViewportRect().Size * PixelOrthographicFactor;
			}
			// The mouse location is mapped once through the inverse screen matrix. That same world
			// point goes to both events and to RootNode.Input, and each event gets its own
			// InputEventArgs.
			Vector2D point = TransformScreenPointToWorld(App.Mouse.Location);
			if (BeforeInput != null) {
				BeforeInput(this, new InputEventArgs(point, this, Camera.RootNode));
			}
			Camera.RootNode.Input(point, this);
			if (AfterInput != null) {
				AfterInput(this, new InputEventArgs(point, this, Camera.RootNode));
			}
		}

		public virtual void Draw() {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot render with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot render if the camera component's is not attached to a node in a scene.");
			}
			UpdateCameraLens();
			UpdateCachedValues();
			// The previous viewport and clipper are saved before being replaced, and are restored
			// after the draw.
			var oldViewport = App.Graphics.Viewport;
			App.Graphics.Viewport = _cachedViewportRect;
			var oldClipper = App.Graphics.Clipper;
			// A set clipper is shifted by the viewport origin so it is expressed relative to the
			// new viewport. For example, a clipper at (100,50) with the viewport at (40,10)
			// becomes (60,40).
			if (oldClipper.HasValue) {
				var clipper = oldClipper.Value;
				clipper.Location -= _cachedViewportRect.Location;
				App.Graphics.Clipper = clipper;
			}
			// The world-to-viewport matrix is installed inside a PushTransform scope. Clear and
			// both events run with the viewport and transform already in place.
			using (App.Graphics.PushTransform()) {
				App.Graphics.Transform = _cachedViewportTransform;
				App.Graphics.Clear(ClearColor, ClearDepth, ClearStencil);
				if (BeforeDraw != null) {
					BeforeDraw(this, new DrawEventArgs(this, Camera, Camera.RootNode, _cachedCameraRect));
				}
				// A layer is drawn only if both the viewport and the camera enable its bit. For
				// example, 0b0110 & 0b0011 gives 0b0010.
				uint renderMask = RenderMask & Camera.RenderMask;
				Camera.RootNode.Draw(this, Camera, _cachedCameraRect, renderMask);
				if (AfterDraw != null) {
					AfterDraw(this, new DrawEventArgs(this, Camera, Camera.RootNode, _cachedCameraRect));
				}
			}
			App.Graphics.Viewport = oldViewport;
			App.Graphics.Clipper = oldClipper;
		}

		/// <summary>
		/// This method has no camera check of its own. With ForcePixelOrthographicLens, the lens
		/// becomes the base rect size times the factor, so an 800x600 rect with factor 0.5 gives
		/// 400x300. Draw calls it before UpdateCachedValues so that a rebuild reads the new lens
		/// size.
		/// </summary>
		public void UpdateCameraLens() {
			if (ForcePixelOrthographicLens) {
				Camera.LensSize = (Vector2D)GetBaseViewportRect().Size * PixelOrthographicFactor;
			}
		}

		public Vector2D TransformScreenPointToWorld(Vector2D screenPoint) {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");
			}
			UpdateCachedInverseScreenTransform();
			return _cachedInverseScreenTransform.Transform(screenPoint, true);
		}

		public T TransformScreenShapeToWorld<T>(T shape) where T : IShape {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");
			}
			UpdateCachedInverseScreenTransform();
			// The cast back to T throws InvalidCastException if the transformed shape is not a T.
			return (T)_cachedInverseScreenTransform.Transform(shape);
		}

		public Vector2D TransformScreenVectorToWorld(Vector2D vector) {
			// Both the origin and the vector are mapped as points and subtracted, which cancels
			// any translation. If the mapping were a pure offset of (10,5), the vector (3,4) would
			// map to (13,9) - (10,5) = (3,4). The second call reuses the cache built by the first.
			Vector2D transformedZero = TransformScreenPointToWorld(Vector2D.Zero);
			Vector2D transformedVector = TransformScreenPointToWorld(vector);
			return transformedVector - transformedZero;
		}

		public Vector2D TransformViewportPointToWorld(Vector2D viewportPoint) {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");
			}
			UpdateCachedInverseViewportTransform();
			// Viewport points go through the inverse of the base matrix only, with none of the
			// screen offset or pixel scaling.
			return _cachedInverseViewportTransform.Transform(viewportPoint, false);
		}

		public IShape TransformViewportShapeToWorld(IShape shape) {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");
			}
			UpdateCachedInverseViewportTransform();
			return _cachedInverseViewportTransform.Transform(shape);
		}

		public Vector2D TransformViewportVectorToWorld(Vector2D vector) {
			Vector2D transformedZero = TransformViewportPointToWorld(Vector2D.Zero);
			Vector2D transformedVector = TransformViewportPointToWorld(vector);
			return transformedVector - transformedZero;
		}

		public Direction TransformRotationToWorld(Direction rotation) {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot convert from screen/viewport coordinates with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot convert from screen/viewport coordinates if the camera component's is not attached to a node in a scene.");
			}
			// Rotations are converted by the camera node alone. No cached matrix or aspect factor
			// is involved.
			return Camera.Node.TransformRotationFromWorld(rotation);
		}

		public Vector2D TransformScreenPointFromWorld(Vector2D worldPoint) {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");
			}
			UpdateCachedScreenTransform();
			return _cachedScreenTransform.Transform(worldPoint, false);
		}

		public T TransformScreenShapeFromWorld<T>(T shape) where T : IShape {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");
			}
			UpdateCachedScreenTransform();
			return (T)_cachedScreenTransform.Transform(shape);
		}

		public Vector2D TransformScreenVectorFromWorld(Vector2D vector) {
			Vector2D transformedZero = TransformScreenPointFromWorld(Vector2D.Zero);
			Vector2D transformedVector = TransformScreenPointFromWorld(vector);
			return transformedVector - transformedZero;
		}

		public Vector2D TransformViewportPointFromWorld(Vector2D worldPoint) {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");
			}
			UpdateCachedValues();
			return _cachedViewportTransform.Transform(worldPoint, false);
		}

		public IShape TransformViewportShapeFromWorld(IShape shape) {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");
			}
			UpdateCachedValues();
			return _cachedViewportTransform.Transform(shape);
		}

		public Vector2D TransformViewportVectorFromWorld(Vector2D vector) {
			Vector2D transformedZero = TransformViewportPointFromWorld(Vector2D.Zero);
			Vector2D transformedVector = TransformViewportPointFromWorld(vector);
			return transformedVector - transformedZero;
		}

		public Direction TransformRotationFromWorld(Direction rotation) {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot convert to viewport/screen coordinates with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot convert to viewport/screen coordinates if the camera component's is not attached to a node in a scene.");
			}
			return Camera.Node.TransformRotationToWorld(rotation);
		}

		public RotRect GetWorldViewRect() {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot get world view rect with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot get world view rect if the camera component's is not attached to a node in a scene.");
			}
			// This returns the rotated camera rectangle in world space. _cachedCameraRect keeps
			// only its axis-aligned bounding box.
			UpdateCachedValues();
			IntRect rect = GetBaseViewportRect();
			float camXFactor, camYFactor, viewportXFactor, viewportYFactor;
			GetXYFactors(Camera.LensSize, rect, AspectMode, out camXFactor, out camYFactor, out viewportXFactor, out viewportYFactor);
			return GetCameraRect(camXFactor, camYFactor);
		}

		public IntRect GetViewportRect() {
			if (Camera == null) {
				throw new InvalidOperationException("Cannot get viewport rect with no camera set.");
			}
			if (Camera.RootNode == null) {
				throw new InvalidOperationException("Cannot get viewport rect if the camera component's is not attached to a node in a scene.");
			}
			UpdateCachedValues();
			IntRect rect = GetBaseViewportRect();
			float camXFactor, camYFactor, viewportXFactor, viewportYFactor;
			GetXYFactors(Camera.LensSize, rect, AspectMode, out camXFactor, out camYFactor, out viewportXFactor, out viewportYFactor);
			// The rect grows or shrinks by half the size difference on each axis. In Letterbox
			// mode with a 600-high rect and viewportYFactor 0.75, the Y amount is (int)(600 *
			// -0.25 * 0.5) = -75.
			rect = rect.Inflate((int)(rect.Width * (viewportXFactor - 1.0f) * 0.5f), (int)(rect.Height * (viewportYFactor - 1.0f) * 0.5f));
			return rect;
		}

		// Internals

		private IntRect GetBaseViewportRect() {
			// Without a Region, the viewport starts at the origin and spans the current render
			// size.
			return Region ?? new IntRect(IntVector2D.Zero, App.Graphics.CurrentRenderSize);
		}

		private RotRect GetCameraRect(float camXFactor, float camYFactor) {
			Matrix transToWorld = Camera.InverseCameraTransform;
			// The camera-space corners lie at ±camXFactor and ±camYFactor, with top-left at
			// negative X and negative Y. They are mapped into world space through the inverse
			// camera transform.
			Vector2D topLeftPoint = transToWorld.Transform(new Vector2D(-1.0f * camXFactor, -1.0f * camYFactor), false);
			Vector2D topRightPoint = transToWorld.Transform(new Vector2D(1.0f * camXFactor, -1.0f * camYFactor), false);
			Vector2D bottomLeftPoint = transToWorld.Transform(new Vector2D(-1.0f * camXFactor, 1.0f * camYFactor), false);
			// Width and height are measured as world distances along the mapped edges, so scaling
			// in the camera transform is included. The rotation is the direction of the top edge.
			float width = topLeftPoint.DistanceTo(topRightPoint);
			float height = topLeftPoint.DistanceTo(bottomLeftPoint);
			Direction rotation = topLeftPoint.DirectionTo(topRightPoint);
			return new RotRect(
				topLeftPoint.X, topLeftPoint.Y,
				width, height,
				rotation
			);
		}

		private static void GetXYFactors(Vector2D camLensSize, Rect viewportRect,
			AspectMode mode,
			out float camXFactor, out float camYFactor, out float viewportXFactor, out float viewportYFactor) {
			float viewportAspect = viewportRect.Width / viewportRect.Height;
			float camAspect = camLensSize.X / camLensSize.Y;
			// A value above 1 means the lens is relatively wider than the viewport. A 16:9 lens
			// (about 1.778) on a 4:3 viewport (about 1.333) gives about 1.333.
			float actualCropFactor = camAspect / viewportAspect;
			switch (mode) {
				case AspectMode.Stretch:
					// Camera is in XY 1x1, but viewport is stretched.
					viewportXFactor = 1.0f; viewportYFactor = 1.0f;
					camXFactor = 1.0f; camYFactor = 1.0f;
					break;
				case AspectMode.Crop:
					// Camera XY scaling is adjusted so it's size maintains proportion with the viewport.
					// The discrepancy in size is then trimmed down, cropping out the unnecessary parts.
					viewportXFactor = 1.0f; viewportYFactor = 1.0f;
					// With the 1.333 example, camXFactor becomes 0.75, so only three quarters of
					// the lens width stays in view and the proportions match the viewport.
					if (actualCropFactor > 1.0f) {
						camXFactor = 1.0f / actualCropFactor; camYFactor = 1.0f;
					}
					else {
						camXFactor = 1.0f; camYFactor = actualCropFactor;
					}
					break;
				case AspectMode.Enlarge:
					// Same idea as above, but the discrepancy instead is added to the camera's position, enlarging the view.
					viewportXFactor = 1.0f; viewportYFactor = 1.0f;
					// With the 1.333 example, camYFactor becomes 1.333, so the view extends
					// vertically instead of losing width.
					if (actualCropFactor > 1.0f) {
						camXFactor = 1; camYFactor = actualCropFactor;
					}
					else {
						camXFactor = 1.0f / actualCropFactor; camYFactor = 1.0f;
					}
					break;
				case AspectMode.AdjustX:
					// Identical to Crop mode, except it happens along the X axis only.
					viewportXFactor = 1.0f; viewportYFactor = 1.0f;
					// This applies whatever the ratio is, so a ratio below 1 widens the X range
					// rather than narrowing it.
					camXFactor = 1.0f / actualCropFactor; camYFactor = 1.0f;
					break;
				case AspectMode.AdjustY:
					// Identical to Crop mode, except it happens along the Y axis only.
					viewportXFactor = 1.0f; viewportYFactor = 1.0f;
					// This applies whatever the ratio is, so a ratio below 1 shrinks the Y range
					// and a ratio above 1 grows it.
					camXFactor = 1.0f; camYFactor = actualCropFactor;
					break;
				case AspectMode.Letterbox:
					// Viewport XY scaling is adjusted so it's size maintains proportion with the camera size, the discrepancy added to the viewport.
					if (actualCropFactor > 1.0f) {
						// With the 1.333 example, the viewport keeps its width and shrinks to 0.75
						// of its height, while the camera keeps its full lens.
						viewportXFactor = 1.0f; viewportYFactor = 1.0f / actualCropFactor;
					}
					else {
						viewportXFactor = actualCropFactor; viewportYFactor = 1.0f;
					}
					camXFactor = 1.0f; camYFactor = 1.0f;
					break;
				default:
					// Any AspectMode value not listed above ends up here.
					throw new NotSupportedException(string.Format("AspectMode '{0}' is not supported.", mode));
			}
		}

		private void UpdateCachedValues() {
			// A null Region follows the render size, so a resize must invalidate the cache even
			// though no property changed.
			if (App.Graphics.CurrentRenderSize != _lastRenderSize) {
				_hasCachedValues = false;
				_lastRenderSize = App.Graphics.CurrentRenderSize;
			}
			if (!_hasCachedValues) {
				_cachedViewportRect = GetBaseViewportRect();
				float camXFactor, camYFactor, viewportXFactor, viewportYFactor;
				// The factors are computed from the rect before inflation, so a Letterbox shrink
				// does not feed back into its own ratio.
				GetXYFactors(Camera.LensSize, _cachedViewportRect, AspectMode, out camXFactor, out camYFactor, out viewportXFactor, out viewportYFactor);
				_cachedCameraRect = GetCameraRect(camXFactor, camYFactor).BoundingRect;
				_cachedViewportRect = _cachedViewportRect.Inflate((int)(_cachedViewportRect.Width * (viewportXFactor - 1.0f) * 0.5f), (int)(_cachedViewportRect.Height * (viewportYFactor - 1.0f) * 0.5f));
				// The inverse factor stretches the camera range, so a camXFactor of 0.75 scales X
				// by 1.333. The negative Y scale flips the vertical axis.
				_cachedViewportTransform = Matrix.Scaling(1.0f / camXFactor, -1.0f / camYFactor) * Camera.CameraTransform;
				_hasCachedValues = true;
				// Clearing the dependent flags here makes the inverse and screen matrices rebuild
				// from the new base matrix on their next use.
				_hasCachedInverseViewportTransform = false;
				_hasCachedScreenTransform = false;
				_hasCachedInverseScreenTransform = false;
			}
		}

		private void UpdateCachedInverseViewportTransform() {
			UpdateCachedValues();
			if (!_hasCachedInverseViewportTransform) {
				_cachedInverseViewportTransform = _cachedViewportTransform.Invert();
				_hasCachedInverseViewportTransform = true;
			}
		}

		private void UpdateCachedScreenTransform() {
			UpdateCachedValues();
			if (!_hasCachedScreenTransform) {
				// By this point the base cache is fresh, so this returns the same inflated rect as
				// _cachedViewportRect.
				IntRect actualRect = GetViewportRect();
				// Reading from the viewport matrix outward, the Y flip puts Y = 0 at the top, +1
				// moves -1..1 into 0..2, and half the size scales that to pixels. For an 800-wide
				// rect, -1, 0 and 1 map to 0, 400 and 800 before the region offset is added.
				_cachedScreenTransform =
					Matrix.Translation(actualRect.X, actualRect.Y) * // Offset by region
					Matrix.Scaling(actualRect.Width / 2.0f, actualRect.Height / 2.0f) * // Scale for actual size
					Matrix.Translation(1.0f, 1.0f) * // Half the coordinates are negative, pad from 0..2
					Matrix.YFlip * // Y = 0 is the top
					_cachedViewportTransform;
				_hasCachedScreenTransform = true;
				// A rebuilt screen matrix makes any earlier inverse out of date.
				_hasCachedInverseScreenTransform = false;
			}
		}

		private void UpdateCachedInverseScreenTransform() {
			// This runs the whole chain: base values first, then the screen matrix, then the
			// inverse.
			UpdateCachedScreenTransform();
			if (!_hasCachedInverseScreenTransform) {
				_cachedInverseScreenTransform = _cachedScreenTransform.Invert();
				_hasCachedInverseScreenTransform = true;
			}
		}

		private void OnCameraTransformChanged(object sender, EventArgs e) {
			// Only the base flag is cleared here. The dependent flags are cleared when
			// UpdateCachedValues next rebuilds.
			_hasCachedValues = false;
		}
	}
}
