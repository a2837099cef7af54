/*
 * Modifiers for properties of Widget: its name, absolute geometry, anchor and percentile geometry,
 * input flag, dock mode, auto-size settings, render rotation and color scale, and tooltip text.
 * Each class passes its value to BaseQuickWidgetModifier, and its Modify writes that value to
 * exactly one property. The tooltip modifier is the one exception and writes two. None of them
 * reads the widget first. When several are applied to one widget, as in a
 * QuickWidgetModifierArray, they run in the order given, and how a later write affects an earlier
 * one is decided by Widget's setters.
 */
using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    /// <summary>
    /// The name string is written as given, null included.
    /// </summary>
    public sealed class WidgetNameModifier : BaseQuickWidgetModifier<Widget, string, WidgetNameModifier>
    {
        public WidgetNameModifier(string value) : base(value)
        {

        }
        protected override void Modify(Widget widget, string value)
        {
            widget.Name = value;
        }
    }

    /// <summary>
    /// The absolute geometry modifiers start here. Rect, Location and Size take whole values, while
    /// X, Y, Width, Height, Left, Right, Top and Bottom each take one float.
    /// </summary>
    public sealed class WidgetRectModifier : BaseQuickWidgetModifier<Widget, Rect, WidgetRectModifier>
    {
        public WidgetRectModifier(Rect value) : base(value) { }
        protected override void Modify(Widget widget, Rect value)
        {
            // The whole Rect is assigned in one write rather than through separate Location and
            // Size writes.
            widget.Rect = value;
        }
    }

    public sealed class WidgetLocationModifier : BaseQuickWidgetModifier<Widget, Vector2D, WidgetLocationModifier>
    {
        public WidgetLocationModifier(Vector2D value) : base(value) { }
        protected override void Modify(Widget widget, Vector2D value)
        {
            widget.Location = value;
        }
    }


    /// <summary>
    /// When Size is combined with Rect or Location in one array, the entry applied last is the last
    /// value Widget's setters receive.
    /// </summary>
    public sealed class WidgetSizeModifier : BaseQuickWidgetModifier<Widget, Vector2D, WidgetSizeModifier>
    {
        public WidgetSizeModifier(Vector2D value) : base(value) { }
        protected override void Modify(Widget widget, Vector2D value)
        {
            widget.Size = value;
        }
    }

    /// <summary>
    /// X and Y are separate modifiers; each changes only its own property as far as this code goes.
    /// </summary>
    public sealed class WidgetXModifier : BaseQuickWidgetModifier<Widget, float, WidgetXModifier>
    {
        public WidgetXModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.X = value;
        }
    }


    public sealed class WidgetYModifier : BaseQuickWidgetModifier<Widget, float, WidgetYModifier>
    {
        public WidgetYModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.Y = value;
        }
    }


    /// <summary>
    /// Width and Height are written without checks, so zero or negative values reach the Widget
    /// setter unchanged.
    /// </summary>
    public sealed class WidgetWidthModifier : BaseQuickWidgetModifier<Widget, float, WidgetWidthModifier>
    {
        public WidgetWidthModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.Width = value;
        }
    }


    public sealed class WidgetHeightModifier : BaseQuickWidgetModifier<Widget, float, WidgetHeightModifier>
    {
        public WidgetHeightModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.Height = value;
        }
    }


    /// <summary>
    /// Left, Right, Top and Bottom are properties distinct from X, Y, Width and Height. This code
    /// sets only the one named, and what the others become is up to Widget.
    /// </summary>
    public sealed class WidgetLeftModifier : BaseQuickWidgetModifier<Widget, float, WidgetLeftModifier>
    {
        public WidgetLeftModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.Left = value;
        }
    }


    public sealed class WidgetRightModifier : BaseQuickWidgetModifier<Widget, float, WidgetRightModifier>
    {
        public WidgetRightModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.Right = value;
        }
    }


    public sealed class WidgetTopModifier : BaseQuickWidgetModifier<Widget, float, WidgetTopModifier>
    {
        public WidgetTopModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.Top = value;
        }
    }


    public sealed class WidgetBottomModifier : BaseQuickWidgetModifier<Widget, float, WidgetBottomModifier>
    {
        public WidgetBottomModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.Bottom = value;
        }
    }

    /// <summary>
    /// AnchorRect is written as a whole Rect, apart from the Rect set by WidgetRectModifier.
    /// </summary>
    public sealed class WidgetAnchorRectModifier : BaseQuickWidgetModifier<Widget, Rect, WidgetAnchorRectModifier>
    {
        public WidgetAnchorRectModifier(Rect value) : base(value) { }
        protected override void Modify(Widget widget, Rect value)
        {
            widget.AnchorRect = value;
        }
    }

    /// <summary>
    /// The percentile group matches the absolute geometry modifiers one for one, writing
    /// PercentileRect, PercentileLocation, PercentileSize and the single-float Percentile
    /// properties. The scale of these values is defined by Widget, not here.
    /// </summary>
    public sealed class WidgetPercentileRectModifier : BaseQuickWidgetModifier<Widget, Rect, WidgetPercentileRectModifier>
    {
        public WidgetPercentileRectModifier(Rect value) : base(value) { }
        protected override void Modify(Widget widget, Rect value)
        {
            widget.PercentileRect = value;
        }
    }

    public sealed class WidgetPercentileLocationModifier : BaseQuickWidgetModifier<Widget, Vector2D, WidgetPercentileLocationModifier>
    {
        public WidgetPercentileLocationModifier(Vector2D value) : base(value) { }
        protected override void Modify(Widget widget, Vector2D value)
        {
            widget.PercentileLocation = value;
        }
    }


    public sealed class WidgetPercentileSizeModifier : BaseQuickWidgetModifier<Widget, Vector2D, WidgetPercentileSizeModifier>
    {
        public WidgetPercentileSizeModifier(Vector2D value) : base(value) { }
        protected override void Modify(Widget widget, Vector2D value)
        {
            widget.PercentileSize = value;
        }
    }

    /// <summary>
    /// Each single-float percentile modifier writes its value unchanged, with no range check.
    /// </summary>
    public sealed class WidgetPercentileXModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileXModifier>
    {
        public WidgetPercentileXModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.PercentileX = value;
        }
    }


    public sealed class WidgetPercentileYModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileYModifier>
    {
        public WidgetPercentileYModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.PercentileY = value;
        }
    }


    public sealed class WidgetPercentileWidthModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileWidthModifier>
    {
        public WidgetPercentileWidthModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.PercentileWidth = value;
        }
    }


    public sealed class WidgetPercentileHeightModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileHeightModifier>
    {
        public WidgetPercentileHeightModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.PercentileHeight = value;
        }
    }


    public sealed class WidgetPercentileLeftModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileLeftModifier>
    {
        public WidgetPercentileLeftModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.PercentileLeft = value;
        }
    }


    public sealed class WidgetPercentileRightModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileRightModifier>
    {
        public WidgetPercentileRightModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.PercentileRight = value;
        }
    }


    public sealed class WidgetPercentileTopModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileTopModifier>
    {
        public WidgetPercentileTopModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.PercentileTop = value;
        }
    }


    public sealed class WidgetPercentileBottomModifier : BaseQuickWidgetModifier<Widget, float, WidgetPercentileBottomModifier>
    {
        public WidgetPercentileBottomModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.PercentileBottom = value;
        }
    }

    /// <summary>
    /// The bool is written to SelfInputActive.
    /// </summary>
    public sealed class WidgetInputEnabledModifier : BaseQuickWidgetModifier<Widget, bool, WidgetInputEnabledModifier>
    {
        public WidgetInputEnabledModifier(bool value) : base(value) { }
        protected override void Modify(Widget widget, bool value)
        {
            widget.SelfInputActive = value;
        }
    }

    /// <summary>
    /// DockMode is written on the widget only. This code does not move the widget between a
    /// LayoutBox's Children and DockedChildren collections.
    /// </summary>
    public sealed class WidgetDockModeModifier : BaseQuickWidgetModifier<Widget, DockMode, WidgetDockModeModifier>
    {
        public WidgetDockModeModifier(DockMode value) : base(value) { }
        protected override void Modify(Widget widget, DockMode value)
        {
            widget.DockMode = value;
        }
    }

    /// <summary>
    /// Auto-size settings are held on widget.AutoSize. Each of the width and height modes, the min
    /// and max width and height, and the anchor has its own modifier.
    /// </summary>
    public sealed class WidgetAutoWidthModeModifier : BaseQuickWidgetModifier<Widget, AutoSizeMode, WidgetAutoWidthModeModifier>
    {
        public WidgetAutoWidthModeModifier(AutoSizeMode value) : base(value) { }
        protected override void Modify(Widget widget, AutoSizeMode value)
        {
            widget.AutoSize.AutoWidthMode = value;
        }
    }

    public sealed class WidgetAutoHeightModeModifier : BaseQuickWidgetModifier<Widget, AutoSizeMode, WidgetAutoHeightModeModifier>
    {
        public WidgetAutoHeightModeModifier(AutoSizeMode value) : base(value) { }
        protected override void Modify(Widget widget, AutoSizeMode value)
        {
            widget.AutoSize.AutoHeightMode = value;
        }
    }

    /// <summary>
    /// Min and max limits are set independently and never compared here, so this code does not
    /// reject a minimum above the maximum.
    /// </summary>
    public sealed class WidgetMinAutoWidthModifier : BaseQuickWidgetModifier<Widget, float, WidgetMinAutoWidthModifier>
    {
        public WidgetMinAutoWidthModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.AutoSize.MinWidth = (value);
        }
    }


    public sealed class WidgetMaxAutoWidthModifier : BaseQuickWidgetModifier<Widget, float, WidgetMaxAutoWidthModifier>
    {
        public WidgetMaxAutoWidthModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.AutoSize.MaxWidth = (value);
        }
    }


    public sealed class WidgetMinAutoHeightModifier : BaseQuickWidgetModifier<Widget, float, WidgetMinAutoHeightModifier>
    {
        public WidgetMinAutoHeightModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.AutoSize.MinHeight = (value);
        }
    }


    public sealed class WidgetMaxAutoHeightModifier : BaseQuickWidgetModifier<Widget, float, WidgetMaxAutoHeightModifier>
    {
        public WidgetMaxAutoHeightModifier(float value) : base(value) { }
        protected override void Modify(Widget widget, float value)
        {
            widget.AutoSize.MaxHeight = (value);
        }
    }

    /// <summary>
    /// The anchor is a Vector2D written to AutoSize.Anchor; its range is defined by the AutoSize
    /// object.
    /// </summary>
    public sealed class WidgetAutoSizeAnchorModifier : BaseQuickWidgetModifier<Widget, Vector2D, WidgetAutoSizeAnchorModifier>
    {
        public WidgetAutoSizeAnchorModifier(Vector2D value) : base(value) { }
        protected override void Modify(Widget widget, Vector2D value)
        {
            widget.AutoSize.Anchor = value;
        }
    }

    /// <summary>
    /// Render settings are held on widget.RenderSettings. Rotation takes an Angle and ColorScale
    /// takes a Color, each written unchanged.
    /// </summary>
    public sealed class WidgetRenderRotationModifier : BaseQuickWidgetModifier<Widget, Angle, WidgetRenderRotationModifier>
    {
        public WidgetRenderRotationModifier(Angle value) : base(value) { }
        protected override void Modify(Widget widget, Angle value)
        {
            widget.RenderSettings.Rotation = value;
        }
    }


    public sealed class WidgetRenderColorScaleModifier : BaseQuickWidgetModifier<Widget, Color, WidgetRenderColorScaleModifier>
    {
        public WidgetRenderColorScaleModifier(Color value) : base(value) { }
        protected override void Modify(Widget widget, Color value)
        {
            widget.RenderSettings.ColorScale = value;
        }
    }

    /// <summary>
    /// The same string goes to both Text and InputDisabledText, so the two match after this runs
    /// until something else writes one of them.
    /// </summary>
    public sealed class WidgetToolTipTextModifier : BaseQuickWidgetModifier<Widget, string, WidgetToolTipTextModifier>
    {
        public WidgetToolTipTextModifier(string value) : base(value) { }
        protected override void Modify(Widget widget, string value)
        {
            widget.ToolTips.Text = value;
            widget.ToolTips.InputDisabledText = value;
        }
    }
}
