/*
 * Extension methods on IQuickGui open layout containers: plain boxes, regions and two scrolling
 * variants. Each method behaves according to gui.Phase. During Declaration, each method declares
 * its widget type with the given modifiers and installs the layout algorithm on the widget's
 * Children. It then returns the popper from PushLayout for the widget's Children and
 * DockedChildren. During Output, the same widget type and modifiers are used to retrieve the
 * widget. Only the scroll variants act on the retrieved widget: they clamp both scroll bars and
 * copy any changed value back into the caller's ref offset. Any other phase throws
 * NotSupportedException.
 */
using Halfling.Geometry;
using Halfling.Gui.Components.Children;
using Halfling.Gui.DataBinding;
using Halfling.Typography;
using System;

namespace Halfling.Gui.Quick
{
    public static class LayoutWidgetExtensions
    {
        #region Layout
        /// <summary>
        /// LayoutBox and LayoutRegion share the LayoutBox&lt;Widget, Widget&gt; class and differ
        /// only in the widget type instance passed to DeclareWidget and TryRetrieveWidget.
        /// </summary>
        public static LayoutPopper LayoutBox(this IQuickGui gui, ILayoutAlgorithm layoutAlgorithm, params Gui.Quick.WidgetModifiers.IQuickWidgetModifier<LayoutBox<Widget, Widget>>[] modifiers)
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    {
                        // The Output branch looks the widget up with this same type instance and
                        // modifiers array.
                        LayoutBox<Widget, Widget> box = gui.DeclareWidget(WidgetTypes.LayoutBoxType.Instance, modifiers);
                        // The algorithm is set on every Declaration pass, so a caller may pass a
                        // different algorithm from one pass to the next.
                        box.Children.LayoutAlgorithm = layoutAlgorithm;

                        return gui.PushLayout(box.Children, box.DockedChildren);
                    }
                case QuickGuiPhase.Output:
                    {
                        LayoutBox<Widget, Widget> widget;
                        // Nothing is read from the retrieved box, so whether retrieval succeeds
                        // does not affect the result, which is always NoOp.
                        gui.TryRetrieveWidget(WidgetTypes.LayoutBoxType.Instance, out widget, modifiers);
                        return LayoutPopper.NoOp;
                    }
                default:
                    // Reached only for a QuickGuiPhase value other than Declaration or Output; the
                    // message names the enum and the value.
                    throw new NotSupportedException(String.Format("Unknown {0} '{1}'.", "QuickGuiPhase", gui.Phase));
            }
        }

        public static LayoutPopper LayoutRegion(this IQuickGui gui, ILayoutAlgorithm layoutAlgorithm, params Gui.Quick.WidgetModifiers.IQuickWidgetModifier<LayoutBox<Widget, Widget>>[] modifiers)
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    {
                        LayoutBox<Widget, Widget> box = gui.DeclareWidget(WidgetTypes.LayoutRegionType.Instance, modifiers);
                        box.Children.LayoutAlgorithm = layoutAlgorithm;

                        return gui.PushLayout(box.Children, box.DockedChildren);
                    }
                case QuickGuiPhase.Output:
                    {
                        LayoutBox<Widget, Widget> widget;
                        gui.TryRetrieveWidget(WidgetTypes.LayoutRegionType.Instance, out widget, modifiers);
                        return LayoutPopper.NoOp;
                    }
                default:
                    throw new NotSupportedException(String.Format("Unknown {0} '{1}'.", "QuickGuiPhase", gui.Phase));
            }
        }

        /// <summary>
        /// scrollOffset is read during Declaration to seed the scroll bars and written during
        /// Output. X maps to the horizontal bar and Y to the vertical bar.
        /// </summary>
        public static LayoutPopper ScrollBox(this IQuickGui gui, ILayoutAlgorithm layoutAlgorithm, ref Vector2D scrollOffset, params Gui.Quick.WidgetModifiers.IQuickWidgetModifier<ScrollBox<Widget>>[] modifiers)
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    {
                        ScrollBox<Widget> box = gui.DeclareWidget(WidgetTypes.ScrollBoxType.Instance, modifiers);
                        box.Children.LayoutAlgorithm = layoutAlgorithm;
                        // Seeding happens before PushLayout, so the bars hold the caller's offset
                        // while the children are being declared.
                        box.HorizontalScrollBar.Value = scrollOffset.X;
                        box.VerticalScrollBar.Value = scrollOffset.Y;

                        return gui.PushLayout(box.Children, box.DockedChildren);
                    }
                case QuickGuiPhase.Output:
                    {
                        ScrollBox<Widget> widget;
                        // If retrieval fails, scrollOffset keeps the value the caller passed in.
                        if (gui.TryRetrieveWidget(WidgetTypes.ScrollBoxType.Instance, out widget, modifiers))
                        {
                            // ClampValue runs before the comparison. If clamping alters the value
                            // seeded during Declaration, the caller's offset receives the adjusted
                            // value instead of keeping its own.
                            widget.HorizontalScrollBar.ClampValue();
                            if (widget.HorizontalScrollBar.Value != scrollOffset.X)
                            {
                                scrollOffset.X = widget.HorizontalScrollBar.Value;
                                // This is called once for each axis that changed. A change on both
                                // axes calls it twice, and an unchanged offset does not call it.
                                gui.InvalidateFutureRetrievals();
                            }

                            widget.VerticalScrollBar.ClampValue();
                            if (widget.VerticalScrollBar.Value != scrollOffset.Y)
                            {
                                scrollOffset.Y = widget.VerticalScrollBar.Value;
                                gui.InvalidateFutureRetrievals();
                            }
                        }
                        return LayoutPopper.NoOp;
                    }
                default:
                    throw new NotSupportedException(String.Format("Unknown {0} '{1}'.", "QuickGuiPhase", gui.Phase));
            }
        }

        /// <summary>
        /// ScrollRegion mirrors ScrollBox step for step but uses ScrollRegionType.Instance in both
        /// phases.
        /// </summary>
        public static LayoutPopper ScrollRegion(this IQuickGui gui, ILayoutAlgorithm layoutAlgorithm, ref Vector2D scrollOffset, params Gui.Quick.WidgetModifiers.IQuickWidgetModifier<ScrollBox<Widget>>[] modifiers)
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    {
                        ScrollBox<Widget> box = gui.DeclareWidget(WidgetTypes.ScrollRegionType.Instance, modifiers);
                        box.Children.LayoutAlgorithm = layoutAlgorithm;
                        box.HorizontalScrollBar.Value = scrollOffset.X;
                        box.VerticalScrollBar.Value = scrollOffset.Y;

                        return gui.PushLayout(box.Children, box.DockedChildren);
                    }
                case QuickGuiPhase.Output:
                    {
                        ScrollBox<Widget> widget;
                        if (gui.TryRetrieveWidget(WidgetTypes.ScrollRegionType.Instance, out widget, modifiers))
                        {
                            widget.HorizontalScrollBar.ClampValue();
                            if (widget.HorizontalScrollBar.Value != scrollOffset.X)
                            {
                                scrollOffset.X = widget.HorizontalScrollBar.Value;
                                gui.InvalidateFutureRetrievals();
                            }

                            widget.VerticalScrollBar.ClampValue();
                            if (widget.VerticalScrollBar.Value != scrollOffset.Y)
                            {
                                scrollOffset.Y = widget.VerticalScrollBar.Value;
                                gui.InvalidateFutureRetrievals();
                            }
                        }
                        return LayoutPopper.NoOp;
                    }
                default:
                    throw new NotSupportedException(String.Format("Unknown {0} '{1}'.", "QuickGuiPhase", gui.Phase));
            }
        }
        #endregion
    }
}
