/*
 * Four modifiers that set spacing on a LayoutBox<Widget, Widget>. Two write to its Children
 * collection and two to its DockedChildren collection, each taking either a Borders value for
 * BorderPadding or a Vector2D for WidgetPadding. Each class hands its value to
 * BaseQuickWidgetModifier through its constructor. Its Modify override writes the value it
 * receives straight to that one property, without checking it.
 */
using Halfling.Gui.Components;
using Halfling.Graphics.Text;
using Halfling.Gui.Layouts;
using Halfling.Geometry;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    /// <summary>
    /// The target is the closed type LayoutBox&lt;Widget, Widget&gt;. C# class generics are
    /// invariant, so a LayoutBox built with other type arguments is not that type.
    /// </summary>
    public sealed class LayoutBoxBorderPadding : BaseQuickWidgetModifier<LayoutBox<Widget, Widget>, Borders, LayoutBoxBorderPadding>
    {
        public LayoutBoxBorderPadding(Borders value) : base(value)
        {

        }
        protected override void Modify(LayoutBox<Widget, Widget> widget, Borders value)
        {
            widget.Children.BorderPadding = value;
        }
    }
    public sealed class LayoutBoxWidgetPadding : BaseQuickWidgetModifier<LayoutBox<Widget, Widget>, Vector2D, LayoutBoxWidgetPadding>
    {
        public LayoutBoxWidgetPadding(Vector2D value) : base(value)
        {

        }
        protected override void Modify(LayoutBox<Widget, Widget> widget, Vector2D value)
        {
            widget.Children.WidgetPadding = value;
        }
    }

    public sealed class LayoutBoxDockedBorderPadding : BaseQuickWidgetModifier<LayoutBox<Widget, Widget>, Borders, LayoutBoxDockedBorderPadding>
    {
        public LayoutBoxDockedBorderPadding(Borders value) : base(value)
        {

        }
        protected override void Modify(LayoutBox<Widget, Widget> widget, Borders value)
        {
            widget.DockedChildren.BorderPadding = value;
        }
    }
    public sealed class LayoutBoxDockedWidgetPadding : BaseQuickWidgetModifier<LayoutBox<Widget, Widget>, Vector2D, LayoutBoxDockedWidgetPadding>
    {
        public LayoutBoxDockedWidgetPadding(Vector2D value) : base(value)
        {

        }
        protected override void Modify(LayoutBox<Widget, Widget> widget, Vector2D value)
        {
            widget.DockedChildren.WidgetPadding = value;
        }
    }
}
