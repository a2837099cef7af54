/*
 * Supplies the shared plumbing for a render element: change events raised through guarded helpers,
 * a nullable Bounds that announces only real changes, and cloning routed through one abstract
 * hook. An element also poses as a render element collection holding just itself, so code that
 * walks collections can treat a lone element the same way.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Graphics.Static
{
    using Geometry;
    #region BaseRenderElement

    // Base class that helps implement IRenderElement
    public abstract class BaseRenderElement : IRenderElement
    {
        #region Private Fields

        /// <summary>
        /// Stays null until a subclass assigns Bounds.
        /// </summary>
        private Rect? _bounds = null;

        #endregion

        #region Public Events

        public event EventHandler<EventArgs> RenderStateChanged;
        public event EventHandler<EventArgs> BoundsChanged;
        public event EventHandler<EventArgs> GeometryChanged;

        #endregion

        #region Protected Methods

        protected void InvokeRenderStateChanged()
        {
            if (RenderStateChanged != null)
            { RenderStateChanged(this, EventArgs.Empty); }
        }

        #endregion

        #region Private Methods

        private void InvokeBoundsChanged()
        {
            if (BoundsChanged != null)
            { BoundsChanged(this, EventArgs.Empty); }
        }

        protected void InvokeGeometryChanged()
        {
            if (GeometryChanged != null)
            { GeometryChanged(this, EventArgs.Empty); }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The protected setter raises BoundsChanged only when the new value differs, so assigning
        /// the same rectangle, or null over null, is silent.
        /// </summary>
        public Rect? Bounds
        {
            get { return _bounds; }
            protected set
            {
                if (value != _bounds)
                {
                    _bounds = value;
                    InvokeBoundsChanged();
                }
            }
        }

        #endregion

        #region Public Methods

        public abstract void Draw(Renderer ren);

        public abstract IStaticRenderBatch CreateStaticRenderBatch(Renderer ren);

        #endregion

        #region Explicit Interface Behavior

        /// <summary>
        /// A single element's contents never change, so handlers added here are discarded and these
        /// events never fire.
        /// </summary>
        event Action<IRenderElement> IRenderElementCollection.RenderElementAdded
        {
            add { }
            remove { }
        }

        event Action<IRenderElement> IRenderElementCollection.RenderElementRemoved
        {
            add { }
            remove { }
        }

        IEnumerable<IRenderElement> IRenderElementCollection.GetRenderElements()
        {
            yield return this;
        }

        #endregion

        /// <summary>
        /// Every Clone entry point below, public or through either interface, returns whatever this
        /// hook builds.
        /// </summary>
        protected abstract BaseRenderElement GetClone();

        public BaseRenderElement Clone() { return GetClone(); }
        object ICloneable.Clone() { return GetClone(); }
        IRenderElementCollection ICloneable<IRenderElementCollection>.Clone()
        {
            return GetClone();
        }
    }

    #endregion
}
