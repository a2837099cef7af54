using System;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Rects;
using Halfling.Scene.Dim2;

namespace Halfling.Gui
{
	/// <summary>
	/// A widget component that draws a scene viewport in the screen rect of a rect provider (e.g. the widget), and
	/// passes the mouse on to the scene while the mouse is over the widget.
	/// </summary>
	public class WidgetSceneViewportController : WidgetComponent
	{
		#region Fields

		private readonly DelegatedRenderNode _viewportRenderNode;
		private IRectProvider p_rectProvider;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a controller that draws the viewport in the rect of the rect provider.
		/// </summary>
		/// <param name="viewport">The viewport to draw, or null for none yet.</param>
		/// <param name="rectProvider">The rect the viewport fills.</param>
		public WidgetSceneViewportController(Viewport viewport, IRectProvider rectProvider)
		{
			if (rectProvider == null)
				throw new ArgumentNullException(nameof(rectProvider));

			Viewport = viewport;
			p_rectProvider = rectProvider;
			_viewportRenderNode = new DelegatedRenderNode(OnDrawViewport);
			_renderNode.Add(_viewportRenderNode);
		}

		#endregion

		#region Properties

		/// <summary>Gets or sets the viewport drawn; null draws nothing.</summary>
		public Viewport Viewport { get; set; }

		/// <summary>Gets or sets the rect the viewport fills.</summary>
		public IRectProvider RectProvider
		{
			get { return p_rectProvider; }
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				p_rectProvider = value;
			}
		}

		/// <summary>Gets or sets whether the mouse over the widget is passed on to the scene.</summary>
		public bool ForwardInput { get; set; } = true;

		#endregion

		#region Methods

		protected internal override bool OnMouseEntered()
		{
			ProcessViewportInput();
			return false;
		}

		protected internal override bool OnMouseStayed()
		{
			ProcessViewportInput();
			return false;
		}

		private void ProcessViewportInput()
		{
			if (ForwardInput && Viewport != null && Viewport.Camera != null && Viewport.Camera.RootNode != null)
				Viewport.Input();
		}

		private void OnDrawViewport(GraphicsManager gfx, Color vertexColorScale)
		{
			if (Viewport == null || Viewport.Camera == null || Viewport.Camera.RootNode == null)
				return;

			// The GUI draws in UI units; the viewport's region is in pixels.
			Rect screenRect = p_rectProvider.ScreenRect;
			Viewport.Region = (IntRect)gfx.Transform.TransformRect(screenRect);
			Viewport.Draw();
		}

		#endregion
	}
}
