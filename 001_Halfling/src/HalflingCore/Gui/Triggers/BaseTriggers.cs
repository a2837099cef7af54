/*
 * Passes the attached widget's screen-rectangle changes to a callback and then to two sets of
 * listeners. The typed Triggered event receives the RectEventArgs directly, while the explicitly
 * implemented ITrigger.Triggered event keeps its handlers in a separate e_triggered field. Each
 * ScreenRectChanged notification reaches the callback, then typed subscribers, then interface
 * subscribers.
 */
using Halfling.Events;
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.Triggers;
using Halfling.Input;
using System;

namespace Halfling.Gui.Triggers
{
    public partial class WidgetScreenRectChangedTrigger : BaseWidgetTrigger, ITrigger
    {

        public event EventHandler<RectEventArgs> Triggered;

        // ITrigger
        event EventHandler<EventArgs> ITrigger.Triggered
        {
            // Handlers added through the ITrigger interface go to e_triggered, not the public
            // Triggered event, so they need their own invocation.
            add { e_triggered += value; }
            remove { e_triggered -= value; }
        }




        public WidgetScreenRectChangedTrigger(Action<Widget, RectEventArgs> onActivated)
        {
            if (onActivated == null)
            {
                throw new ArgumentNullException(nameof(onActivated));
            }

            _onActivated = onActivated;
        }





        public override IWidgetTrigger Clone()
        {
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
            _onActivated(this.Widget, e);
            this.Triggered?.Invoke(this, e);
            this.e_triggered?.Invoke(this, e);
        }
    }
}
