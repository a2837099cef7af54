/*
 * Builds a scrollable layout container. The generic constructor creates two scroll bars docked as
 * children of the box, a corner widget docked inside the horizontal bar, a controller that ties
 * both bars to the child area's rect, and a wheel controller that drives the vertical bar.
 * Children are offset by the negated bar values, so raising a bar's value shifts the content left
 * or up. The corner widget is active only while both bars are, and it is updated from the bars'
 * activation events. The non-generic class adds a lazily built Default template that new instances
 * copy from.
 */
using System;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Scene;
using Halfling.Gui.Components.ScrollBars;
using Halfling.Gui.Components.Values;
using Halfling.Serialization;

namespace Halfling.Gui
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class ScrollBox : ScrollBox<Widget>
    {
        public static ScrollBox Default
        {
            get
            {
                // Built and cached on the first read. The setter replaces the template for later
                // parameterless constructors, and assigning null makes the next read build a fresh
                // one.
                if (p_default == null)
                {
                    // Null means nothing is copied, so construction never reads Default while it
                    // is still being built.
                    p_default = new ScrollBox(null);
                    p_default.CopySettingsFrom<Widget, Widget>(LayoutBox.Default);
                    p_default.HorizontalScrollBar.CopySettingsFrom(ScrollBar.DefaultHorizontal);
                    p_default.HorizontalScrollBar.DockMode = DockMode.Bottom;
                    p_default.HorizontalScrollBar.Paddle.RectController.PaddleSizeMode = PaddleSizeMode.DynamicValue;
                    p_default.HorizontalScrollBar.IncrementAmount = 32.0f;
                    p_default.HorizontalScrollBar.MinValue = 0.0f;
                    // Both bars start with an empty 0 to 0 range and a value of 0.
                    p_default.HorizontalScrollBar.MaxValue = 0.0f;
                    p_default.HorizontalScrollBar.Value = 0.0f;
                    p_default.VerticalScrollBar.CopySettingsFrom(ScrollBar.DefaultVertical);
                    p_default.VerticalScrollBar.DockMode = DockMode.Right;
                    p_default.VerticalScrollBar.Paddle.RectController.PaddleSizeMode = PaddleSizeMode.DynamicValue;
                    p_default.VerticalScrollBar.IncrementAmount = 32.0f;
                    p_default.VerticalScrollBar.MinValue = 0.0f;
                    p_default.VerticalScrollBar.MaxValue = 0.0f;
                    p_default.VerticalScrollBar.Value = 0.0f;
                    p_default.CornerWidget.CopySettingsFrom(StaticWidget.Default);
                    p_default.CornerWidget.DockMode = DockMode.Right;
                    // Copies the vertical bar's width once, at the moment Default is built, so the
                    // corner fills the square where the two bars meet.
                    p_default.CornerWidget.Width = p_default.VerticalScrollBar.Width;
                    p_default.CornerWidget.NineSlice.Flags = NineSliceFlags.Center;
                    p_default.ScrollWheelController.IncrementAmount = -48.0f;
                    p_default.ScrollWheelController.EnableSmoothScrolling = true;
                    p_default.ScrollWheelController.SmoothVelocityFraction = 20.0f;
                    p_default.ScrollWheelController.MinSmoothVelocity = 400.0f;
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        /// <summary>
        /// The argument's static type is ScrollBox, so this binds to the base ScrollBox(ScrollBox)
        /// overload, not the generic one.
        /// </summary>
        public ScrollBox(ScrollBox copySettingsFrom) : base(copySettingsFrom) { }
        public ScrollBox() : base(Default) { }
    }

    [ReflectiveSerialization(Explicit = true)]
    public partial class ScrollBox<TChild> : LayoutBox<TChild, Widget> where TChild : Widget 
    {
        /// <summary>
        /// Base gets null so LayoutBox copies nothing yet. Settings are applied last, once every
        /// component that CopySettingsFrom touches exists.
        /// </summary>
        public ScrollBox(ScrollBox<TChild> copySettingsFrom) : base(null)
        {
            HorizontalScrollBar = new ScrollBar(null);
            HorizontalScrollBar.Activated += OnScrollBarActivatedOrDeactivated;
            HorizontalScrollBar.Deactivated += OnScrollBarActivatedOrDeactivated;
            DockedChildren.Add(HorizontalScrollBar);

            VerticalScrollBar = new ScrollBar(null);
            VerticalScrollBar.Activated += OnScrollBarActivatedOrDeactivated;
            VerticalScrollBar.Deactivated += OnScrollBarActivatedOrDeactivated;
            DockedChildren.Add(VerticalScrollBar);

            CornerWidget = new StaticWidget(null);
            // The corner is docked into the horizontal bar rather than the box, so it is laid out
            // as part of that bar.
            HorizontalScrollBar.DockedChildren.Insert(0, CornerWidget);

            ScrollBarController = new WidgetScrollBarController(HorizontalScrollBar, VerticalScrollBar, Children, ((IWidgetParent)Children).RectProvider);
            Components.Add(ScrollBarController);

            // The offset is (-horizontal value, -vertical value). For example, a vertical value of
            // 100 gives a y offset of -100.
            Children.OffsetProvider = new TwoFloatProvider(new NegativeFloatProvider(HorizontalScrollBar), new NegativeFloatProvider(VerticalScrollBar));

            ScrollWheelController = new WidgetScrollWheelController(VerticalScrollBar);
            Components.Add(ScrollWheelController);

            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// The cast to the generic type selects the constructor above instead of this one, so the
        /// components are built without copying and the non-generic settings are applied
        /// afterwards.
        /// </summary>
        public ScrollBox(ScrollBox copySettingsFrom) : this((ScrollBox<TChild>)null)
        {
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// ScrollBox.Default is typed as the non-generic class, so this resolves to the overload
        /// above.
        /// </summary>
        public ScrollBox() : this(ScrollBox.Default) { }

        public void CopySettingsFrom<T>(ScrollBox<T> other) where T : Widget
        {
            // Unlike the constructors, which skip a null source, a null source here is rejected.
            if (other == null)
                throw new ArgumentNullException("other");
            // The base LayoutBox copy and a lambda for the scroll-specific parts are handed to
            // DoCopySettingsFrom together.
            DoCopySettingsFrom(CopySettingsFrom<T, Widget>, other, () =>
                                                        {
                                                            HorizontalScrollBar.CopySettingsFrom(other.HorizontalScrollBar);
                                                            VerticalScrollBar.CopySettingsFrom(other.VerticalScrollBar);

                                                            CornerWidget.CopySettingsFrom(other.CornerWidget);
                                                            ScrollBarController.CopySettingsFrom(other.ScrollBarController);
                                                            ScrollWheelController.CopySettingsFrom(other.ScrollWheelController);
                                                        });
        }

        protected virtual void OnScrollBarActivatedOrDeactivated(object sender, EventArgs e)
        {
            // Recomputed from both bars whenever either one changes. For example, deactivating the
            // vertical bar also deactivates the corner.
            CornerWidget.SelfActive = HorizontalScrollBar.IsActive && VerticalScrollBar.IsActive;
        }
    }
}
