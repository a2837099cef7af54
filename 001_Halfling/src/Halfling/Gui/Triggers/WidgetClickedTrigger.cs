/*
 * Runs a callback with the attached widget whenever a click controller obtained from that widget
 * raises Clicked, then raises Triggered. A selector passed to the constructor finds the controller
 * for a widget. Attaching resolves the controller and subscribes to it, and detaching unsubscribes
 * from that same stored instance. ForButton builds the selector and callback for Button widgets by
 * casting.
 */
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetClickedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Func<Widget, WidgetClickController> _getClickController;
        private readonly Action<Widget> _onClicked;
        private WidgetClickController _clickController;

        public event EventHandler<EventArgs> Triggered;

        public WidgetClickedTrigger(
            Func<Widget, WidgetClickController> getClickController,
            Action<Widget> onClicked)
        {
            if (getClickController == null)
            {
                throw new ArgumentNullException(nameof(getClickController));
            }
            if (onClicked == null)
            {
                throw new ArgumentNullException(nameof(onClicked));
            }

            _getClickController = getClickController;
            _onClicked = onClicked;
        }

        public static WidgetClickedTrigger ForButton(
            Action<Button> onClicked)
        {
            if (onClicked == null)
            {
                throw new ArgumentNullException(nameof(onClicked));
            }

            // The selector's cast runs at attach time, so attaching this trigger to a widget that
            // is not a Button throws InvalidCastException there.
            return new WidgetClickedTrigger(
                w => ((Button)w).ClickController,
                w => onClicked((Button)w));
        }

        public override IWidgetTrigger Clone()
        {
            return new WidgetClickedTrigger(_getClickController, _onClicked);
        }

        protected override void OnAttached(Widget widget)
        {
            // Stored so that OnDetached removes the handler from the controller resolved here,
            // rather than calling the selector again.
            _clickController = _getClickController(widget);

            _clickController.Clicked += OnButtonClicked;
        }

        protected override void OnDetached(Widget widget)
        {
            // Requires an earlier OnAttached, because _clickController is null until one has run.
            _clickController.Clicked -= OnButtonClicked;
            _clickController = null;
        }

        private void OnButtonClicked(object sender, EventArgs e)
        {
            _onClicked(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
