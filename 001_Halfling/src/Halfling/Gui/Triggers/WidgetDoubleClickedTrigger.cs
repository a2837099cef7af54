/*
 * Runs a callback with the attached widget whenever a click controller obtained from that widget
 * raises DoubleClicked, then raises Triggered. A selector passed to the constructor finds the
 * controller. Attaching resolves the controller and subscribes to it, and detaching unsubscribes
 * from the same stored instance and clears it. ForButton supplies the selector and callback for
 * Button widgets.
 */
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetDoubleClickedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Func<Widget, WidgetClickController> _getClickController;
        private readonly Action<Widget> _onDoubleClicked;
        private WidgetClickController _clickController;

        public event EventHandler<EventArgs> Triggered;

        public WidgetDoubleClickedTrigger(
            Func<Widget, WidgetClickController> getClickController,
            Action<Widget> onDoubleClicked)
        {
            if (getClickController == null)
            {
                throw new ArgumentNullException(nameof(getClickController));
            }
            if (onDoubleClicked == null)
            {
                throw new ArgumentNullException(nameof(onDoubleClicked));
            }

            _getClickController = getClickController;
            _onDoubleClicked = onDoubleClicked;
        }

        public static WidgetDoubleClickedTrigger ForButton(
            Action<Button> onDoubleClicked)
        {
            if (onDoubleClicked == null)
            {
                throw new ArgumentNullException(nameof(onDoubleClicked));
            }

            // The selector's cast runs when the trigger is attached, so a widget that is not a
            // Button throws InvalidCastException at that point.
            return new WidgetDoubleClickedTrigger(
                w => ((Button)w).ClickController,
                w => onDoubleClicked((Button)w));
        }

        public override IWidgetTrigger Clone()
        {
            // The clone reuses the selector and callback but holds no controller until it is
            // attached.
            return new WidgetDoubleClickedTrigger(_getClickController, _onDoubleClicked);
        }

        protected override void OnAttached(Widget widget)
        {
            // Stored so that OnDetached removes the handler from exactly this controller.
            _clickController = _getClickController(widget);

            _clickController.DoubleClicked += OnButtonDoubleClicked;
        }

        protected override void OnDetached(Widget widget)
        {
            _clickController.DoubleClicked -= OnButtonDoubleClicked;
            _clickController = null;
        }

        private void OnButtonDoubleClicked(object sender, EventArgs e)
        {
            _onDoubleClicked(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
