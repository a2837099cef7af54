/*
 * Builds a scrollable layout box whose children are shifted by the negated values of two scroll
 * bars. A horizontal bar docks at the bottom, a vertical bar docks at the right, and a mouse wheel
 * controller drives the vertical bar. The non-generic ScrollBox fixes the child type to Widget and
 * owns the lazily built Default prototype, which every parameterless constructor copies from. Each
 * constructor first builds the bars, corner piece and controllers with no settings, then copies
 * settings from the given box, since copying needs those parts to exist already.
 */
namespace Halfling.Gui {
    using Halfling.Gui.Components;
    using Halfling.Gui.Components.Hierarchy;
    using Halfling.Gui.Components.Input;
    using Halfling.Gui.Components.ScrollBars;
    using Halfling.Gui.Components.Values;
    using Halfling.Serialization;
    using System;
    [ReflectiveSerialization(Explicit = true)]
    public partial class ScrollBox : ScrollBox<Widget> {
        /// <summary>
        /// Built on first read and cached, and assigning null makes the next read build it again.
        /// Passing null to the constructor creates the bare parts without copying from Default, so
        /// building the prototype does not call back into this getter.
        /// </summary>
        public static new ScrollBox Default {
            get {
                if(p_default == null) {
                    p_default = new ScrollBox(null);
                    p_default.CopySettingsFrom(LayoutBox.Default);
                    p_default.HorizontalScrollBar.CopySettingsFrom(ScrollBar.DefaultHorizontal);
                    p_default.HorizontalScrollBar.DockMode = DockMode.Bottom;
                    p_default.HorizontalScrollBar.Paddle.RectController.PaddleSizeMode = PaddleSizeMode.DynamicValue;
                    p_default.HorizontalScrollBar.IncrementAmount = 32;
                    p_default.HorizontalScrollBar.MinValue = 0;
                    p_default.HorizontalScrollBar.MaxValue = 0;
                    p_default.HorizontalScrollBar.Value = 0;
                    p_default.VerticalScrollBar.CopySettingsFrom(ScrollBar.DefaultVertical);
                    p_default.VerticalScrollBar.DockMode = DockMode.Right;
                    p_default.VerticalScrollBar.Paddle.RectController.PaddleSizeMode = PaddleSizeMode.DynamicValue;
                    p_default.VerticalScrollBar.IncrementAmount = 32;
                    p_default.VerticalScrollBar.MinValue = 0;
                    p_default.VerticalScrollBar.MaxValue = 0;
                    p_default.VerticalScrollBar.Value = 0;
                    p_default.CornerWidget.CopySettingsFrom(StaticWidget.Default);
                    p_default.CornerWidget.DockMode = DockMode.Right;
                    // Read after the vertical bar has copied its defaults, so the corner matches
                    // that bar's width; moving this above that copy would take the bare bar's
                    // width instead.
                    p_default.CornerWidget.Width = p_default.VerticalScrollBar.Width;
                    p_default.CornerWidget.NineSlice.Flags = NineSliceFlags.Center;
                    // The wheel step is negative, opposite in sign to the 32 step given to both
                    // bars.
                    p_default.ScrollWheelController.IncrementAmount = -48;
                    p_default.ScrollWheelController.EnableSmoothScrolling = true;
                    p_default.ScrollWheelController.SmoothVelocityFraction = 20;
                    p_default.ScrollWheelController.MinSmoothVelocity = 400;
                }
                return p_default;
            }
            set { p_default = value; }
        }
        public ScrollBox(ScrollBox copySettingsFrom) : base(copySettingsFrom) {
        }
        public ScrollBox() : base(ScrollBox.Default) {
        }
    }
    [ReflectiveSerialization(Explicit = true)]
    public partial class ScrollBox<TChild> : LayoutBox<TChild, Widget> where TChild : Widget {
        public ScrollBox(ScrollBox<TChild> copySettingsFrom) : base(null) {
            this.HorizontalScrollBar = new ScrollBar(null);
            this.HorizontalScrollBar.Activated += this.OnScrollBarActivatedOrDeactivated;
            this.HorizontalScrollBar.Deactivated += this.OnScrollBarActivatedOrDeactivated;
            this.DockedChildren.Add(this.HorizontalScrollBar);
            this.VerticalScrollBar = new ScrollBar(null);
            this.VerticalScrollBar.Activated += this.OnScrollBarActivatedOrDeactivated;
            this.VerticalScrollBar.Deactivated += this.OnScrollBarActivatedOrDeactivated;
            this.DockedChildren.Add(this.VerticalScrollBar);
            this.CornerWidget = new StaticWidget(null);
            // The corner is docked inside the horizontal bar, first in its list, rather than in
            // the box itself; OnScrollBarActivatedOrDeactivated decides whether it shows.
            this.HorizontalScrollBar.DockedChildren.Insert(0, this.CornerWidget);
            this.ScrollBarController = new WidgetScrollBarController(HorizontalScrollBar, VerticalScrollBar, this.Children, ((IWidgetParent)this.Children).RectProvider);
            this.Components.Add(this.ScrollBarController);
            // Children are offset by the negated bar values, so a horizontal value of 100 and a
            // vertical value of 40 shift the content by (-100, -40), moving it left and up as the
            // bars advance.
            this.Children.OffsetProvider = new TwoFloatProvider(new NegativeFloatProvider(this.HorizontalScrollBar), new NegativeFloatProvider(this.VerticalScrollBar));
            // Only the vertical bar is driven by the wheel.
            this.ScrollWheelController = new WidgetScrollWheelController(this.VerticalScrollBar);
            this.Components.Add(this.ScrollWheelController);
            if(copySettingsFrom != null) {
                this.CopySettingsFrom(copySettingsFrom);
            }
        }
        /// <summary>
        /// Casting null picks the generic constructor, because a bare null would match both
        /// single-argument constructors; that call builds the parts, and settings then come from
        /// the non-generic box.
        /// </summary>
        public ScrollBox(ScrollBox copySettingsFrom) : this((ScrollBox<TChild>)null) {
            if(copySettingsFrom != null) {
                this.CopySettingsFrom(copySettingsFrom);
            }
        }
        /// <summary>
        /// Every generic box built without an argument copies the non-generic Default, whatever its
        /// child type.
        /// </summary>
        public ScrollBox() : this(ScrollBox.Default) {
        }
        /// <summary>
        /// Accepts a box of any child type and hands the base layout copy to DoCopySettingsFrom,
        /// together with a lambda that copies each owned part.
        /// </summary>
        public void CopySettingsFrom<T>(ScrollBox<T> other) where T : Widget {
            if(other == null) {
                throw new ArgumentNullException(nameof(other));
            }
            this.DoCopySettingsFrom(this.CopySettingsFrom<T, Widget>, other, () => {
                this.HorizontalScrollBar.CopySettingsFrom(other.HorizontalScrollBar);
                this.VerticalScrollBar.CopySettingsFrom(other.VerticalScrollBar);
                this.CornerWidget.CopySettingsFrom(other.CornerWidget);
                this.ScrollBarController.CopySettingsFrom(other.ScrollBarController);
                this.ScrollWheelController.CopySettingsFrom(other.ScrollWheelController);
            });
        }
        /// <summary>
        /// The corner shows only when both bars are active, so with just one bar active it is
        /// hidden.
        /// </summary>
        protected virtual void OnScrollBarActivatedOrDeactivated(object sender, EventArgs e) {
            this.CornerWidget.SelfActive = this.HorizontalScrollBar.IsActive && this.VerticalScrollBar.IsActive;
        }
    }
}
