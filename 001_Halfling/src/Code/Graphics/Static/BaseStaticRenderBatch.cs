/*
 * Keeps an ordered list of elements of one type and mirrors every list edit into subclass geometry
 * hooks at the same index, so cached geometry stays aligned with the list. Each stored element's
 * GeometryChanged is subscribed on entry and unsubscribed on exit, and a change routes back to
 * OnUpdateGeometry for its index. Subclasses supply drawing, the batching test and the geometry
 * storage, and OnElementAdded and OnElementRemoved run after the geometry hook for each change.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Graphics.Static
{
    using Collections;

    // Base class that helps implement the IStaticRenderBatch<T> interface
    public abstract class BaseStaticRenderBatch<TElement> : ListBase<IRenderElement>, IStaticRenderBatch
        where TElement : IRenderElement
    {
        #region Public Properties

        public sealed override int Count { get { return _elements.Count; } }

        #endregion

        #region Protected Methods

        protected TElement Get(int index)
        { return _elements[index]; }

        protected virtual void OnElementAdded(TElement element) { }
        protected virtual void OnElementRemoved(TElement element) { }

        #endregion

        #region Private Methods

        /// <summary>
        /// Finds the sender by a linear scan; an element stored at several indices gets one
        /// OnUpdateGeometry per index.
        /// </summary>
        private void OnElementGeometryChanged(object sender, EventArgs e)
        {
            TElement elem = (TElement)sender;
            for (int i = 0; i < _elements.Count; i++)
            {
                // Found it
                if (object.Equals(_elements[i], elem))
                { OnUpdateGeometry(i, elem); }
            }
        }

        #endregion

        #region Public Methods

        public abstract void Draw(Renderer ren);

        public abstract bool CanBatch(IRenderElement element);

        /// <summary>
        /// Clear comes first so every element is unsubscribed and its geometry removed before the
        /// geometry store itself is released.
        /// </summary>
        public void Dispose()
        {
            Clear();
            DisposeGeometry();
        }

        #endregion

        #region Protected Abstract Methods

        protected abstract void OnInsertGeometry(int index, TElement element);
        protected abstract void OnUpdateGeometry(int index, TElement element);
        protected abstract void OnRemoveGeometry(int index);

        protected abstract void DisposeGeometry();

        #endregion

        #region List Operations

        private readonly List<TElement> _elements = new List<TElement>();

        #region List Operations
        
        public sealed override IRenderElement this[int index]
        {
            get { return _elements[index]; }
            // Null is rejected, and the cast throws for a non-TElement before anything changes; an
            // equal element is ignored entirely. Otherwise the handler moves from the old element
            // to the new one around the replacement, and the drop and pickup hooks run last.
            set
            {
                if (value == null)
                { throw new ArgumentNullException("value"); }
                TElement oldElement = _elements[index];
                TElement newElement = (TElement)value;
                // Any change we actually care about?
                if (!object.Equals(newElement, oldElement))
                {
                    oldElement.GeometryChanged -= OnElementGeometryChanged;
                    _elements[index] = newElement;
                    OnUpdateGeometry(index, newElement);
                    newElement.GeometryChanged += OnElementGeometryChanged;

                    // Drop/Pickup old element
                    OnElementRemoved(oldElement);
                    OnElementAdded(newElement);
                }
            }
        }
        
        public sealed override void Insert(int index, IRenderElement item)
        {
            if (item == null)
            { throw new ArgumentNullException("item"); }
            TElement newElement = (TElement)item;
            // The list and the geometry are inserted at the same index, keeping the two in step.
            _elements.Insert(index, newElement);
            OnInsertGeometry(index, newElement);
            item.GeometryChanged += OnElementGeometryChanged;

            // Pickup item
            OnElementAdded(newElement);
        }

        public sealed override void RemoveAt(int index)
        {
            // Remove from list and from geometry, unsubscribe from change event
            TElement oldElement = _elements[index];
            oldElement.GeometryChanged -= OnElementGeometryChanged;
            // The list entry is removed before OnRemoveGeometry, so the hook sees the list already
            // shortened.
            _elements.RemoveAt(index);
            OnRemoveGeometry(index);

            // Drop item
            OnElementRemoved(oldElement);
        }

        public sealed override void Clear()
        {
            // Runs backwards through RemoveAt so each removal takes the last index and nothing
            // shifts under the loop; with three elements the order is 2, 1, 0.
            for (int i = _elements.Count - 1; i >= 0; i--)
            { RemoveAt(i); }
        }
        #endregion

        #endregion

        public virtual bool BlocksAllPassThrough { get { return false; } }
    }
}
