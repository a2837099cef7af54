using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2 {

	// Viewport: settings and cached transforms (Viewport.cs)

	public partial class Viewport {

		// Construction

		/// <summary>Creates a viewport over the whole render target, with no camera yet.</summary>
		public Viewport() {
		}

		/// <summary>Creates a viewport over <paramref name="region"/> (null: the whole render target) that views through <paramref name="camera"/>.</summary>
		public Viewport(IntRect? region, Camera camera) {
			Region = region;
			Camera = camera;
		}

		// Properties

		/// <summary>Bit mask of the render layers this viewport draws (ANDed with the camera's mask).</summary>
		public uint RenderMask { get; set; } = uint.MaxValue;

		/// <summary>Color the viewport is cleared to before drawing, or null to leave the color buffer.</summary>
		public Color? ClearColor { get; set; } = Color.Black;

		/// <summary>Depth the viewport is cleared to before drawing, or null to leave the depth buffer.</summary>
		public float? ClearDepth { get; set; } = 1.0f;

		/// <summary>Stencil value the viewport is cleared to before drawing, or null to leave the stencil buffer.</summary>
		public byte? ClearStencil { get; set; } = 0;

		/// <summary>When true, the camera's lens is sized to the viewport's pixels times <see cref="PixelOrthographicFactor"/> before drawing and input.</summary>
		public bool ForcePixelOrthographicLens { get; set; }

		/// <summary>World units per viewport pixel when <see cref="ForcePixelOrthographicLens"/> is set.</summary>
		public float PixelOrthographicFactor { get; set; } = 1.0f;

		// Fields

		private IntRect? p_region;
		private Camera p_camera;
		private AspectMode p_aspectMode;

		private IntVector2D _lastRenderSize;
		private bool _hasCachedValues;
		private IntRect _cachedViewportRect;
		private Rect _cachedCameraRect;
		private Matrix _cachedViewportTransform;
		private bool _hasCachedInverseViewportTransform;
		private Matrix _cachedInverseViewportTransform;
		private bool _hasCachedScreenTransform;
		private Matrix _cachedScreenTransform;
		private bool _hasCachedInverseScreenTransform;
		private Matrix _cachedInverseScreenTransform;
	}
}
