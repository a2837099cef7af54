/*
 * Fires a callback, then Triggered, each time the attached widget raises MouseLeft. The handler is
 * wired in OnAttached and removed in OnDetached, which the base class calls after setting and
 * before clearing the Widget property.
 */
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public partial class WidgetMouseLeftTrigger : BaseWidgetTrigger
    {
        public event EventHandler<EventArgs> Triggered;

        public WidgetMouseLeftTrigger(Action<Widget> onMouseLeft)
        {
            if (onMouseLeft == null)
            {
                throw new ArgumentNullException(nameof(onMouseLeft));
            }

            _onMouseLeft = onMouseLeft;
        }




        public override IWidgetTrigger Clone()
        {
            return new WidgetMouseLeftTrigger(_onMouseLeft);
        }


        protected override void OnAttached(Widget widget)
        {
            widget.MouseLeft += OnWidgetMouseLeft;
        }

        protected override void OnDetached(Widget widget)
        {
            widget.MouseLeft -= OnWidgetMouseLeft;
        }

        private void OnWidgetMouseLeft(object sender, EventArgs e)
        {
            // No null check is needed here because the constructor rejects a null callback.
            _onMouseLeft(this.Widget);
            this.Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
