namespace Halfling.Gui.Components.Graphics
{
    using System;
    using System.Linq;
    using Halfling.Graphics.RenderTrees;
    using Halfling.Gui;
    using Halfling.Gui.Components;
    using Halfling.Serialization.Generic;
    using Halfling.Graphics;
    using Halfling.Geometry;
    using Halfling.Serialization;
    using Halfling.Events;
    using Halfling.Input;
    using Halfling.Gui.Components.AutoSizing;
    using Halfling.Gui.Components.Rects;

    /// <summary>
    /// WidgetComponent that renders a render callback (e.g., gets supplied with
    /// GraphicsManager).
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class WidgetDelegatedRenderer : WidgetComponent
    {
        #region Private Fields

        RenderCallback p_renderCallback;
        IRectProvider p_rectProvider;
        DelegatedRenderNode _delegatedRenderNode;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new WidgetDelegatedRenderer that renders from the specified delegate within
        /// the rect specified by the given IRectProvider. Cannot be null.
        /// </summary>
        /// <param name="renderCallback"></param>
        /// <param name="rectProvider">Cannot be null.</param>
        public WidgetDelegatedRenderer(RenderCallback renderCallback, IRectProvider rectProvider)
        {
            if (rectProvider == null) throw new ArgumentNullException("rectProvider");

            _delegatedRenderNode = new DelegatedRenderNode(null);

            _renderNode.Add(_delegatedRenderNode);

            this.RenderCallback = renderCallback;
            this.RectProvider = rectProvider;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The callback that controls how this component renders. Call data is provided
        /// by a RenderCacheNode as the node renders.
        /// </summary>
        [Serialize(Optional = true)]
        public RenderCallback RenderCallback
        {
            get
            {
                return p_renderCallback;
            }
            set
            {
                if (value != p_renderCallback)
                {
                    p_renderCallback = value;
                    if (p_renderCallback != null)
                        _delegatedRenderNode.Callback = OnRenderCallback;
                    else
                        _delegatedRenderNode.Callback = null;
                }
            }
        }

        /// <summary>
        /// The rect of the widget.
        /// </summary>
        public IRectProvider RectProvider
        {
            get
            {
                return p_rectProvider;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                if (value != p_rectProvider)
                {
                    Rect? oldRect = null;

                    if (p_rectProvider != null)
                    {
                        if (IsActive)
                        {
                            WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_rectProvider, "ScreenRectChanged", OnScreenRectOrUIScaleChanged, false);

                            oldRect = p_rectProvider.ScreenRect;
                        }
                    }

                    p_rectProvider = value;

                    if (IsActive)
                    {
                        WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, "ScreenRectChanged", OnScreenRectOrUIScaleChanged, false);

                        Rect newRect = p_rectProvider.ScreenRect;
                        if (!oldRect.Equals(newRect))
                            OnScreenRectOrUIScaleChanged(p_rectProvider, new RectEventArgs(newRect, oldRect));
                    }
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <inheritdoc/>
        protected override void OnComponentActivated()
        {
            WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(RectProvider, "ScreenRectChanged", OnScreenRectOrUIScaleChanged, false);
            OnScreenRectOrUIScaleChanged(null, null);
        }

        /// <inheritdoc/>
        protected override void OnComponentDeactivated()
        {
            WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(RectProvider, "ScreenRectChanged", OnScreenRectOrUIScaleChanged, false);
        }

        /// <inheritdoc/>
        protected internal override void OnUIScaleChanged(float newScale)
        {
            OnScreenRectOrUIScaleChanged(null, null);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the bounds of the inner render node to the current screen rect.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnScreenRectOrUIScaleChanged(object sender, EventArgs e)
        {
            Rect rect = RectProvider.ScreenRect;
            _delegatedRenderNode.Bounds = rect;
        }

        /// <summary>
        /// Callback for rendering the contents of the inner render node.
        /// </summary>
        /// <param name="gfx"></param>
        /// <param name="vertexColorScale"></param>
        void OnRenderCallback(GraphicsManager gfx, Color vertexColorScale)
        {
            Rect rect = RectProvider.ScreenRect;
            IntRect irect = (IntRect)Root.TransformToPixels(rect);
            RenderCallback.Invoke(gfx, irect, rect, vertexColorScale);
        }

        #endregion
    }
}
