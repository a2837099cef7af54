/*
 * Runs a stored callback with the attached widget each time that widget raises MousePressed, then
 * raises Triggered. Attaching subscribes to the widget's event and detaching unsubscribes, so the
 * callback stops once the trigger is detached.
 */
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetMousePressedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Action<Widget> _onMousePressed;

        public event EventHandler<EventArgs> Triggered;

        public WidgetMousePressedTrigger(
            Action<Widget> onMousePressed)
        {
            if (onMousePressed == null)
            {
                throw new ArgumentNullException(nameof(onMousePressed));
            }

            _onMousePressed = onMousePressed;
        }

        public override IWidgetTrigger Clone()
        {
            // The clone shares the callback but is a new, unattached instance.
            return new WidgetMousePressedTrigger(_onMousePressed);
        }

        protected override void OnAttached(Widget widget)
        {
            widget.MousePressed += OnWidgetMousePressed;
        }

        protected override void OnDetached(Widget widget)
        {
            widget.MousePressed -= OnWidgetMousePressed;
        }

        private void OnWidgetMousePressed(object sender, EventArgs e)
        {
            // The event's arguments are ignored, and only the attached widget reaches the
            // callback.
            _onMousePressed(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
