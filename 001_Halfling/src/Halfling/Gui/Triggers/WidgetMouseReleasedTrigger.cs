/*
 * Runs a stored callback with the attached widget each time that widget raises MouseReleased, then
 * raises Triggered. Attaching subscribes to the widget's event and detaching unsubscribes, so the
 * callback stops once the trigger is detached.
 */
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetMouseReleasedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Action<Widget> _onMouseReleased;

        public event EventHandler<EventArgs> Triggered;

        public WidgetMouseReleasedTrigger(
            Action<Widget> onMouseReleased)
        {
            if (onMouseReleased == null)
            {
                throw new ArgumentNullException(nameof(onMouseReleased));
            }

            _onMouseReleased = onMouseReleased;
        }

        public override IWidgetTrigger Clone()
        {
            // The clone shares the callback but is a new, unattached instance.
            return new WidgetMouseReleasedTrigger(_onMouseReleased);
        }

        protected override void OnAttached(Widget widget)
        {
            widget.MouseReleased += OnWidgetMouseReleased;
        }

        protected override void OnDetached(Widget widget)
        {
            widget.MouseReleased -= OnWidgetMouseReleased;
        }

        private void OnWidgetMouseReleased(object sender, EventArgs e)
        {
            // The event's arguments are ignored, and only the attached widget reaches the
            // callback.
            _onMouseReleased(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
