/*
 * Fades the base tween in while the widget is pressed by the mouse, from the press event to the
 * release event.
 */
using System;
using Halfling.Gui.Components.Triggers;

namespace Halfling.Gui.Triggers.TweenTriggers
{
    public class WidgetMousePressedTweenTrigger : BaseWidgetTweenTrigger
    {
        public WidgetMousePressedTweenTrigger(AddInfluencersCallback addInfluencers)
            : base(addInfluencers)
        {}

        protected WidgetMousePressedTweenTrigger(WidgetMousePressedTweenTrigger copyFrom)
            : base(copyFrom)
        {}

        public override IWidgetTrigger Clone()
        {
            return new WidgetMousePressedTweenTrigger(this);
        }

        protected override void OnAttached(Widget widget)
        {
            // Unlike the mouse-over trigger, attaching checks no current state, so a press already
            // held at attach time does not start the tween.
            widget.MousePressed += OnWidgetMousePressed;
            widget.MouseReleased += OnWidgetMouseReleased;
        }

        protected override void OnDetached(Widget widget)
        {
            widget.MousePressed -= OnWidgetMousePressed;
            widget.MouseReleased -= OnWidgetMouseReleased;

            // Detaching stops a running tween so it fades out; if no tween was started, it does
            // nothing.
            StopTween();
        }

        private void OnWidgetMousePressed(object sender, EventArgs e)
        {
            StartTween();
        }

        private void OnWidgetMouseReleased(object sender, EventArgs e)
        {
            StopTween();
        }
    }
}
