/*
 * Fires a callback, then Triggered, when a given mouse button is released on the attached widget.
 * Rather than subscribing to a widget event, it registers its handler with the widget for one
 * specific button. Attach registers and detach unregisters the same button and handler pair, so
 * both calls must use the one stored button.
 */
using Halfling.Gui.Components.Groups;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Rendering;
using Halfling.Gui.Components.Triggers;
using Halfling.Input;
using System;

namespace Halfling.Gui.Triggers
{
    public partial class WidgetMouseReleasedTrigger : BaseWidgetTrigger
    {
        public event EventHandler<EventArgs> Triggered;

        public WidgetMouseReleasedTrigger(
            IInputButton mouseButton,
            Action<Widget> onMouseReleased)
        {
            if (mouseButton == null)
            {
                throw new ArgumentNullException(nameof(mouseButton));
            }

            if (onMouseReleased == null)
            {
                throw new ArgumentNullException(nameof(onMouseReleased));
            }

            // Both values are kept for attach, detach and cloning, and a clone reuses the same
            // button instance.
            _btn = mouseButton;
            _onMouseReleased = onMouseReleased;
        }

        public override IWidgetTrigger Clone()
        {
            return new WidgetMouseReleasedTrigger(_btn, _onMouseReleased);
        }

        protected override void OnAttached(Widget widget)
        {
            widget.RegisterMouseButtonReleased(_btn, OnWidgetMouseReleased);
        }

        protected override void OnDetached(Widget widget)
        {
            widget.UnregisterMouseButtonReleased(_btn, OnWidgetMouseReleased);
        }

        private void OnWidgetMouseReleased(object sender, EventArgs e)
        {
            _onMouseReleased(this.Widget);
            this.Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
