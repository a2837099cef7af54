/*
 * Maps a scene camera onto a rectangle of the render target, draws the camera's scene root into
 * that rectangle and routes mouse input through it. Region (or, when it is null, the whole current
 * render size), the camera's lens size and AspectMode feed GetXYFactors. Its factors set the size
 * of the visible world rectangle and, in Letterbox mode, shrink the on-screen rectangle.
 * UpdateCachedValues keeps the viewport rect, the camera rect and the world-to-viewport matrix,
 * and the inverse viewport, screen and inverse screen matrices are rebuilt lazily after it
 * recomputes. Setting Region, Camera or AspectMode, a camera transform change or a render size
 * change marks the cache stale, and each Transform method, matrix property, Draw and Input throws
 * InvalidOperationException unless a camera is set and attached to a scene root.
 */
using System;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Developer.Profiling;

namespace Halfling.Scene.Dim2
{
	public partial class SceneViewport
	{
		/// <summary>
		/// Draw raises the draw pair around the scene root's draw, inside the pushed transform,
		/// with the cached camera rect; Input raises the input pair around the root's input pass
		/// with the mouse position in world coordinates.
		/// </summary>
		public event EventHandler<DrawEventArgs> BeforeDraw = null;
		public event EventHandler<DrawEventArgs> AfterDraw = null;
		public event EventHandler<InputEventArgs> BeforeInput = null;
		public event EventHandler<InputEventArgs> AfterInput = null;

		/// <summary>
		/// Null means the viewport covers the whole current render size, as GetBaseViewportRect
		/// shows. Only a changed value invalidates the cached rects and matrices.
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
		/// Moves the CameraTransformChanged subscription from the old camera to the new one, so
		/// only the current camera can mark the cache stale; either camera may be null.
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

		// binds to render mask
		public MaskFlags RenderMaskFlags
		{
			get => (MaskFlags)RenderMask;
			set => RenderMask = (uint)value;
		}

		/// <summary>
		/// Chooses how GetXYFactors reconciles a lens aspect ratio that differs from the
		/// viewport's; a change forces the cache to rebuild.
		/// </summary>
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
		/// World to viewport-normalized space, rebuilt by UpdateCachedValues when stale.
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
		/// World to pixel coordinates of the render target, built from the viewport matrix and the
		/// letterboxed viewport rect.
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

		// accounts for resize behavior
		public Vector2D EffectiveCameraLensSize
		{
			get
			{
				if (Camera == null)
					throw new InvalidOperationException("Cannot get the EffectiveCameraLensSize while the Camera is null.");
				UpdateCachedValues();
				var viewportRect = GetBaseViewportRect();
				GetXYFactors(Camera.LensSize, viewportRect, AspectMode,
					out float camXFactor, out float camYFactor, out float _, out float _);
				// The lens size scaled by the aspect factors, which is the world extent actually
				// visible: a 16 by 9 lens in an 800 by 600 viewport under Crop gives a ratio of
				// 1.778 / 1.333 = 1.333, an X factor of 0.75 and a result of 12 by 9.
				var effectiveCameraLensSize = Camera.LensSize;
				effectiveCameraLensSize.X *= camXFactor;
				effectiveCameraLensSize.Y *= camYFactor;
				return effectiveCameraLensSize;
			}
		}

		/// <summary>
		/// Runs one input pass. It refreshes the lens and the cache, converts the mouse location to
		/// world coordinates, and then hands that point to BeforeInput, the scene root and
		/// AfterInput, in that order.
		/// </summary>
		public virtual void Input()
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot handle input with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot handle input if the camera component's is not attached to a node in a scene.");

			Profiler.BeginSample("SceneViewport.Input");
			{
				UpdateCameraLens();
				UpdateCachedValues();
				// screenPoint holds the mouse position after the inverse screen transform, that
				// is, in world coordinates.
				var screenPoint = TransformScreenPointToWorld(App.Mouse.Location);
				Profiler.BeginSample("before input viewport events");
				BeforeInput?.Invoke(this, new InputEventArgs(screenPoint, this, Camera.RootNode));
				Profiler.EndSample();
				Camera.RootNode.Input(screenPoint, this);
				Profiler.BeginSample("after input viewport events");
				AfterInput?.Invoke(this, new InputEventArgs(screenPoint, this, Camera.RootNode));
				Profiler.EndSample();
			}
			Profiler.EndSample();
		}

		/// <summary>
		/// Draws the camera's scene root into this viewport; the graphics viewport, clipper and
		/// transform are switched to this viewport's values for the duration, and the previous
		/// viewport and clipper are put back afterwards.
		/// </summary>
		public virtual void Draw()
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot render with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot render if the camera component's is not attached to a node in a scene.");

			Profiler.BeginSample("SceneViewport.Draw");
			{
				UpdateCameraLens();
				UpdateCachedValues();

				// Saves the current graphics viewport and clipper so they can be restored once
				// this viewport has drawn.
				var myViewport = App.Graphics.Viewport;
				App.Graphics.Viewport = _cachedViewportRect;
				var myClipper = App.Graphics.Clipper;
				if (myClipper != null)
				{
					var clippingRect = myClipper.Value;
					// Shifts the clipping rect by minus the viewport origin so it is given
					// relative to the new viewport: a clip at (300, 200) with a viewport at (100,
					// 50) becomes (200, 150).
					clippingRect.Location -= _cachedViewportRect.Location;
					App.Graphics.Clipper = clippingRect;
				}

				// The pushed transform is restored when the using block disposes it. Inside the
				// block, the world-to-viewport matrix is the current transform for the clear, the
				// events and the scene draw.
				using (App.Graphics.PushTransform())
				{
					App.Graphics.Transform = _cachedViewportTransform;
					App.Graphics.Clear(ClearColor, ClearDepth, ClearStencil);

					Profiler.BeginSample("before draw viewport events");
					BeforeDraw?.Invoke(this, new DrawEventArgs(this, Camera, Camera.RootNode, _cachedCameraRect));
					Profiler.EndSample();

					// Only mask bits set in both the viewport and the camera reach the root:
					// 0b0110 & 0b0011 gives 0b0010.
					uint combinedRenderMask = RenderMask & Camera.RenderMask;
					Camera.RootNode.Draw(this, Camera, _cachedCameraRect, combinedRenderMask);

					Profiler.BeginSample("after draw viewport events");
					AfterDraw?.Invoke(this, new DrawEventArgs(this, Camera, Camera.RootNode, _cachedCameraRect));
					Profiler.EndSample();
				}

				App.Graphics.Viewport = myViewport;
				App.Graphics.Clipper = myClipper;
			}
			Profiler.EndSample();
		}

		/// <summary>
		/// When ForcePixelOrthographicLens is set, sizes the camera lens as the base viewport rect
		/// in pixels times PixelOrthographicFactor, so an 800 by 600 region with a factor of 0.5
		/// gives a 400 by 300 lens. Input and Draw call this before refreshing the cache, so a
		/// recompute there reads the new lens size.
		/// </summary>
		public void UpdateCameraLens()
		{
			if (ForcePixelOrthographicLens)
				Camera.LensSize = GetBaseViewportRect().Size * PixelOrthographicFactor;
		}

		/// <summary>
		/// Uses the lazily inverted screen matrix; the other to-world point, shape and offset
		/// methods below follow the same pattern with the screen or viewport inverse.
		/// </summary>
		public Vector2D TransformScreenPointToWorld(Vector2D screenPoint)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedInverseScreenTransform();
			return _cachedInverseScreenTransform.TransformPoint(screenPoint);
		}

		public T TransformScreenShapeToWorld<T>(T shape) where T : struct, IShape
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedInverseScreenTransform();
			return _cachedInverseScreenTransform.TransformShape(shape);
		}

		public IShape TransformScreenShapeToWorld(IShape shape)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedInverseScreenTransform();
			return _cachedInverseScreenTransform.TransformShape(shape);
		}

		public Vector2D TransformScreenOffsetToWorld(Vector2D offset)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert from screen coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert from screen coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedInverseScreenTransform();
			return _cachedInverseScreenTransform.TransformOffset(offset);
		}

		public Vector2D TransformViewportPointToWorld(Vector2D viewportPoint)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedInverseViewportTransform();
			return _cachedInverseViewportTransform.TransformPoint(viewportPoint);
		}

		public T TransformViewportShapeToWorld<T>(T shape) where T : struct, IShape
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedInverseViewportTransform();
			return _cachedInverseViewportTransform.TransformShape(shape);
		}

		public IShape TransformViewportShapeToWorld(IShape shape)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedInverseViewportTransform();
			return _cachedInverseViewportTransform.TransformShape(shape);
		}

		public Vector2D TransformViewportOffsetToWorld(Vector2D offset)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert from viewport coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert from viewport coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedInverseViewportTransform();
			return _cachedInverseViewportTransform.TransformOffset(offset);
		}

		public Direction TransformRotationToWorld(Direction rotation)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert from screen/viewport coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert from screen/viewport coordinates if the camera component's is not attached to a node in a scene.");
			return Camera.Node.TransformRotationFromWorld(rotation);
		}

		/// <summary>
		/// The from-world methods apply the forward screen or viewport matrix, refreshing it first
		/// when needed.
		/// </summary>
		public Vector2D TransformScreenPointFromWorld(Vector2D worldPoint)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedScreenTransform();
			return _cachedScreenTransform.TransformPoint(worldPoint);
		}

		public T TransformScreenShapeFromWorld<T>(T shape) where T : struct, IShape
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedScreenTransform();
			return _cachedScreenTransform.TransformShape(shape);
		}

		public IShape TransformScreenShapeFromWorld(IShape shape)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedScreenTransform();
			return _cachedScreenTransform.TransformShape(shape);
		}

		public Vector2D TransformScreenOffsetFromWorld(Vector2D offset)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert to screen coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert to screen coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedScreenTransform();
			return _cachedScreenTransform.TransformOffset(offset);
		}

		public Vector2D TransformViewportPointFromWorld(Vector2D worldPoint)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedValues();
			return _cachedViewportTransform.TransformPoint(worldPoint);
		}

		public T TransformViewportShapeFromWorld<T>(T shape) where T : struct, IShape
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedValues();
			return _cachedViewportTransform.TransformShape(shape);
		}

		public IShape TransformViewportShapeFromWorld(IShape shape)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedValues();
			return _cachedViewportTransform.TransformShape(shape);
		}

		public Vector2D TransformViewportOffsetFromWorld(Vector2D offset)
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot convert to viewport coordinates with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot convert to viewport coordinates if the camera component's is not attached to a node in a scene.");
			UpdateCachedValues();
			return _cachedViewportTransform.TransformOffset(offset);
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
		/// Recomputes the aspect factors from the current lens and base rect and returns the
		/// rotated world rectangle the camera shows.
		/// </summary>
		public RotRect GetWorldViewRect()
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot get world view rect with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot get world view rect if the camera component's is not attached to a node in a scene.");
			UpdateCachedValues();
			var viewportRect = GetBaseViewportRect();
			GetXYFactors(Camera.LensSize, viewportRect, AspectMode,
				out float camXFactor, out float camYFactor, out float _, out float _);
			return GetCameraRect(camXFactor, camYFactor);
		}

		/// <summary>
		/// Returns the base viewport rect shrunk by the viewport factors. Only Letterbox sets those
		/// below 1, so every other mode returns the base rect unchanged.
		/// </summary>
		public IntRect GetViewportRect()
		{
			if (Camera == null)
				throw new InvalidOperationException("Cannot get viewport rect with no camera set.");
			if (Camera.RootNode == null)
				throw new InvalidOperationException("Cannot get viewport rect if the camera component's is not attached to a node in a scene.");
			UpdateCachedValues();
			var viewportRect = GetBaseViewportRect();
			GetXYFactors(Camera.LensSize, viewportRect, AspectMode,
				out _, out _, out float viewportXFactor, out float viewportYFactor);
			// The amount passed is negative and half of the removed size: for a 600-pixel height
			// at factor 0.75 it is (int)(600 * (0.75 - 1) * 0.5) = -75. The int cast truncates
			// toward zero.
			return viewportRect.Inflate((int)(viewportRect.Width * (viewportXFactor - 1.0f) * 0.5f),
				(int)(viewportRect.Height * (viewportYFactor - 1.0f) * 0.5f));
		}

		/// <summary>
		/// Region if set, otherwise a rect at the origin covering the current render size.
		/// </summary>
		private IntRect GetBaseViewportRect()
		{
			return Region ?? new IntRect(IntVector2D.Zero, App.Graphics.CurrentRenderSize);
		}

		/// <summary>
		/// Maps the camera-space corners at plus or minus the factors back through the inverse
		/// camera transform. It then builds a rotated rect from the top-left corner, the two edge
		/// lengths and the top edge's direction, so camera rotation carries into the result.
		/// </summary>
		private RotRect GetCameraRect(float camXFactor, float camYFactor)
		{
			var inverseCameraTransform = Camera.InverseCameraTransform;
			var tl = inverseCameraTransform.TransformPoint(new Vector2D(-1f * camXFactor, -1f * camYFactor));
			var tr = inverseCameraTransform.TransformPoint(new Vector2D(1f * camXFactor, -1f * camYFactor));
			var bl = inverseCameraTransform.TransformPoint(new Vector2D(-1f * camXFactor, 1f * camYFactor));
			float width = tl.DistanceTo(tr);
			float height = tl.DistanceTo(bl);
			var direction = tl.DirectionTo(tr);
			return new RotRect(tl.X, tl.Y, width, height, direction);
		}

		/// <summary>
		/// Derives scale factors from the ratio of camera aspect to viewport aspect. The cam
		/// factors scale the camera-space extent that is visible, showing more world above 1 and
		/// less below 1; the viewport factors shrink the on-screen rect. Unknown modes throw
		/// NotSupportedException.
		/// </summary>
		private static void GetXYFactors(Vector2D camLensSize, Rect viewportRect, AspectMode mode,
			out float camXFactor, out float camYFactor, out float viewportXFactor, out float viewportYFactor)
		{
			float camAspect = camLensSize.X / camLensSize.Y;
			float viewportAspect = viewportRect.Width / viewportRect.Height;

			// A 16 by 9 lens (1.778) in an 800 by 600 viewport (1.333) gives 1.333; a value above
			// 1 means the lens is relatively wider than the viewport.
			float factorDivision = camAspect / viewportAspect;
			switch (mode)
			{
				// All factors are 1, so the whole lens is squeezed into the viewport whatever the
				// aspect mismatch.
				case AspectMode.Stretch:
					viewportXFactor = 1f;
					viewportYFactor = 1f;
					camXFactor = 1f;
					camYFactor = 1f;
					break;
				// Keeps the lens's relatively shorter side and cuts the longer one: with a ratio
				// of 1.333, X becomes 0.75, so a quarter of the lens width is not shown.
				case AspectMode.Crop:
					viewportXFactor = 1f;
					viewportYFactor = 1f;
					if (factorDivision > 1f)
					{
						camXFactor = 1f / factorDivision;
						camYFactor = 1f;
					}
					else
					{
						camXFactor = 1f;
						camYFactor = factorDivision;
					}
					break;
				// Keeps the whole lens and widens the other axis: with a ratio of 1.333, Y becomes
				// 1.333, so a third more world is visible vertically.
				case AspectMode.Enlarge:
					viewportXFactor = 1f;
					viewportYFactor = 1f;
					if (factorDivision > 1f)
					{
						camXFactor = 1f;
						camYFactor = factorDivision;
					}
					else
					{
						camXFactor = 1f / factorDivision;
						camYFactor = 1f;
					}
					break;
				// AdjustX and AdjustY each change a single axis, whichever way the ratio points: X
				// by 1 / ratio, or Y by the ratio.
				case AspectMode.AdjustX:
					viewportXFactor = 1f;
					viewportYFactor = 1f;

					camXFactor = 1f / factorDivision;
					camYFactor = 1f;
					break;
				case AspectMode.AdjustY:
					viewportXFactor = 1f;
					viewportYFactor = 1f;

					camXFactor = 1f;
					camYFactor = factorDivision;
					break;
				// Leaves the camera view whole and shrinks the viewport instead: with a ratio of
				// 1.333, the height factor is 0.75, so an 800 by 600 viewport is drawn 450 pixels
				// tall.
				case AspectMode.Letterbox:
					if (factorDivision > 1f)
					{
						viewportXFactor = 1f;
						viewportYFactor = 1f / factorDivision;
					}
					else
					{
						viewportXFactor = factorDivision;
						viewportYFactor = 1f;
					}
					camXFactor = 1f;
					camYFactor = 1f;
					break;
				default:
					throw new NotSupportedException(string.Format("AspectMode '{0}' is not supported.", mode));
			}
		}

		/// <summary>
		/// Recomputes the viewport rect, camera rect and world-to-viewport matrix when stale. Each
		/// recompute clears the flags of the three derived matrices so they are rebuilt from the
		/// new values.
		/// </summary>
		private void UpdateCachedValues()
		{
			// A render size change counts as stale even when Region is set, so a null Region
			// follows resizes of the render target.
			if (App.Graphics.CurrentRenderSize != _lastRenderSize)
			{
				_hasCachedValues = false;
				_lastRenderSize = App.Graphics.CurrentRenderSize;
			}

			if (!_hasCachedValues)
			{
				// The base rect goes into GetXYFactors before it is letterboxed, so the factors
				// come from the full region, not the shrunken one.
				_cachedViewportRect = GetBaseViewportRect();
				GetXYFactors(Camera.LensSize, _cachedViewportRect, AspectMode,
					out var camXFactor, out var camYFactor, out var viewportXFactor, out var viewportYFactor);
				_cachedCameraRect = GetCameraRect(camXFactor, camYFactor);
				_cachedViewportRect = _cachedViewportRect.Inflate((int)(_cachedViewportRect.Width * (viewportXFactor - 1.0f) * 0.5f),
					(int)(_cachedViewportRect.Height * (viewportYFactor - 1.0f) * 0.5f));

				// Combines the camera transform with a scale by 1 / factor, so camera-space points
				// at plus or minus the factors (the camera rect's corners) land at plus or minus
				// one; the negative Y term flips the Y axis.
				_cachedViewportTransform = Matrix.Scaling(1.0f / camXFactor, -1.0f / camYFactor) * Camera.CameraTransform;

				_hasCachedValues = true;
				_hasCachedInverseViewportTransform = false;
				_hasCachedScreenTransform = false;
				_hasCachedInverseScreenTransform = false;
			}
		}

		/// <summary>
		/// Inverts the viewport matrix at most once per recompute of the cached values.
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

		/// <summary>
		/// Builds the world-to-pixel matrix from the letterboxed viewport rect.
		/// </summary>
		private void UpdateCachedScreenTransform()
		{
			UpdateCachedValues();
			if (!_hasCachedScreenTransform)
			{
				var viewportRect = GetViewportRect();

				// Read from the right: viewport space, Y flipped, shifted by one so the range
				// starts at zero, scaled by half the rect size and moved to the rect's origin. For
				// an 800 by 600 rect at (100, 50), a point at (1, 1) after the flip becomes (2,
				// 2), then (800, 600), then (900, 650).
				_cachedScreenTransform =
					Matrix.Translation(viewportRect.X, viewportRect.Y) *
					Matrix.Scaling(viewportRect.Width / 2f, viewportRect.Height / 2f) *
					Matrix.Translation(1f, 1f) *
					Matrix.YFlip *
					_cachedViewportTransform;

				_hasCachedScreenTransform = true;
				// A new screen matrix invalidates its inverse.
				_hasCachedInverseScreenTransform = false;
			}
		}

		/// <summary>
		/// Builds the screen matrix first if needed, then inverts it; Input and every
		/// screen-to-world conversion go through here.
		/// </summary>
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
		/// Only the base flag is cleared; the derived matrices are invalidated when
		/// UpdateCachedValues next recomputes.
		/// </summary>
		private void OnCameraTransformChanged(object sender, EventArgs e)
		{
			_hasCachedValues = false;
		}
	}
}
