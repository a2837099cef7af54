/*
 * Puts a DelegatedRenderNode into the component's render tree and forwards each render to a
 * RenderCallback, passing the current rectangle both in screen units and as a pixel IntRect. The
 * node's bounds are kept equal to the RectProvider's screen rect. While the component is active it
 * listens to ScreenRectChanged and to UI scale changes and recopies the rect. That listener is
 * removed on deactivation and moved over when the provider is replaced.
 */
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Components.Rects;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Serialization;
using System;

namespace Halfling.Gui.Components.Graphics
{
	/// <summary>
	/// WidgetComponent that adds a DelegatedRenderNode to the render tree, and triggers a render callback with the pixel rect of its screen rect.
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial class WidgetDelegatedRenderer : WidgetComponent
	{
		[Serialize(Optional = true)]
		public RenderCallback RenderCallback
		{
			get => p_renderCallback;
			set
			{
				if (value != p_renderCallback)
				{
					p_renderCallback = value;
					// The node is given OnRenderCallback only while a RenderCallback is set;
					// setting RenderCallback to null clears the node's callback instead.
					if (p_renderCallback != null)
						_delegatedRenderNode.Callback = OnRenderCallback;
					else
						_delegatedRenderNode.Callback = null;
				}
			}
		}

		public IRectProvider RectProvider
		{
			get => p_rectProvider;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				if (value != p_rectProvider)
				{
					Rect? oldRect = null;
					// Only an active component holds a subscription, so an inactive one has
					// nothing to detach and does not record the old rect.
					if (p_rectProvider != null && this.IsActive)
					{
						this.UnregisterOnScreenRectOrUIScaleChanged();
						oldRect = p_rectProvider.ScreenRect;
					}
					p_rectProvider = value;
					if (this.IsActive)
					{
						this.RegisterOnScreenRectOrUIScaleChanged();
						Rect newRect = p_rectProvider.ScreenRect;
						// Bounds are updated only when the rect differs; while inactive,
						// OnComponentActivated reads the new provider instead.
						if (oldRect != newRect)
							this.OnScreenRectOrUIScaleChanged(p_rectProvider, new RectEventArgs(newRect, oldRect));
					}
				}
			}
		}

		/// <summary>
		/// Creates a WidgetDelegatedRenderer with the specified bounds and callback.
		/// </summary>
		public WidgetDelegatedRenderer(RenderCallback renderCallback, IRectProvider rectProvider)
		{
			if (rectProvider == null)
				throw new ArgumentNullException(nameof(rectProvider));
			// The node is created without a callback and added before the property setters run,
			// because both setters use _delegatedRenderNode.
			_delegatedRenderNode = new DelegatedRenderNode(callback: null);
			_renderNode.Add(_delegatedRenderNode);
			this.RenderCallback = renderCallback;
			this.RectProvider = rectProvider;
		}

		/// <summary>
		/// Inherited from WidgetComponent.
		/// </summary>
		protected override void OnComponentActivated()
		{
			this.RegisterOnScreenRectOrUIScaleChanged();
			// The null arguments are harmless because the handler ignores them and just rereads
			// the provider's rect.
			this.OnScreenRectOrUIScaleChanged(null, null);
		}

		/// <summary>
		/// Inherited from WidgetComponent.
		/// </summary>
		protected override void OnComponentDeactivated()
		{
			this.UnregisterOnScreenRectOrUIScaleChanged();
		}

		/// <summary>
		/// Inherited from WidgetComponent.
		/// </summary>
		internal protected override void OnUIScaleChanged(float newScale)
		{
			this.OnScreenRectOrUIScaleChanged(null, null);
		}

		private void OnScreenRectOrUIScaleChanged(object sender, EventArgs e)
		{
			var screenRect = this.RectProvider.ScreenRect;
			_delegatedRenderNode.Bounds = screenRect;
		}

		private void RegisterOnScreenRectOrUIScaleChanged()
		{
			// The wrapper is kept in a field so that the same delegate instance can be removed
			// later; the lambda tells WeakEventHandler how to detach it from the provider's
			// ScreenRectChanged.
			_onScreenRectOrUIScaleChanged = WeakEventHandler<RectEventArgs>.Create(OnScreenRectOrUIScaleChanged,
				e => this.RectProvider.ScreenRectChanged -= e);
			this.RectProvider.ScreenRectChanged += _onScreenRectOrUIScaleChanged;
		}

		private void UnregisterOnScreenRectOrUIScaleChanged()
		{
			this.RectProvider.ScreenRectChanged -= _onScreenRectOrUIScaleChanged;
			_onScreenRectOrUIScaleChanged = null;
		}

		private void OnRenderCallback(GraphicsManager gfx, Halfling.Graphics.Color vertexColorScale)
		{
			var screenRect = this.RectProvider.ScreenRect;
			// The pixel rect comes from the root's TransformToPixels on the screen rect, converted
			// by an explicit cast to IntRect; both forms go to the callback along with the vertex
			// color scale.
			IntRect renderToRect = (IntRect)this.Root.TransformToPixels(screenRect);
			this.RenderCallback(gfx, renderToRect, screenRect, vertexColorScale);
		}
	}
}
