/*
 * Binds a context menu to a widget: Modify registers a right-button alt-click handler that shows
 * the menu near the cursor, passing the widget's root.
 */
using Halfling.Gui.Quick.WidgetModifiers;
using JetBrains.Annotations;

namespace Halfling.Gui.Quick
{
    /// <summary>
    /// Reference type for attaching a context menu to another widget.
    /// </summary>
    public sealed class ContextMenuRef : BaseQuickWidgetModifier<Widget, ContextMenu, ContextMenuRef>
    {
        public ContextMenuRef(ContextMenu value) : base(value)
        {
        }

        protected override void Modify(Widget widget, [CanBeNull] ContextMenu value)
        {
            // With a null menu nothing is registered, so the widget gets no right-click handler
            // from this modifier.
            if (value != null)
            {
                widget.ConfigureAltClick(App.Mouse.RightButton, 
                    (sender, args) => value.ShowNearCursor(widget.Root));
            }
        }
    }
}
