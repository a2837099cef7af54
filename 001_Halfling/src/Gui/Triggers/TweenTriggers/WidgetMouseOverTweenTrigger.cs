/*
 * Fades the base tween in while the mouse is over the widget and out when it leaves, driven by the
 * widget's enter and leave events.
 */
using System;
using Halfling.Gui.Components.Triggers;

namespace Halfling.Gui.Triggers.TweenTriggers
{
    public class WidgetMouseOverTweenTrigger : BaseWidgetTweenTrigger
    {
        public WidgetMouseOverTweenTrigger(AddInfluencersCallback addInfluencers)
            : base(addInfluencers)
        {}

        protected WidgetMouseOverTweenTrigger(WidgetMouseOverTweenTrigger copyFrom)
            : base(copyFrom)
        {}

        public override IWidgetTrigger Clone()
        {
            return new WidgetMouseOverTweenTrigger(this);
        }

        protected override void OnAttached(Widget widget)
        {
            widget.MouseEntered += OnWidgetMouseEntered;
            widget.MouseLeft += OnWidgetMouseLeft;

            // A widget already under the mouse when attached gets no enter event, so the tween
            // starts here.
            if (widget.IsMouseOver)
            {
                StartTween();
            }
        }

        protected override void OnDetached(Widget widget)
        {
            widget.MouseEntered -= OnWidgetMouseEntered;
            widget.MouseLeft -= OnWidgetMouseLeft;

            // Stopping on detach lets the fade-out run even though leave events are no longer
            // heard.
            StopTween();
        }

        private void OnWidgetMouseEntered(object sender, EventArgs e)
        {
            StartTween();
        }

        private void OnWidgetMouseLeft(object sender, EventArgs e)
        {
            StopTween();
        }
    }
}
