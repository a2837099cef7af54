/*
 * Modifiers that set how a ScrollBox<Widget> shows its scroll bars by writing ScrollBarShowMode
 * values to its ScrollBarController. There is one for the horizontal bar, one for the vertical bar
 * and one for both.
 */
using Halfling.Gui.Components;
using Halfling.Graphics;
using Halfling.Gui.Layouts;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    /// <summary>
    /// The target is the closed type ScrollBox&lt;Widget&gt;. Class generics in C# are invariant,
    /// so a ScrollBox with another type argument is not that type.
    /// </summary>
    public sealed class ScrollBoxShowHorizontalModifier : BaseQuickWidgetModifier<ScrollBox<Widget>, ScrollBarShowMode, ScrollBoxShowHorizontalModifier>
    {
        public ScrollBoxShowHorizontalModifier(ScrollBarShowMode value) : base(value)
        {

        }
        protected override void Modify(ScrollBox<Widget> widget, ScrollBarShowMode value)
        {
            widget.ScrollBarController.ShowHorizontal = value;
        }
    }
    
    public sealed class ScrollBoxShowVerticalModifier : BaseQuickWidgetModifier<ScrollBox<Widget>, ScrollBarShowMode, ScrollBoxShowVerticalModifier>
    {
        public ScrollBoxShowVerticalModifier(ScrollBarShowMode value) : base(value)
        {

        }
        protected override void Modify(ScrollBox<Widget> widget, ScrollBarShowMode value)
        {
            widget.ScrollBarController.ShowVertical = value;
        }
    }
    public sealed class ScrollBoxShowBothModifier : BaseQuickWidgetModifier<ScrollBox<Widget>, ScrollBarShowMode, ScrollBoxShowBothModifier>
    {
        public ScrollBoxShowBothModifier(ScrollBarShowMode value) : base(value)
        {

        }
        /// <summary>
        /// Sets horizontal, then vertical, to the same mode. This gives the same result as applying
        /// the two single modifiers in that order.
        /// </summary>
        protected override void Modify(ScrollBox<Widget> widget, ScrollBarShowMode value)
        {
            widget.ScrollBarController.ShowHorizontal = value;
            widget.ScrollBarController.ShowVertical = value;
        }
    }
}
