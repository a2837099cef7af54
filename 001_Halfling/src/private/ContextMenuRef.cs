/*
 * Lets a context menu act as a widget modifier: applying it makes a right-button alt-click on the
 * widget show the menu near the cursor, and a null menu changes nothing.
 */
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Gui.Quick
{
    public sealed class ContextMenuRef : BaseQuickWidgetModifier<Widget, ContextMenu, ContextMenuRef>
    {
        public ContextMenuRef(ContextMenu value) : base(value)
        {
        }
        
        protected override void Modify(Widget widget, ContextMenu value)
        {
            if(value != null)
                widget.ConfigureAltClick(App.Mouse.RightButton, (sender, args) => value.ShowNearCursor(widget.Root), null, false);
        }
    }
}
