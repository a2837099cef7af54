/*
 * Runs a stored callback with the attached widget each time that widget raises MouseLeft, then
 * raises Triggered. Attaching subscribes to the widget's event and detaching unsubscribes, so no
 * further calls happen after detach.
 */
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetMouseLeftTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Action<Widget> _onMouseLeft;

        public event EventHandler<EventArgs> Triggered;

        public WidgetMouseLeftTrigger(
            Action<Widget> onMouseLeft)
        {
            if (onMouseLeft == null)
            {
                throw new ArgumentNullException(nameof(onMouseLeft));
            }

            _onMouseLeft = onMouseLeft;
        }

        public override IWidgetTrigger Clone()
        {
            // The clone shares the callback but is a new, unattached instance.
            return new WidgetMouseLeftTrigger(_onMouseLeft);
        }

        protected override void OnAttached(Widget widget)
        {
            widget.MouseLeft += OnWidgetMouseLeft;
        }

        protected override void OnDetached(Widget widget)
        {
            widget.MouseLeft -= OnWidgetMouseLeft;
        }

        private void OnWidgetMouseLeft(object sender, EventArgs e)
        {
            _onMouseLeft(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
