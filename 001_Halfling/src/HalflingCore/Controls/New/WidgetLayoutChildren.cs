/*
 * Lays out children through an optional ILayoutAlgorithm. With no algorithm, children keep their
 * rects and base sizing and invalidation apply unchanged. Child and client events schedule a
 * single deferred OnLayout through SetNeedsLayout, but only while an algorithm is set. OnLayout
 * hands the active children that are not ignored, a client rect at origin zero and WidgetPadding
 * to the algorithm. Desired size then comes from the bounds of the children's desired rects, and
 * each child's auto-size events invalidate it.
 */
using Halfling.Gui.Components.Rects;
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Children
{
    /// <summary>
    /// Stores childen widgets with <see cref="ILayoutAlgorithm"/> functionality.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetLayoutChildren<TChild> : WidgetChildren<TChild>
        where TChild : Widget
    {
        #region Public properties

        /// <summary>
        /// The <see cref="ILayoutAlgorithm"/> to use to layout child widgets. Can be <c>null</c>.
        /// </summary>
        public ILayoutAlgorithm LayoutAlgorithm
        {
            get { return p_layoutAlgorithm; }
            set
            {
                // The reference comparison reacts only to a different instance. Setting the
                // algorithm to null schedules nothing, and children keep the rects they were last
                // given.
                if(!ReferenceEquals(value, p_layoutAlgorithm))
                {
                    p_layoutAlgorithm = value;
                    if (p_layoutAlgorithm != null)
                        SetNeedsLayout();
                }
            }
        }

        /// <summary>
        /// <see cref="LayoutAlgorithm"/> widget padding.
        /// </summary>
        [Serialize(Optional = true)]
        public Vector2D WidgetPadding
        {
            get { return p_widgetPadding; }
            set
            {
                if (!value.Equals(p_widgetPadding))
                {
                    p_widgetPadding = value;
                    // Without an algorithm the padding is only stored; it takes effect at the next
                    // layout once an algorithm is set.
                    if (LayoutAlgorithm != null)
                        SetNeedsLayout();
                }
            }
        }

        #endregion

        #region Construction / Destruction

        public WidgetLayoutChildren(IRectProvider rectProvider)
            : base(rectProvider)
        {
            ClientScreenRectSizeChanged += OnClientSizeChanged;

            ChildAdded += OnChildAdded;
            ChildRemoved += OnChildRemoved;

            ChildOrderChanged += OnChildForcedLayout;
        }

        #endregion

        #region Public methods

        public void CopySettingsFrom<T>(WidgetLayoutChildren<T> other)
            where T : Widget
        {
            if (other == null) throw new ArgumentNullException("other");

            base.CopySettingsFrom(other);
            LayoutAlgorithm = other.LayoutAlgorithm;
            WidgetPadding = other.WidgetPadding;
        }

        protected override bool SuppressChildAutoWidth(Widget widget)
        {
            // Suppression is left entirely to the algorithm; with none set, no child has its auto
            // width suppressed.
            return LayoutAlgorithm?.ShouldSuppressAutoWidth(widget) ?? false;
        }

        protected override bool SuppressChildAutoHeight(Widget widget)
        {
            return LayoutAlgorithm?.ShouldSuppressAutoHeight(widget) ?? false;
        }

        #endregion

        #region Private methods

        private void OnClientSizeChanged(object sender, RectEventArgs e)
        {
            if (LayoutAlgorithm != null)
            {
                var oldSize = e.OldRect?.Size;
                var newSize = e.NewRect?.Size;

                if (IsSignificantChange(oldSize, newSize))
                    SetNeedsLayout();
            }
        }

        private void OnChildAdded(object sender, ChildEventArgs<TChild> e)
        {
            var child = e.Child;
            child.LocalRectChanged += OnChildLocalRectChanged;

            child.SelfActivated += OnChildForcedLayout;
            child.SelfDeactivated += OnChildForcedLayout;

            child.IgnoreInLayoutChanged += OnChildForcedLayout;

            // These auto-size handlers let the container's desired size follow its children's
            // desired sizes. OnChildRemoved unsubscribes each of them along with the other
            // handlers.
            child.AutoSize.DesiredScreenWidthPotentiallyChanged += OnChildDesiredWidthPotentiallyChanged;
            child.AutoSize.DesiredScreenHeightPotentiallyChanged += OnChildDesiredHeightPotentiallyChanged;

            if (LayoutAlgorithm != null)
                SetNeedsLayout();
        }

        private void OnChildRemoved(object sender, ChildEventArgs<TChild> e)
        {
            var child = e.Child;
            child.LocalRectChanged -= OnChildLocalRectChanged;

            child.SelfActivated -= OnChildForcedLayout;
            child.SelfDeactivated -= OnChildForcedLayout;

            child.IgnoreInLayoutChanged -= OnChildForcedLayout;

            child.AutoSize.DesiredScreenWidthPotentiallyChanged -= OnChildDesiredWidthPotentiallyChanged;
            child.AutoSize.DesiredScreenHeightPotentiallyChanged -= OnChildDesiredHeightPotentiallyChanged;

            if (LayoutAlgorithm != null)
                SetNeedsLayout();
        }

        private void OnChildLocalRectChanged(object sender, RectEventArgs e)
        {
            if (LayoutAlgorithm != null)
            {
                if (IsSignificantChange(e.OldRect, e.NewRect))
                    SetNeedsLayout();
            }
        }

        // All 'forced' layout everything events can (and will) use this
        private void OnChildForcedLayout(object sender, EventArgs e)
        {
            if (LayoutAlgorithm != null)
                SetNeedsLayout();
        }

        private void OnChildDesiredWidthPotentiallyChanged(object sender, EventArgs e)
        {
            // The cast expects the event to be raised by a WidgetAutoSizeController; any other
            // sender throws InvalidCastException. Only a child with auto width invalidates, and
            // the base method is called because the override would drop the request while an
            // algorithm is set and this object is active.
            var autosize = (WidgetAutoSizeController) sender;
            if(autosize.AutoWidthMode != WidgetAutoSizeMode.None)
                base.InvalidateDesiredWidth();
        }
    
        private void OnChildDesiredHeightPotentiallyChanged(object sender, EventArgs e)
        {
            // The same cast and rule apply for height: only a child with auto height invalidates,
            // and the base method is called directly.
            var autosize = (WidgetAutoSizeController)sender;
            if (autosize.AutoHeightMode != WidgetAutoSizeMode.None)
                base.InvalidateDesiredHeight();
        }

        #endregion

        private void SetNeedsLayout()
        {
            if (!_needsLayout)
            {
                _needsLayout = true;
                // The callback is queued once per pending layout, with the same options as the
                // docked container.
                AddOneTimePreGuiInputOrDrawCallback(OnLayout, suppressIfRemoved: true, order: 200);
            }
        }

        private void OnLayout()
        {
            if (!_needsLayout) return;

            if (LayoutAlgorithm != null)
            {
                var clientRect = new Rect(Vector2D.Zero, ClientScreenRect.Size);
                // GetChildrenForLayout is a lazy iterator, so each child's active and ignore state
                // is read as the algorithm enumerates it.
                LayoutAlgorithm.DoLayout(GetChildrenForLayout(), clientRect, WidgetPadding);
                _needsLayout = false;

                base.InvalidateDesiredWidth();
                base.InvalidateDesiredHeight();
                base.InvalidateContentsBounds();
            }
            else
            {
                // The flag is cleared even with no algorithm, so that setting one later can
                // schedule a new pass.
                _needsLayout = false;
            }
        }

        private IEnumerable<Widget> GetChildrenForLayout()
        {
            foreach (var child in this)
            {
                if (child.SelfActive && !child.IgnoreInLayout)
                    yield return child;
            }
        }

        protected override void InvalidateDesiredWidth()
        {
            // Once an algorithm is set and this object is active, invalidation comes only from
            // OnLayout and the child auto-size handlers.
            if ((LayoutAlgorithm == null) || !SelfActive)
                base.InvalidateDesiredWidth();
        }

        protected override void InvalidateDesiredHeight()
        {
            if ((LayoutAlgorithm == null) || !SelfActive)
                base.InvalidateDesiredHeight();
        }

        protected override void InvalidateContentsBounds()
        {
            if (LayoutAlgorithm == null)
                base.InvalidateContentsBounds();
        }

        protected override Vector2D CalculateDesiredSizes()
        {
            if (LayoutAlgorithm == null)
            {
                // No layout algorithm, then just do regular default calculation
                return base.CalculateDesiredSizes();
            }

            // Have layout algorithm, then get maximum child rect bounds (using desired sizes).
            // Just because there is a layout algorithm doesn't mean that it won't choose to use
            // the child widget desired sizing. 
            Rect? maximumChildRect = null;

            // This check uses IsActive, whereas layout filters on SelfActive. Children with no
            // desired rect are skipped, and zero children give a size of just the paddings.
            foreach (var child in this)
            {
                if (child.IsActive)
                {
                    Rect? childDesiredRect = GetChildDesiredRect(child);
                    if (childDesiredRect != null)
                    {
                        if (maximumChildRect == null)
                            maximumChildRect = childDesiredRect;
                        else
                            maximumChildRect = Rect.BoundRects(maximumChildRect.Value, childDesiredRect.Value);
                    }
                }
            }

            // Only the bounding width and height count, not their offset; desired rects spanning
            // 10..60 and 70..100 bound to 10..100, a width of 90.
            var maximumChildRectWidth = maximumChildRect?.Width ?? 0;
            var maximumChildRectHeight = maximumChildRect?.Height ?? 0;

            return new Vector2D(maximumChildRectWidth + ClipPadding.Left + ClipPadding.Right + BorderPadding.Left + BorderPadding.Right,
                                maximumChildRectHeight + ClipPadding.Top + ClipPadding.Bottom + BorderPadding.Top + BorderPadding.Bottom);
        }
    }
}
