/*
 * Runs a callback each time the attached widget's tool tip is cleared. On attach it fetches the
 * widget's WidgetToolTipDisplayController through the supplied function and subscribes to
 * ToolTipCleared, and on detach it unsubscribes and drops the controller. Each notification runs
 * onCleared with the widget and then raises Triggered.
 */
using System;
using Halfling.Gui.Components.Triggers;
using Halfling.Gui.Widgets;

namespace Halfling.Gui.Triggers
{
    public partial class WidgetToolTipClearedTrigger : BaseWidgetTrigger
    {
        public event EventHandler<EventArgs> Triggered;

        public WidgetToolTipClearedTrigger(Func<Widget, Components.ToolTips.WidgetToolTipDisplayController> getToolTipDisplayController,
            Action<Widget> onCleared)
        {
            if (getToolTipDisplayController == null)
            {
                throw new ArgumentNullException(nameof(getToolTipDisplayController));
            }
            if (onCleared == null)
            {
                throw new ArgumentNullException(nameof(onCleared));
            }

            _getToolTipDisplayController = getToolTipDisplayController;
            _onCleared = onCleared;
        }

        public static WidgetToolTipClearedTrigger ForToolTipLabel(Action<ToolTipLabel> onCleared)
        {
            // This is checked here because the wrapping lambda is never null, so a null callback
            // would otherwise only fail at the first clear.
            if (onCleared == null)
            {
                throw new ArgumentNullException(nameof(onCleared));
            }

            // The lambdas cast the widget, so this factory only works with ToolTipLabel widgets.
            return new WidgetToolTipClearedTrigger(w => ((ToolTipLabel)w).ToolTipDisplayController,
                w => onCleared((ToolTipLabel)w));
        }

        public override IWidgetTrigger Clone()
        {
            // Clones share the lookup and callback delegates; Triggered subscribers and the
            // attached controller are not copied.
            return new WidgetToolTipClearedTrigger(_getToolTipDisplayController, _onCleared);
        }

        protected override void OnAttached(Widget widget)
        {
            _toolTipDisplayController = _getToolTipDisplayController(widget);
            _toolTipDisplayController.ToolTipCleared += OnWidgetToolTipCleared;
        }

        protected override void OnDetached(Widget widget)
        {
            _toolTipDisplayController.ToolTipCleared -= OnWidgetToolTipCleared;
            _toolTipDisplayController = null;
        }

        private void OnWidgetToolTipCleared(object sender, EventArgs e)
        {
            // The callback runs before any Triggered subscribers.
            _onCleared(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
