/*
 * Tracks which widget a trigger is attached to and gives derived triggers hooks to subscribe and
 * unsubscribe.
 */
using Halfling.Gui.Components.Triggers;

namespace Halfling.Gui.Triggers
{
    public abstract partial class BaseWidgetTrigger : IWidgetTrigger
    {
        protected BaseWidgetTrigger()
        {
        }

        void IWidgetTrigger.OnAttached(Widget widget)
        {
            // Widget is set before the derived hook and cleared after it, so hook code can read it
            // both ways.
            this.Widget = widget;
            OnAttached(widget);
        }

        void IWidgetTrigger.OnDetached(Widget widget)
        {
            OnDetached(widget);
            this.Widget = null;
        }

        protected virtual void OnAttached(Widget widget)
        {
        }

        protected virtual void OnDetached(Widget widget)
        {
        }
    }
}
