/*
 * Calls a user callback with the widget, then raises Triggered, each time the widget's tooltip
 * display controller reports that its tooltip was shown. The controller is obtained through a
 * lookup function on attach and unsubscribed on detach. Unlike the tween triggers, no weight or
 * timing is involved.
 */
using System;
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Components.Triggers;

namespace Halfling.Gui.Triggers
{
    public class WidgetToolTipDisplayedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Func<Widget, WidgetToolTipDisplayController> _getToolTipDisplayController;
        private readonly Action<Widget> _onDisplayed;

        private WidgetToolTipDisplayController _toolTipDisplayController;

        public event EventHandler<EventArgs> Triggered;

        public WidgetToolTipDisplayedTrigger(Func<Widget, WidgetToolTipDisplayController> getToolTipDisplayController, Action<Widget> onDisplayed)
        {
            if (getToolTipDisplayController == null)
                throw new ArgumentNullException(nameof(getToolTipDisplayController));
            if (onDisplayed == null)
                throw new ArgumentNullException(nameof(onDisplayed));

            _getToolTipDisplayController = getToolTipDisplayController;
            _onDisplayed = onDisplayed;
        }

        public static WidgetToolTipDisplayedTrigger ForToolTipLabel(Action<ToolTipLabel> onDisplayed)
        {
            // This is checked here because the wrapping lambda passed on is never null, so the
            // constructor cannot catch a null callback.
            if (onDisplayed == null)
                throw new ArgumentNullException(nameof(onDisplayed));

            // Both lambdas cast the widget, so attaching to anything other than a ToolTipLabel
            // throws.
            return new WidgetToolTipDisplayedTrigger(w => ((ToolTipLabel) w).ToolTipDisplayController, w => onDisplayed((ToolTipLabel) w));
        }

        public override IWidgetTrigger Clone()
        {
            // The clone shares the delegates but has no controller until it is attached itself.
            return new WidgetToolTipDisplayedTrigger(_getToolTipDisplayController, _onDisplayed);
        }

        protected override void OnAttached(Widget widget)
        {
            _toolTipDisplayController = _getToolTipDisplayController(widget);
            _toolTipDisplayController.ToolTipDisplayed += OnWidgetToolTipDisplayed;
        }

        protected override void OnDetached(Widget widget)
        {
            _toolTipDisplayController.ToolTipDisplayed -= OnWidgetToolTipDisplayed;
            _toolTipDisplayController = null;
        }

        private void OnWidgetToolTipDisplayed(object sender, EventArgs e)
        {
            // The callback runs before Triggered, and Triggered is skipped when nobody subscribes.
            _onDisplayed(Widget);
            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
