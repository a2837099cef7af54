/*
 * Runs a stored callback with the attached widget each time that widget raises ScreenRectChanged,
 * then raises Triggered. Attaching subscribes to the widget's event and detaching unsubscribes.
 */
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetScreenRectChangedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Action<Widget> _onActivated;

        public event EventHandler<EventArgs> Triggered;

        public WidgetScreenRectChangedTrigger(
            Action<Widget> onActivated)
        {
            if (onActivated == null)
            {
                throw new ArgumentNullException(nameof(onActivated));
            }

            _onActivated = onActivated;
        }

        public override IWidgetTrigger Clone()
        {
            // The clone shares the callback but starts unattached.
            return new WidgetScreenRectChangedTrigger(_onActivated);
        }

        protected override void OnAttached(Widget widget)
        {
            widget.ScreenRectChanged += OnWidgetScreenRectChanged;
        }

        protected override void OnDetached(Widget widget)
        {
            widget.ScreenRectChanged -= OnWidgetScreenRectChanged;
        }

        private void OnWidgetScreenRectChanged(object sender, RectEventArgs e)
        {
            // The RectEventArgs are dropped, so the callback receives only the widget and must
            // read any rectangle from it.
            _onActivated(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
