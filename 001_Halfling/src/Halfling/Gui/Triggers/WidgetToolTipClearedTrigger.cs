/*
 * Runs a callback with the attached widget each time a tooltip display controller obtained from
 * that widget raises ToolTipCleared, then raises Triggered. A selector passed to the constructor
 * finds the controller. Attaching resolves the controller and subscribes to it, and detaching
 * unsubscribes from that stored instance and clears it. ForToolTipLabel supplies the selector and
 * callback for ToolTipLabel widgets by casting.
 */
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetToolTipClearedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Func<Widget, WidgetToolTipDisplayController> _getToolTipDisplayController;
        private readonly Action<Widget> _onCleared;
        /// <summary>
        /// This field is set only while the trigger is attached, and OnDetached assumes it is not
        /// null.
        /// </summary>
        private WidgetToolTipDisplayController _toolTipDisplayController;

        public event EventHandler<EventArgs> Triggered;

        public WidgetToolTipClearedTrigger(
            Func<Widget, WidgetToolTipDisplayController> getToolTipDisplayController,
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

        public static WidgetToolTipClearedTrigger ForToolTipLabel(
            Action<ToolTipLabel> onCleared)
        {
            if (onCleared == null)
            {
                throw new ArgumentNullException(nameof(onCleared));
            }

            // The selector's cast runs at attach time, so attaching to a widget that is not a
            // ToolTipLabel throws InvalidCastException there.
            return new WidgetToolTipClearedTrigger(
                w => ((ToolTipLabel)w).ToolTipDisplayController,
                w => onCleared((ToolTipLabel)w));
        }

        public override IWidgetTrigger Clone()
        {
            // The clone copies only the selector and callback and resolves its own controller on
            // attach.
            return new WidgetToolTipClearedTrigger(_getToolTipDisplayController, _onCleared);
        }

        protected override void OnAttached(Widget widget)
        {
            _toolTipDisplayController = _getToolTipDisplayController(widget);

            _toolTipDisplayController.ToolTipCleared += OnWidgetToolTipCleared;
        }

        protected override void OnDetached(Widget widget)
        {
            // Removes the handler from the controller stored at attach time rather than calling
            // the selector again.
            _toolTipDisplayController.ToolTipCleared -= OnWidgetToolTipCleared;
            _toolTipDisplayController = null;
        }

        private void OnWidgetToolTipCleared(object sender, EventArgs e)
        {
            _onCleared(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
