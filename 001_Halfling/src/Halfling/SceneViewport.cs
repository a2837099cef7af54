using System;

using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Scene {
	namespace Dim2 {
		/// <summary>
		/// Renders a camera onto a rectangular portion of the display.
		/// </summary>
		public partial class SceneViewport {
			/// <summary>
			/// Called before the viewport's camera's scene graph is drawn.
			/// </summary>
			public event EventHandler<DrawEventArgs> BeforeDraw;

			/// <summary>
			/// Called after the viewport's camera's scene graph is drawn.
			/// </summary>
			public event EventHandler<DrawEventArgs> AfterDraw;

			/// <summary>
			/// Called before the viewport's camera's input update.
			/// </summary>
			public event EventHandler<InputEventArgs> BeforeInput;

			/// <summary>
			/// Called after the viewport's camera's input update.
			/// </summary>
			public event EventHandler<InputEventArgs> AfterInput;

			/// <summary>
			/// Gets or sets the rectangular region of the display to render onto.  A value of null will indicate the entire display.
			/// </summary>
			public IntRect? Region {
				get { return p_region; }
				set {
					if (p_region != value) {
						p_region = value;
						_hasCachedValues = false;
					}
				}
			}

			/// <summary>
			/// Gets or sets the camera that this viewport renders.
			/// </summary>
			public SceneCamera Camera {
				get { return p_camera; }
				set {
					if (p_camera != value) {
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
			/// Gets or sets the rendering mask for this viewport using convenient scene node value flags.
			/// </summary>
			public MaskFlags RenderMaskFlags {
				get { return (MaskFlags)RenderMask; }
				set { RenderMask = (uint)value; }
			}

			/// <summary>
			/// Gets or sets whether the viewport should grow or shrink its screen rect to fill out the screen space to the camera lens size aspect ratio or to stretch the contents into non-text
			/// proportions.
			/// </summary>
			public AspectMode AspectMode {
				get { return p_aspectMode; }
				set {
					if (p_aspectMode != value) {
						p_aspectMode = value;
						_hasCachedValues = false;
					}
				}
			}

			/// <summary>
			/// Gets a transform from camera cpace to viewport screen space.
			/// </summary>
			public Matrix WorldToViewportTransform {
				get {
					if (Camera == null)
						throw new InvalidOperationException("No camera set.");
					else if (Camera.RootNode == null)
						throw new InvalidOperationException("Camera is not parented to scene.");
					UpdateCachedValues();
					return _cachedViewportTransform;
				}
			}

			/// <summary>
			/// Gets a transform from viewport screen to camera world space.
			/// </summary>
			public Matrix ViewportToWorldTransform {
				get {
					if (Camera == null)
						throw new InvalidOperationException("No camera set.");
					else if (Camera.RootNode == null)
						throw new InvalidOperationException("Camera is not parented to scene.");
					UpdateCachedInverseViewportTransform();
					return _cachedInverseViewportTransform;
				}
			}

			/// <summary>
			/// Gets a transform from camera world space to viewport full device screen space.
			/// </summary>
			public Matrix WorldToScreenTransform {
				get {
					if (Camera == null)
						throw new InvalidOperationException("No camera set.");
					else if (Camera.RootNode == null)
						throw new InvalidOperationException("Camera is not parented to scene.");
					UpdateCachedScreenTransform();
					return _cachedScreenTransform;
				}
			}

			/// <summary>
			/// Gets a transform from viewport full device screeen to camera world space.
			/// </summary>
			public Matrix ScreenToWorldTransform {
				get {
					if (Camera == null)
						throw new InvalidOperationException("No camera set.");
					else if (Camera.RootNode == null)
						throw new InvalidOperationException("Camera is not parented to scene.");
					UpdateCachedInverseScreenTransform();
					return _cachedInverseScreenTransform;
				}
			}

			/// <summary>
			/// Gets the effective camera lens size that will be displayed on screen.
			/// </summary>
			public Vector2D EffectiveCameraLensSize {
				get {
					if (Camera == null)
						throw new InvalidOperationException("Cannot get the EffectiveCameraLensSize while the Camera is null.");
					UpdateCachedValues();
					var viewportRect = GetBaseViewportRect();
					GetXYFactors(Camera.LensSize, viewportRect, AspectMode, out float camXFactor, out float camYFactor, out float viewportXFactor, out float viewportYFactor);
					var result = Camera.LensSize;
					result.X *= camXFactor;
					result.Y *= camYFactor;
					return result;
				}
			}

			/// <summary>
			/// Processes input for the scene graph of the viewport's camera.
			/// </summary>
			public virtual void Input() {
				if (Camera == null)
					throw new InvalidOperationException("Cannot handle input with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot handle input if the camera component's is not attached to a node in a scene.");

				UpdateCameraLens();
				UpdateCachedValues();
				var worldPoint = TransformScreenPointToWorld(App.Mouse.Location);
				BeforeInput?.Invoke(this, new InputEventArgs(worldPoint, this, Camera.RootNode));
				Camera.RootNode.Input(worldPoint, this);
				AfterInput?.Invoke(this, new InputEventArgs(worldPoint, this, Camera.RootNode));
			}

			/// <summary>
			/// Renders the viewport.
			/// </summary>
			public virtual void Draw() {
				if (Camera == null)
					throw new InvalidOperationException("Cannot render with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot render if the camera component's is not attached to a node in a scene.");

				UpdateCameraLens();
				UpdateCachedValues();
				var originalViewport = App.Graphics.Viewport;
				App.Graphics.Viewport = _cachedViewportRect;
				var originalClipper = App.Graphics.Clipper;
				if (originalClipper != null) {
					var intersectedClipper = originalClipper.Value;
					intersectedClipper.Location -= _cachedViewportRect.Location;
					App.Graphics.Clipper = intersectedClipper;
				}
				using (App.Graphics.PushTransform()) {
					App.Graphics.Transform = _cachedViewportTransform;
					App.Graphics.Clear(ClearColor, ClearDepth, ClearStencil);
					BeforeDraw?.Invoke(this, new DrawEventArgs(this, Camera, Camera.RootNode, _cachedCameraRect));
					var renderMask = RenderMask & Camera.RenderMask;
					Camera.RootNode.Draw(this, Camera, _cachedCameraRect, renderMask);
					AfterDraw?.Invoke(this, new DrawEventArgs(this, Camera, Camera.RootNode, _cachedCameraRect));
				}
				App.Graphics.Viewport = originalViewport;
				App.Graphics.Clipper = originalClipper;
			}

			/// <summary>
			/// Updates the camera lens size if ForcePixelOrthographicLens is enabled.
			/// </summary>
			public void UpdateCameraLens() {
				if (ForcePixelOrthographicLens)
					Camera.LensSize = (Vector2D)GetBaseViewportRect().Size * PixelOrthographicFactor;
			}

			/// <summary>
			/// Transforms a point in full screen to coordinates in the camera's scene.  Much like the <see cref="App.Mouse.LocationTransform"/>.
			/// </summary>
			/// <param name="screenPoint">
			/// The input point.  This is expected to be an absolute screen space/mouse input type of coordinate.
			/// </param>
			/// <returns>
			/// The point in the camera's world space.
			/// </returns>
			public Vector2D TransformScreenPointToWorld(Vector2D screenPoint) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedInverseScreenTransform();
				return _cachedInverseScreenTransform.TransformPoint(screenPoint);
			}

			/// <summary>
			/// Transforms a shape in full device screen space coordinates to coordinates in the camera's scene.
			/// </summary>
			/// <param name="shape">
			/// The input shape.  This is expected to be an absolute screen space type of coordinate.
			/// </param>
			/// <returns>
			/// The point in the camera's world space.
			/// </returns>
			public T TransformScreenShapeToWorld<T>(T shape) where T : struct, IShape {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedInverseScreenTransform();
				return _cachedInverseScreenTransform.TransformShape<T>(shape);
			}

			/// <summary>
			/// Transforms a shape in full device screen space coordinates to coordinates in the camera's scene.
			/// </summary>
			/// <param name="shape">
			/// The input shape.  This is expected to be an absolute screen space type of coordinate.
			/// </param>
			/// <returns>
			/// The point in the camera's world space.
			/// </returns>
			public IShape TransformScreenShapeToWorld(IShape shape) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedInverseScreenTransform();
				return _cachedInverseScreenTransform.TransformShape(shape);
			}

			/// <summary>
			/// Transforms an offset in full device screen space coordinates to coordinates in the camera's scene.
			/// </summary>
			/// <param name="offset">
			/// The input offset.  This is expected to be an absolute screen space type of coordinate.
			/// </param>
			/// <returns>
			/// The point in the camera's world space.
			/// </returns>
			public Vector2D TransformScreenOffsetToWorld(Vector2D offset) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedInverseScreenTransform();
				return _cachedInverseScreenTransform.TransformOffset(offset);
			}

			/// <summary>
			/// Transforms a point from viewport coordinates to the camera's scene.
			/// </summary>
			/// <param name="viewportPoint">
			/// The input point.  This is expected to be an absolute screen space/mouse input type of coordinate from this viewport.
			/// </param>
			/// <returns>
			/// The point in the camera's world space.
			/// </returns>
			public Vector2D TransformViewportPointToWorld(Vector2D viewportPoint) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedInverseViewportTransform();
				return _cachedInverseViewportTransform.TransformPoint(viewportPoint);
			}

			/// <summary>
			/// Transforms a shape from viewport coordinates to the camera's scene.
			/// </summary>
			/// <param name="shape">
			/// The input shape.  This is expected to be an absolute screen space type of coordinate from this viewport.
			/// </param>
			/// <returns>
			/// The point in the camera's world space.
			/// </returns>
			public T TransformViewportShapeToWorld<T>(T shape) where T : struct, IShape {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedInverseViewportTransform();
				return _cachedInverseViewportTransform.TransformShape<T>(shape);
			}

			/// <summary>
			/// Transforms a shape from viewport coordinates to the camera's scene.
			/// </summary>
			/// <param name="shape">
			/// The input shape.  This is expected to be an absolute screen space type of coordinate from this viewport.
			/// </param>
			/// <returns>
			/// The point in the camera's world space.
			/// </returns>
			public IShape TransformViewportShapeToWorld(IShape shape) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedInverseViewportTransform();
				return _cachedInverseViewportTransform.TransformShape(shape);
			}

			/// <summary>
			/// Transforms an offset from viewport coordinates to the camera's scene.
			/// </summary>
			/// <param name="offset">
			/// The offset.  This is expected to be an absolute screen space type of coordinate from this viewport.
			/// </param>
			/// <returns>
			/// The point in the camera's world space.
			/// </returns>
			public Vector2D TransformViewportOffsetToWorld(Vector2D offset) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedInverseViewportTransform();
				return _cachedInverseViewportTransform.TransformOffset(offset);
			}

			/// <summary>
			/// Transforms a screen/viewport space rotation to world space.
			/// </summary>
			/// <param name="rotation">
			/// The screen/viewport space rotation.
			/// </param>
			/// <returns>
			/// The given rotation transformed to world space.
			/// </returns>
			public Direction TransformRotationToWorld(Direction rotation) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert from screen/viewport coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert from screen/viewport coordinates if the camera component's is not attached to a node in a scene.");

				return Camera.Node.TransformRotationFromWorld(rotation);
			}

			/// <summary>
			/// Transforms a world point for the camera's scene in world space to viewport coordinates.
			/// </summary>
			/// <param name="worldPoint">
			/// The point in world space.
			/// </param>
			/// <returns>
			/// The screen point in the entire device screen surface.
			/// </returns>
			public Vector2D TransformScreenPointFromWorld(Vector2D worldPoint) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedScreenTransform();
				return _cachedScreenTransform.TransformPoint(worldPoint);
			}

			/// <summary>
			/// Transforms a shape for the camera's scene in world space to viewport coordinates.
			/// </summary>
			/// <param name="shape">
			/// The shape in world space.
			/// </param>
			/// <returns>
			/// The tranformed point.
			/// </returns>
			public T TransformScreenShapeFromWorld<T>(T shape) where T : struct, IShape {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedScreenTransform();
				return _cachedScreenTransform.TransformShape<T>(shape);
			}

			/// <summary>
			/// Transforms a shape for the camera's scene in world space to viewport coordinates.
			/// </summary>
			/// <param name="shape">
			/// The shape in world space.
			/// </param>
			/// <returns>
			/// The tranformed point.
			/// </returns>
			public IShape TransformScreenShapeFromWorld(IShape shape) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedScreenTransform();
				return _cachedScreenTransform.TransformShape(shape);
			}

			/// <summary>
			/// Transforms an offset for the camera's scene in world space to viewport coordinates.
			/// </summary>
			/// <param name="offset">
			/// The offset in world space.
			/// </param>
			/// <returns>
			/// The tranformed point.
			/// </returns>
			public Vector2D TransformScreenOffsetFromWorld(Vector2D offset) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedScreenTransform();
				return _cachedScreenTransform.TransformOffset(offset);
			}

			/// <summary>
			/// Transforms a world point for the camera's scene in world space to viewport coordinates.
			/// </summary>
			/// <param name="worldPoint">
			/// The point in world space.
			/// </param>
			/// <returns>
			/// The point relative to the viewport's screen region.
			/// </returns>
			public Vector2D TransformViewportPointFromWorld(Vector2D worldPoint) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedValues();
				return _cachedViewportTransform.TransformPoint(worldPoint);
			}

			/// <summary>
			/// Transforms a shape for the camera's scene in world space to viewport coordinates.
			/// </summary>
			/// <param name="shape">
			/// The shape in world space.
			/// </param>
			/// <returns>
			/// The tranformed point.
			/// </returns>
			public T TransformViewportShapeFromWorld<T>(T shape) where T : struct, IShape {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedValues();
				return _cachedViewportTransform.TransformShape<T>(shape);
			}

			/// <summary>
			/// Transforms a shape for the camera's scene in world space to viewport coordinates.
			/// </summary>
			/// <param name="shape">
			/// The shape in world space.
			/// </param>
			/// <returns>
			/// The tranformed point.
			/// </returns>
			public IShape TransformViewportShapeFromWorld(IShape shape) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedValues();
				return _cachedViewportTransform.TransformShape(shape);
			}

			/// <summary>
			/// Transforms an offset for the camera's scene in world space to viewport coordinates.
			/// </summary>
			/// <param name="offset">
			/// The offset in world space.
			/// </param>
			/// <returns>
			/// The tranformed point.
			/// </returns>
			public Vector2D TransformViewportOffsetFromWorld(Vector2D offset) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");

				UpdateCachedValues();
				return _cachedViewportTransform.TransformOffset(offset);
			}

			/// <summary>
			/// Transforms a world rotation to screen/viewport space.
			/// </summary>
			/// <param name="rotation">
			/// The world space rotation.
			/// </param>
			/// <returns>
			/// teh given rotation transformed to screen/viewport space.
			/// </returns>
			public Direction TransformRotationFromWorld(Direction rotation) {
				if (Camera == null)
					throw new InvalidOperationException("Cannot convert to viewport/screen coordinates with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot convert to viewport/screen coordinates if the camera component's is not attached to a node in a scene.");

				return Camera.Node.TransformRotationToWorld(rotation);
			}

			/// <summary>
			/// Gets the camera's view rect in a RotRect that is rotated depending on if there are any rotations in the transforms.
			/// </summary>
			/// <returns>
			/// The camera view rectable.
			/// </returns>
			public RotRect GetWorldViewRect() {
				if (Camera == null)
					throw new InvalidOperationException("Cannot get world view rect with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot get world view rect if the camera component's is not attached to a node in a scene.");

				UpdateCachedValues();
				var viewportRect = GetBaseViewportRect();
				GetXYFactors(Camera.LensSize, viewportRect, AspectMode, out float camXFactor, out float camYFactor, out float viewportXFactor, out float viewportYFactor);
				return GetCameraRect(camXFactor, camYFactor);
			}

			/// <summary>
			/// Gets the rectangular area of the viewport's target that will be rendered.
			/// </summary>
			/// <returns>
			/// The rectangle in device screen space that will be rendered.
			/// </returns>
			public IntRect GetViewportRect() {
				if (Camera == null)
					throw new InvalidOperationException("Cannot get viewport rect with no camera set.");
				else if (Camera.RootNode == null)
					throw new InvalidOperationException("Cannot get viewport rect if the camera component's is not attached to a node in a scene.");

				UpdateCachedValues();
				var viewportRect = GetBaseViewportRect();
				GetXYFactors(Camera.LensSize, viewportRect, AspectMode, out float camXFactor, out float camYFactor, out float viewportXFactor, out float viewportYFactor);
				return viewportRect.Inflate((int)(viewportRect.Width * (viewportXFactor - 1.0f) * 0.5f), (int)(viewportRect.Height * (viewportYFactor - 1.0f) * 0.5f));
			}

			private IntRect GetBaseViewportRect() {
				return Region ?? new IntRect(IntVector2D.Zero, App.Graphics.CurrentRenderSize);
			}

			private RotRect GetCameraRect(float camXFactor, float camYFactor) {
				var cti = Camera.InverseCameraTransform;
				var xlsLeft = cti.TransformPoint(new Vector2D(-1f * camXFactor, -1f * camYFactor));
				var xlsRight = cti.TransformPoint(new Vector2D(1f * camXFactor, -1f * camYFactor));
				var xlsBottom = cti.TransformPoint(new Vector2D(-1f * camXFactor, 1f * camYFactor));
				var width = xlsLeft.DistanceTo(xlsRight);
				var height = xlsLeft.DistanceTo(xlsBottom);
				var dir = xlsLeft.DirectionTo(xlsRight);
				return new RotRect(xlsLeft.X, xlsLeft.Y, width, height, dir);
			}

			private static void GetXYFactors(
				Vector2D camLensSize, Rect viewportRect, AspectMode mode, out float camXFactor, out float camYFactor, out float viewportXFactor, out float viewportYFactor) {
				var viewportAspect = viewportRect.Width / viewportRect.Height;
				var camAspect = camLensSize.X / camLensSize.Y;
				var lensViewportAspectRatio = camAspect / viewportAspect;
				switch (mode) {
				case AspectMode.Stretch:
					viewportXFactor = 1.0f;
					viewportYFactor = 1.0f;
					camXFactor = 1.0f;
					camYFactor = 1.0f;
					break;
				case AspectMode.Crop:
					viewportXFactor = 1.0f;
					viewportYFactor = 1.0f;
					if (lensViewportAspectRatio > 1.0f) {
						camXFactor = 1.0f / lensViewportAspectRatio;
						camYFactor = 1.0f;
					} else {
						camXFactor = 1.0f;
						camYFactor = lensViewportAspectRatio;
					}
					break;
				case AspectMode.Enlarge:
					viewportXFactor = 1.0f;
					viewportYFactor = 1.0f;
					if (lensViewportAspectRatio > 1.0f) {
						camXFactor = 1.0f;
						camYFactor = lensViewportAspectRatio;
					} else {
						camXFactor = 1.0f / lensViewportAspectRatio;
						camYFactor = 1.0f;
					}
					break;
				case AspectMode.AdjustX:
					viewportXFactor = 1.0f;
					viewportYFactor = 1.0f;
					camXFactor = 1.0f / lensViewportAspectRatio;
					camYFactor = 1.0f;
					break;
				case AspectMode.AdjustY:
					viewportXFactor = 1.0f;
					viewportYFactor = 1.0f;
					camXFactor = 1.0f;
					camYFactor = lensViewportAspectRatio;
					break;
				case AspectMode.Letterbox:
					if (lensViewportAspectRatio > 1.0f) {
						viewportXFactor = 1.0f;
						viewportYFactor = 1.0f / lensViewportAspectRatio;
					} else {
						viewportXFactor = lensViewportAspectRatio;
						viewportYFactor = 1.0f;
					}
					camXFactor = 1.0f;
					camYFactor = 1.0f;
					break;
				default:
					throw new NotSupportedException($"AspectMode '{mode}' is not supported.");
				}
			}

			private void UpdateCachedValues() {
				if (App.Graphics.CurrentRenderSize != _lastRenderSize) {
					_hasCachedValues = false;
					_lastRenderSize = App.Graphics.CurrentRenderSize;
				}
				if (!_hasCachedValues) {
					_cachedViewportRect = GetBaseViewportRect();
					GetXYFactors(Camera.LensSize, _cachedViewportRect, AspectMode, out float camXFactor, out float camYFactor, out float viewportXFactor, out float viewportYFactor);
					_cachedCameraRect = GetCameraRect(camXFactor, camYFactor);
					_cachedViewportRect = _cachedViewportRect.Inflate((int)(_cachedViewportRect.Width * (viewportXFactor - 1.0f) * 0.5f), (int)(_cachedViewportRect.Height * (viewportYFactor - 1.0f) * 0.5f));
					_cachedViewportTransform = Matrix.Scaling(1.0f / camXFactor, -1.0f / camYFactor) * Camera.CameraTransform;
					_hasCachedValues = true;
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
					var viewport = GetViewportRect();
					_cachedScreenTransform
						= Matrix.Translation(viewport.X, viewport.Y)
						* Matrix.Scaling(viewport.Width / 2.0f, viewport.Height / 2.0f)
						* Matrix.Translation(1.0f, 1.0f)
						* Matrix.YFlip
						* _cachedViewportTransform;
					_hasCachedScreenTransform = true;
					_hasCachedInverseScreenTransform = false;
				}
			}

			private void UpdateCachedInverseScreenTransform() {
				UpdateCachedScreenTransform();
				if (!_hasCachedInverseScreenTransform) {
					_cachedInverseScreenTransform = _cachedScreenTransform.Invert();
					_hasCachedInverseScreenTransform = true;
				}
			}

			private void OnCameraTransformChanged(object sender, EventArgs e) {
				_hasCachedValues = false;
			}
		}
	}
}
