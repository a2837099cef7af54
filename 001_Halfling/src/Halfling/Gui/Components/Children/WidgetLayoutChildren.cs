/*
 * Hands the placement of children to a pluggable ILayoutAlgorithm, and falls back to the base
 * WidgetChildren behaviour for contents bounds and desired size when no algorithm is set.
 * SetNeedsLayout is called for client size changes, child additions and removals, order changes,
 * rect changes and shown or hidden children, but only while an algorithm is present. It schedules
 * one OnLayout pass, which passes the enabled children to the algorithm and then invalidates
 * desired width, desired height and contents bounds. A change in a child's desired size
 * invalidates this widget's desired size only on the axes where that child auto-sizes.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui.Components.Children
{
    public class WidgetLayoutChildren<TChild> : WidgetChildren<TChild>
        where TChild : Widget
    {
        /// <summary>
        /// Setting null schedules nothing and leaves the children where they are, and a pass
        /// already pending then only clears its flag. Setting a different non-null algorithm
        /// requests a layout.
        /// </summary>
        public ILayoutAlgorithm LayoutAlgorithm
        {
            get { return p_layoutAlgorithm; }
            set
            {
                if (value != p_layoutAlgorithm)
                {
                    p_layoutAlgorithm = value;
                    if (p_layoutAlgorithm != null)
                    {
                        SetNeedsLayout();
                    }
                }
            }
        }
        /// <summary>
        /// Spacing passed to the algorithm on each pass. How it is applied is up to the algorithm.
        /// </summary>
        public Vector2D WidgetPadding
        {
            get { return p_widgetPadding; }
            set
            {
                if (value != p_widgetPadding)
                {
                    p_widgetPadding = value;
                    if (LayoutAlgorithm != null)
                    {
                        SetNeedsLayout();
                    }
                }
            }
        }

        /// <summary>
        /// True from the moment OnLayout is scheduled until that pass runs, so repeated requests
        /// schedule it only once.
        /// </summary>
        private bool _needsLayout;
        private ILayoutAlgorithm p_layoutAlgorithm;
        private Vector2D p_widgetPadding;

        public WidgetLayoutChildren(IRectProvider rectProvider) : base(rectProvider)
        {
            ClientScreenRectSizeChanged += OnClientSizeChanged;
            ChildAdded += OnChildAdded;
            ChildRemoved += OnChildRemoved;
            ChildOrderChanged += OnChildOrderChanged;
        }

        /// <summary>
        /// Copies through the setters, so a layout follows only when a copied value differs and an
        /// algorithm is set. The source collection may hold a different child type.
        /// </summary>
        public void CopySettingsFrom<T>(WidgetLayoutChildren<T> other) where T : Widget
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            base.CopySettingsFrom(other);

            LayoutAlgorithm = other.LayoutAlgorithm;
            WidgetPadding = other.WidgetPadding;
        }

        /// <summary>
        /// With no algorithm, no child's auto width or height is suppressed. Otherwise the
        /// algorithm decides for each widget.
        /// </summary>
        protected override bool SuppressChildAutoWidth(Widget widget)
        {
            return LayoutAlgorithm?.ShouldSuppressAutoWidth(widget) ?? false;
        }
        protected override bool SuppressChildAutoHeight(Widget widget)
        {
            return LayoutAlgorithm?.ShouldSuppressAutoHeight(widget) ?? false;
        }


        private void OnClientSizeChanged(object sender, RectEventArgs e)
        {
            if (LayoutAlgorithm != null)
            {
                SetNeedsLayout();
            }
        }
        /// <summary>
        /// Besides the layout triggers, this listens to each child's auto-size controller for
        /// desired-size changes. OnChildRemoved removes exactly these handlers.
        /// </summary>
        private void OnChildAdded(object sender, ChildEventArgs<TChild> e)
        {
            var child = e.Child;
            child.ScreenRectChanged += OnChildScreenRectChanged;
            child.RenderingEnabled += OnChildRenderingEnabledOrDisabled;
            child.RenderingDisabled += OnChildRenderingEnabledOrDisabled;

            child.AutoSize.DesiredScreenWidthPotentiallyChanged += OnChildDesiredWidthPotentiallyChanged;
            child.AutoSize.DesiredScreenHeightPotentiallyChanged += OnChildDesiredHeightPotentiallyChanged;

            if (LayoutAlgorithm != null)
            {
                SetNeedsLayout();
            }
        }
        private void OnChildRemoved(object sender, ChildEventArgs<TChild> e)
        {
            var child = e.Child;
            child.ScreenRectChanged -= OnChildScreenRectChanged;
            child.RenderingEnabled -= OnChildRenderingEnabledOrDisabled;
            child.RenderingDisabled -= OnChildRenderingEnabledOrDisabled;

            child.AutoSize.DesiredScreenWidthPotentiallyChanged -= OnChildDesiredWidthPotentiallyChanged;
            child.AutoSize.DesiredScreenHeightPotentiallyChanged -= OnChildDesiredHeightPotentiallyChanged;

            if (LayoutAlgorithm != null)
            {
                SetNeedsLayout();
            }
        }
        private void OnChildScreenRectChanged(object sender, RectEventArgs e)
        {
            if (LayoutAlgorithm != null)
            {
                SetNeedsLayout();
            }
        }
        private void OnChildRenderingEnabledOrDisabled(object sender, EventArgs e)
        {
            if (LayoutAlgorithm != null)
            {
                SetNeedsLayout();
            }
        }
        private void OnChildOrderChanged(object sender, EventArgs e)
        {
            if (LayoutAlgorithm != null)
            {
                SetNeedsLayout();
            }
        }

        /// <summary>
        /// The sender is taken to be the child's auto-size controller subscribed in OnChildAdded. A
        /// child that does not auto-size on this axis cannot change this widget's desired width, so
        /// only auto-sizing children invalidate it. That goes through the base method, since the
        /// override below is empty.
        /// </summary>
        private void OnChildDesiredWidthPotentiallyChanged(object sender, EventArgs e)
        {
            var autoSize = (WidgetAutoSizeController)sender;
            if (autoSize.AutoWidthMode != AutoSizeMode.None)
            {
                base.InvalidateDesiredWidth();
            }
        }
        private void OnChildDesiredHeightPotentiallyChanged(object sender, EventArgs e)
        {
            var autoSize = (WidgetAutoSizeController)sender;
            if (autoSize.AutoHeightMode != AutoSizeMode.None)
            {
                base.InvalidateDesiredHeight();
            }
        }

        private void SetNeedsLayout()
        {
            if (!_needsLayout)
            {
                _needsLayout = true;
                AddOneTimePreGuiInputOrDrawCallback(OnLayout, true, 200);
            }
        }
        /// <summary>
        /// Lays the children out in a rect that starts at the origin and has the client's size.
        /// Only children with rendering enabled are passed in.
        /// </summary>
        private void OnLayout()
        {
            if (!_needsLayout)
            {
                return;
            }

            if (LayoutAlgorithm != null)
            {
                LayoutAlgorithm.DoLayout(GetChildrenForLayout(), new Rect(Vector2D.Zero, OffsetClientScreenRect.Size), WidgetPadding);
                _needsLayout = false;

                // The order these are called in matters; it's possible the InvalidateDesiredWidth makes a
                // child widget's AutoSize no longer associated with us because its screen rect was changed from its
                // default DesiredScreenRect.
                base.InvalidateDesiredWidth();
                base.InvalidateDesiredHeight();
                base.InvalidateContentsBounds();

                return;
            }

            // With no algorithm, the pending pass is dropped and the children are left untouched.
            _needsLayout = false;
        }
        /// <summary>
        /// Lazy: each child is checked for rendering while the algorithm enumerates, in collection
        /// order.
        /// </summary>
        private IEnumerable<Widget> GetChildrenForLayout()
        {
            foreach (var child in this)
            {
                if (child.IsRenderingEnabled)
                {
                    yield return child;
                }
            }
        }



        /// <summary>
        /// Empty, so desired size is invalidated only after a layout pass or when an auto-sizing
        /// child's desired size changes.
        /// </summary>
        protected override void InvalidateDesiredWidth()
        {
        }
        protected override void InvalidateDesiredHeight()
        {
        }
        /// <summary>
        /// With an algorithm, contents bounds are invalidated only after OnLayout. Without one, the
        /// base behaviour applies.
        /// </summary>
        protected override void InvalidateContentsBounds()
        {
            if (LayoutAlgorithm == null) base.InvalidateContentsBounds();
        }
        /// <summary>
        /// Returns the size of the union of the enabled children's desired rects plus clip and
        /// border padding. Children without a desired rect are skipped, and if there are none the
        /// result is just the padding. Example: desired rects at x 0 with width 50 and at x 60 with
        /// width 30 union to width 90, so the desired width is 90 plus the horizontal paddings. Any
        /// space left of the union is not counted.
        /// </summary>
        protected override Vector2D CalculateDesiredSizes()
        {
            if (LayoutAlgorithm == null)
            {
                return base.CalculateDesiredSizes();
            }

            Rect? desiredUnion = null;
            foreach (var child in this)
            {
                if (!child.IsRenderingEnabled)
                {
                    continue;
                }

                var desiredRect = GetChildDesiredRect(child);
                if (desiredRect == null) continue;
                if (desiredUnion == null)
                {
                    desiredUnion = desiredRect;
                }
                else
                {
                    desiredUnion = desiredUnion.Value.Union(desiredRect.Value);
                }
            }

            // Add the padding to the sizes...
            var width = desiredUnion != null ? desiredUnion.Value.Width : 0.0f;
            var height = desiredUnion != null ? desiredUnion.Value.Height : 0.0f;
            return new Vector2D(width + ClipPadding.Left + ClipPadding.Right + BorderPadding.Left + BorderPadding.Right,
                                height + ClipPadding.Top + ClipPadding.Bottom + BorderPadding.Top + BorderPadding.Bottom);
        }
    }
}
