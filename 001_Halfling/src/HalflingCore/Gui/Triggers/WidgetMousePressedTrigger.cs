/*
 * Fires a callback, then Triggered, when a specific mouse button is pressed on the attached
 * widget, mirroring the release trigger. The handler is registered with the widget for one button
 * on attach and unregistered for that same button on detach. The stored button is reused for both
 * calls so the pair matches.
 */
using Halfling.Gui.Components.Groups;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Rendering;
using Halfling.Gui.Components.Triggers;
using Halfling.Input;
using System;

namespace Halfling.Gui.Triggers
{
    public partial class WidgetMousePressedTrigger : BaseWidgetTrigger
    {
        public event EventHandler<EventArgs> Triggered;

        public WidgetMousePressedTrigger(
            IInputButton mouseButton,
            Action<Widget> onMousePressed)
        {
            if (mouseButton == null)
            {
                throw new ArgumentNullException(nameof(mouseButton));
            }

            if (onMousePressed == null)
            {
                throw new ArgumentNullException(nameof(onMousePressed));
            }

            _btn = mouseButton;
            _onMousePressed = onMousePressed;
        }

        public override IWidgetTrigger Clone()
        {
            // The clone keeps the same button and callback but has no subscription until it is
            // attached itself.
            return new WidgetMousePressedTrigger(_btn, _onMousePressed);
        }

        protected override void OnAttached(Widget widget)
        {
            widget.RegisterMouseButtonPressed(_btn, OnWidgetMousePressed);
        }

        protected override void OnDetached(Widget widget)
        {
            widget.UnregisterMouseButtonPressed(_btn, OnWidgetMousePressed);
        }

        private void OnWidgetMousePressed(object sender, EventArgs e)
        {
            _onMousePressed(this.Widget);
            this.Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
