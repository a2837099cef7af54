/*
 * Modifiers for a ScrollBar, each writing one value unchanged to one property. Range and step
 * values are set on the ScrollBar itself, value-text settings on its Paddle, and paddle direction,
 * size mode and sizes on Paddle.RectController. None of them reads or checks any other property,
 * so how related values interact is decided by the ScrollBar and its parts, not by these classes.
 */
using Halfling.Gui.Components;
using Halfling.Graphics;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    /// <summary>
    /// MinValue and MaxValue are set by separate modifiers and are never compared here. When both
    /// are applied through a QuickWidgetModifierArray, they are written in array order.
    /// </summary>
    public sealed class ScrollBarMinValueModifier : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarMinValueModifier>
    {
        public ScrollBarMinValueModifier(float value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, float value)
        {
            widget.MinValue = value;
        }
    }

    /// <summary>
    /// Interval is written as given, with no check against the range set by MinValue and MaxValue.
    /// </summary>
    public sealed class ScrollBarIntervalModifier : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarIntervalModifier>
    {
        public ScrollBarIntervalModifier(float value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, float value)
        {
            widget.Interval = value;
        }
    }

    public sealed class ScrollBarMaxValueModifier : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarMaxValueModifier>
    {
        public ScrollBarMaxValueModifier(float value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, float value)
        {
            widget.MaxValue = value;
        }
    }

    /// <summary>
    /// IncrementAmount and PageSize are passed through as floats, with no sign or range check here.
    /// </summary>
    public sealed class ScrollBarIncrementAmountModifier : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarIncrementAmountModifier>
    {
        public ScrollBarIncrementAmountModifier(float value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, float value)
        {
            widget.IncrementAmount = value;
        }
    }

    public sealed class ScrollBarPageSizeModifier : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarPageSizeModifier>
    {
        public ScrollBarPageSizeModifier(float value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, float value)
        {
            widget.PageSize = value;
        }
    }

    /// <summary>
    /// Value-text settings are held on the Paddle rather than on the ScrollBar, so these modifiers
    /// reach through widget.Paddle each time they are applied.
    /// </summary>
    public sealed class ScrollBarShowValueTextModifier : BaseQuickWidgetModifier<ScrollBar, bool, ScrollBarShowValueTextModifier>
    {
        public ScrollBarShowValueTextModifier(bool value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, bool value)
        {
            widget.Paddle.ShowValueText = value;
        }
    }

    /// <summary>
    /// The format string is stored unchanged, null included. How it is applied to the value is up
    /// to the Paddle.
    /// </summary>
    public sealed class ScrollBarValueTextFormatModifier : BaseQuickWidgetModifier<ScrollBar, string, ScrollBarValueTextFormatModifier>
    {
        public ScrollBarValueTextFormatModifier(string value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, string value)
        {
            widget.Paddle.ValueTextFormat = value;
        }
    }

    /// <summary>
    /// Paddle layout settings sit one level deeper, on Paddle.RectController. The size-mode and
    /// three size modifiers below follow the same path.
    /// </summary>
    public sealed class ScrollBarPaddleDirectionModifier : BaseQuickWidgetModifier<ScrollBar, PaddleDirection, ScrollBarPaddleDirectionModifier>
    {
        public ScrollBarPaddleDirectionModifier(PaddleDirection value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, PaddleDirection value)
        {
            widget.Paddle.RectController.PaddleDirection = value;
        }
    }

    public sealed class ScrollBarPaddleSizeModeModifier : BaseQuickWidgetModifier<ScrollBar, PaddleSizeMode, ScrollBarPaddleSizeModeModifier>
    {
        public ScrollBarPaddleSizeModeModifier(PaddleSizeMode value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, PaddleSizeMode value)
        {
            widget.Paddle.RectController.PaddleSizeMode = value;
        }
    }

    /// <summary>
    /// PaddlePixelSize, PaddleValueSize and MinPaddlePixelSize are each written on their own. None
    /// of these modifiers looks at PaddleSizeMode or at the other two sizes.
    /// </summary>
    public sealed class ScrollBarPaddlePixelSize : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarPaddlePixelSize>
    {
        public ScrollBarPaddlePixelSize(float value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, float value)
        {
            widget.Paddle.RectController.PaddlePixelSize = value;
        }
    }

    public sealed class ScrollBarPaddleValueSize : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarPaddleValueSize>
    {
        public ScrollBarPaddleValueSize(float value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, float value)
        {
            widget.Paddle.RectController.PaddleValueSize = value;
        }
    }

    public sealed class ScrollBarMinPaddlePixelSize : BaseQuickWidgetModifier<ScrollBar, float, ScrollBarMinPaddlePixelSize>
    {
        public ScrollBarMinPaddlePixelSize(float value) : base(value)
        {

        }
        protected override void Modify(ScrollBar widget, float value)
        {
            widget.Paddle.RectController.MinPaddlePixelSize = value;
        }
    }
}
