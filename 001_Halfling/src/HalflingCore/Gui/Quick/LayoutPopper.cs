/*
 * Opens container widgets for the quick GUI and returns disposable handles that close them. In the
 * declaration phase each extension method declares a layout or scroll widget, sets its layout
 * algorithm and pushes its child collections onto the GUI, returning the popper the GUI hands back
 * so that disposing it, as at the end of a using block, pops that layout. In the output phase the
 * same methods retrieve the widget instead and return the shared no-op popper, so nothing is
 * popped. The scroll methods also carry a caller-owned scroll offset both ways: into the scroll
 * bars on declaration, back out on output.
 */
using Halfling.Gui.Components.Children;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Gui.Quick
{
    public partial class LayoutPopper : System.IDisposable
    {
        /// <summary>
        /// A null gui is accepted and turns every pop into a no-op, which is how NoOp is built.
        /// </summary>
        public LayoutPopper(IQuickGui quickGui)
        {
            _quickGui = quickGui;
        }

        /// <summary>
        /// Dispose also calls this, so calling PopLayout and then disposing the same popper
        /// forwards two pops to the GUI.
        /// </summary>
        public void PopLayout()
        {
            _quickGui?.PopLayout();
        }

        void System.IDisposable.Dispose()
        {
            PopLayout();
        }

        static LayoutPopper()
        {
            // A single shared instance with a null gui, returned by every output-phase call below
            // so that the caller's using block ends without popping anything.
            NoOp = new LayoutPopper(null);
        }
    }

    public partial struct ModifiersPopper : System.IDisposable
    {
        public ModifiersPopper(IQuickGui quickGui, int count)
        {
            _quickGui = quickGui;
            // The number of modifiers removed by one PopModifiers call.
            _count = count;
        }

        public void PopModifiers()
        {
            // A default ModifiersPopper has a null gui and pops nothing.
            _quickGui?.PopModifiers(_count);
        }

        void System.IDisposable.Dispose()
        {
            PopModifiers();                    
        }
    }

    public static class LayoutWidgetExtensions
    {
        public static LayoutPopper LayoutBox(
            this IQuickGui gui, 
            ILayoutAlgorithm layoutAlgorithm,
            params IQuickWidgetModifier<LayoutBox<Widget, Widget>>[] modifiers)
        {
            // The same call site runs once per phase, so each branch must pair with the matching
            // branch of the other phase.
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    var lBox = gui.DeclareWidget(WidgetTypes.LayoutBoxType.Instance, modifiers);
                    lBox.Children.LayoutAlgorithm = layoutAlgorithm;
                    // Both the ordinary children and the docked children are pushed, so widgets
                    // declared before the popper is disposed land in this box.
                    return gui.PushLayout(lBox.Children, lBox.DockedChildren);
                case QuickGuiPhase.Output:
                    // The retrieved widget is discarded; only the call is kept, matching the
                    // DeclareWidget call of the declaration phase.
                    gui.TryRetrieveWidget(WidgetTypes.LayoutBoxType.Instance, out LayoutBox<Widget, Widget> _, modifiers);

                    // Do nothing here, the widgets all get received and passed in through the begin layout function
                    return LayoutPopper.NoOp;
                default:
                    // Any phase other than Declaration or Output throws.
                    throw new System.NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }

           
        }

        /// <summary>
        /// Works like LayoutBox but declares the region widget type; the widget is still a
        /// LayoutBox with the same children.
        /// </summary>
        public static LayoutPopper LayoutRegion(
            this IQuickGui gui,
            ILayoutAlgorithm layoutAlgorithm,
            params IQuickWidgetModifier<LayoutBox<Widget, Widget>>[] modifiers)
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    var lBox = gui.DeclareWidget(WidgetTypes.LayoutRegionType.Instance, modifiers);
                    lBox.Children.LayoutAlgorithm = layoutAlgorithm;
                    return gui.PushLayout(lBox.Children, lBox.DockedChildren);
                case QuickGuiPhase.Output:
                    gui.TryRetrieveWidget(WidgetTypes.LayoutRegionType.Instance, out LayoutBox<Widget, Widget> _, modifiers);

                    // Do nothing here, the widgets all get received and passed in through the begin layout function
                    return LayoutPopper.NoOp;
                default:
                    throw new System.NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }


        }

        /// <summary>
        /// scrollOffset is passed by ref so the caller owns it across phases: read into the bars
        /// here, written back on output.
        /// </summary>
        public static LayoutPopper ScrollBox(
            this IQuickGui gui,
            ILayoutAlgorithm layoutAlgorithm,
            ref Geometry.Vector2D scrollOffset,
            params IQuickWidgetModifier<ScrollBox<Widget>>[] modifiers)
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    var sBox = gui.DeclareWidget(WidgetTypes.ScrollBoxType.Instance, modifiers);
                    sBox.Children.LayoutAlgorithm = layoutAlgorithm;
                    // Both axes are copied before the push, so the bars start from the caller's
                    // stored offset.
                    sBox.HorizontalScrollBar.Value = scrollOffset.X;
                    sBox.VerticalScrollBar.Value = scrollOffset.Y;
                    return gui.PushLayout(sBox.Children, sBox.DockedChildren);
                case QuickGuiPhase.Output:
                    if (gui.TryRetrieveWidget(WidgetTypes.ScrollBoxType.Instance, out ScrollBox<Widget> sBox2, modifiers))
                    {
                        // Each axis is clamped before comparing, so the caller only ever receives
                        // the clamped value; if the bar holds 300 while the caller held 500,
                        // scrollOffset.X becomes 300.
                        sBox2.HorizontalScrollBar.ClampValue();
                        // An exact comparison: any difference, however small, triggers the
                        // write-back.
                        if (!sBox2.HorizontalScrollBar.Value.Equals(scrollOffset.X))
                        {
                            scrollOffset.X = sBox2.HorizontalScrollBar.Value;
                            // Called once per changed axis, so it can run twice in one call.
                            gui.InvalidateFutureRetrievals();
                        }
                        sBox2.VerticalScrollBar.ClampValue();
                        if (!sBox2.VerticalScrollBar.Value.Equals(scrollOffset.Y))
                        {
                            scrollOffset.Y = sBox2.VerticalScrollBar.Value;
                            gui.InvalidateFutureRetrievals();
                        }
                    }

                    // Do nothing here, the widgets all get received and passed in through the begin layout function
                    return LayoutPopper.NoOp;
                default:
                    throw new System.NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }


        }

        /// <summary>
        /// Identical to ScrollBox except for the declared widget type.
        /// </summary>
        public static LayoutPopper ScrollRegion(
            this IQuickGui gui,
            ILayoutAlgorithm layoutAlgorithm,
            ref Geometry.Vector2D scrollOffset,
            params IQuickWidgetModifier<ScrollBox<Widget>>[] modifiers)
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    var sBox = gui.DeclareWidget(WidgetTypes.ScrollRegionType.Instance, modifiers);
                    sBox.Children.LayoutAlgorithm = layoutAlgorithm;
                    sBox.HorizontalScrollBar.Value = scrollOffset.X;
                    sBox.VerticalScrollBar.Value = scrollOffset.Y;
                    return gui.PushLayout(sBox.Children, sBox.DockedChildren);
                case QuickGuiPhase.Output:
                    if (gui.TryRetrieveWidget(WidgetTypes.ScrollRegionType.Instance, out ScrollBox<Widget> sBox2, modifiers))
                    {
                        sBox2.HorizontalScrollBar.ClampValue();
                        if (!sBox2.HorizontalScrollBar.Value.Equals(scrollOffset.X))
                        {
                            scrollOffset.X = sBox2.HorizontalScrollBar.Value;
                            gui.InvalidateFutureRetrievals();
                        }
                        sBox2.VerticalScrollBar.ClampValue();
                        if (!sBox2.VerticalScrollBar.Value.Equals(scrollOffset.Y))
                        {
                            scrollOffset.Y = sBox2.VerticalScrollBar.Value;
                            gui.InvalidateFutureRetrievals();
                        }
                    }

                    // Do nothing here, the widgets all get received and passed in through the begin layout function
                    return LayoutPopper.NoOp;
                default:
                    throw new System.NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }


        }
    }

    public partial class QuickVar<T>
    {
        public QuickVar(T value)
        {
            Value = value;
        }

        public static implicit operator T(QuickVar<T> qv)
        {
            // qv must not be null, since its Value is read directly.
            return qv.Value;
        }
    }
}
