/*
 * Runs a callback each time the attached widget's tool tip is displayed. On attach it fetches the
 * widget's WidgetToolTipDisplayController through the supplied function and subscribes to
 * ToolTipDisplayed, and on detach it unsubscribes and clears the stored controller. Each
 * notification first runs onDisplayed with the widget, then raises Triggered.
 */
using System;
using Halfling.Gui.Components.Triggers;
using Halfling.Gui.Widgets;

namespace Halfling.Gui.Triggers
{
    public partial class WidgetToolTipDisplayedTrigger : BaseWidgetTrigger
    {
        public event EventHandler<EventArgs> Triggered;

        public WidgetToolTipDisplayedTrigger(Func<Widget, Components.ToolTips.WidgetToolTipDisplayController> getToolTipDisplayController,
            Action<Widget> onDisplayed)
        {
            if (getToolTipDisplayController == null)
            {
                throw new ArgumentNullException(nameof(getToolTipDisplayController));
            }
            if (onDisplayed == null)
            {
                throw new ArgumentNullException(nameof(onDisplayed));
            }

            _getToolTipDisplayController = getToolTipDisplayController;
            _onDisplayed = onDisplayed;
        }

        public static WidgetToolTipDisplayedTrigger ForToolTipLabel(Action<ToolTipLabel> onDisplayed)
        {
            // This is checked up front because the wrapping lambda is never null, so a null
            // callback would otherwise only fail when a tool tip is first displayed.
            if (onDisplayed == null)
            {
                throw new ArgumentNullException(nameof(onDisplayed));
            }

            // Both lambdas cast to ToolTipLabel, so attaching this trigger to another widget type
            // throws.
            return new WidgetToolTipDisplayedTrigger(w => ((ToolTipLabel)w).ToolTipDisplayController,
                w => onDisplayed((ToolTipLabel)w));
        }

        public override IWidgetTrigger Clone()
        {
            // The clone gets the same delegates but no Triggered subscribers and no controller
            // until it is attached.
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
            // The callback runs before any Triggered subscribers.
            _onDisplayed(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
