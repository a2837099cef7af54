/*
 * Runs a stored callback with the attached widget each time that widget raises Deactivated, then
 * raises Triggered. Attaching subscribes to the widget's event and detaching unsubscribes, so the
 * callback stops firing once the trigger is detached.
 */
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetDeactivatedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Action<Widget> _onDeactivated;

        public event EventHandler<EventArgs> Triggered;

        public WidgetDeactivatedTrigger(
            Action<Widget> onDeactivated)
        {
            if (onDeactivated == null)
            {
                throw new ArgumentNullException(nameof(onDeactivated));
            }

            _onDeactivated = onDeactivated;
        }

        public override IWidgetTrigger Clone()
        {
            // The clone shares the same callback but is a new, unattached instance, ready to be
            // attached to another widget.
            return new WidgetDeactivatedTrigger(_onDeactivated);
        }

        protected override void OnAttached(Widget widget)
        {
            widget.Deactivated += OnWidgetDeactivated;
        }

        protected override void OnDetached(Widget widget)
        {
            widget.Deactivated -= OnWidgetDeactivated;
        }

        private void OnWidgetDeactivated(object sender, EventArgs e)
        {
            _onDeactivated(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
