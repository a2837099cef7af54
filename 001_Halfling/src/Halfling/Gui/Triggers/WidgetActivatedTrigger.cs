/*
 * Runs a stored callback with the attached widget each time that widget raises Activated, then
 * raises Triggered. Attaching subscribes to the widget's event and detaching unsubscribes, so the
 * callback stops firing once the trigger is detached.
 */
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetActivatedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Action<Widget> _onActivated;

        public event EventHandler<EventArgs> Triggered;

        public WidgetActivatedTrigger(
            Action<Widget> onActivated)
        {
            if (onActivated == null)
            {
                throw new ArgumentNullException(nameof(onActivated));
            }

            _onActivated = onActivated;
        }

        public override IWidgetTrigger Clone()
        {
            // The clone shares the same callback but is a new, unattached instance, so it can be
            // attached to a different widget.
            return new WidgetActivatedTrigger(_onActivated);
        }

        protected override void OnAttached(Widget widget)
        {
            widget.Activated += OnWidgetActivated;
        }

        protected override void OnDetached(Widget widget)
        {
            widget.Activated -= OnWidgetActivated;
        }

        private void OnWidgetActivated(object sender, EventArgs e)
        {
            _onActivated(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
