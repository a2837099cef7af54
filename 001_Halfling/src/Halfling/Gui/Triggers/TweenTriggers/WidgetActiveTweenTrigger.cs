/*
 * Ties the base class tween to the widget's active state: activation starts the weight tween, and
 * deactivation stops it so it plays its out phase.
 */
using System;
using Halfling.Gui.Components.Triggers;

namespace Halfling.Gui.Triggers.TweenTriggers
{
	public class WidgetActiveTweenTrigger : BaseWidgetTweenTrigger
	{
		public WidgetActiveTweenTrigger(AddInfluencersCallback addInfluencers)
			: base(addInfluencers)
		{
		}

		protected WidgetActiveTweenTrigger(WidgetActiveTweenTrigger copyFrom)
			: base(copyFrom)
		{
		}

		public override IWidgetTrigger Clone()
		{
			return new WidgetActiveTweenTrigger(this);
		}

		protected override void OnAttached(Widget widget)
		{
			widget.Activated += OnWidgetActivated;
			widget.Deactivated += OnWidgetDeactivated;

			// Covers a widget that is already active when attached, which would otherwise wait for
			// its next activation.
			if (widget.IsActive)
				StartTween();
		}

		protected override void OnDetached(Widget widget)
		{
			widget.Activated -= OnWidgetActivated;
			widget.Deactivated -= OnWidgetDeactivated;
			// StopTween returns early when no tween is started.
			StopTween();
		}

		private void OnWidgetActivated(object sender, EventArgs e)
		{
			StartTween();
		}

		private void OnWidgetDeactivated(object sender, EventArgs e)
		{
			StopTween();
		}
	}
}
