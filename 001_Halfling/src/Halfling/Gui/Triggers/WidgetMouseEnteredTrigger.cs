/*
 * Runs a stored callback with the attached widget each time that widget raises MouseEntered, then
 * raises Triggered. Attaching subscribes to the widget's event and detaching unsubscribes, so the
 * callback stops once the trigger is detached.
 */
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetMouseEnteredTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Action<Widget> _onMouseEntered;

        public event EventHandler<EventArgs> Triggered;

        public WidgetMouseEnteredTrigger(
            Action<Widget> onMouseEntered)
        {
            if (onMouseEntered == null)
            {
                throw new ArgumentNullException(nameof(onMouseEntered));
            }

            _onMouseEntered = onMouseEntered;
        }

        public override IWidgetTrigger Clone()
        {
            // The clone shares the callback but is a new, unattached instance.
            return new WidgetMouseEnteredTrigger(_onMouseEntered);
        }

        protected override void OnAttached(Widget widget)
        {
            widget.MouseEntered += OnWidgetMouseEntered;
        }

        protected override void OnDetached(Widget widget)
        {
            widget.MouseEntered -= OnWidgetMouseEntered;
        }

        private void OnWidgetMouseEntered(object sender, EventArgs e)
        {
            _onMouseEntered(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
