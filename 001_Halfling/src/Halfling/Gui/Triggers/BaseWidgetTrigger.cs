/*
 * Records which widget a trigger is attached to and passes the explicit IWidgetTrigger attach and
 * detach calls on to overridable hooks, while each subclass supplies its own Clone.
 */
using Halfling.Gui.Components.Triggers;

namespace Halfling.Gui.Triggers
{
    public abstract class BaseWidgetTrigger : IWidgetTrigger
    {
        public Widget Widget { get; private set; }

        void IWidgetTrigger.OnAttached(Widget widget)
        {
            Widget = widget;

            OnAttached(widget);
        }

        void IWidgetTrigger.OnDetached(Widget widget)
        {
            // The hook runs before Widget is cleared, so an override can still read the property
            // while it unsubscribes.
            OnDetached(widget);

            Widget = null;
        }

        protected virtual void OnAttached(Widget widget)
        {
        }

        protected virtual void OnDetached(Widget widget)
        {
        }

        public abstract IWidgetTrigger Clone();
    }
}
