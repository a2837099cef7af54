/*
 * Mirrors the activation trigger for deactivation: while attached, each Deactivated event from the
 * widget calls the stored callback with that widget and then raises Triggered with empty event
 * arguments. Subscription is added in OnAttached and removed in OnDetached.
 */
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public partial class WidgetDeactivatedTrigger : BaseWidgetTrigger
    {
        public event EventHandler<EventArgs> Triggered;

        public WidgetDeactivatedTrigger(Action<Widget> onDeactivated)
        {
            if (onDeactivated == null)
            {
                throw new ArgumentNullException(nameof(onDeactivated));
            }

            _onDeactivated = onDeactivated;
        }




        public override IWidgetTrigger Clone()
        {
            // A clone shares the same callback but is a new instance with its own subscriptions,
            // so it can be attached to a different widget.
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
            _onDeactivated(this.Widget);
            this.Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
