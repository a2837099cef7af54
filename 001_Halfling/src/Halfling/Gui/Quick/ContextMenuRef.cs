/*
 * Attaches a context menu to a widget: applying it with a menu makes a right-button alt-click on
 * the widget show that menu near the cursor, using the widget's root.
 */
using Halfling.Gui.Components.Dimensions;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.Widgets;
using Halfling.Input;
using Halfling.Gui.Components.Hierarchy;

namespace Halfling.Gui.Quick
{
    public sealed class ContextMenuRef : BaseQuickWidgetModifier<Widget, ContextMenu, ContextMenuRef>
    {
        public ContextMenuRef(ContextMenu value)
            : base(value)
        {
        }

        protected override void Modify(Widget widget, ContextMenu value)
        {
            // A null menu leaves the widget unchanged, so no click handler is registered.
            if (value != null)
                widget.ConfigureAltClick(MouseButton.Right,
                                         (sender, args) => value.ShowNearCursor(widget.Root));
        }

    }
}
