/*
 * Starts the base class weight tween when the widget's SelfActive flag turns on and stops it when
 * the flag turns off, listening only while attached.
 */
using System;
using Halfling.Gui.Components.Triggers;

namespace Halfling.Gui.Triggers.TweenTriggers
{
	public class WidgetSelfActiveTweenTrigger : BaseWidgetTweenTrigger
	{
		public WidgetSelfActiveTweenTrigger(AddInfluencersCallback addInfluencers)
			: base(addInfluencers)
		{
		}

		protected WidgetSelfActiveTweenTrigger(WidgetSelfActiveTweenTrigger copyFrom)
			: base(copyFrom)
		{
		}

		public override IWidgetTrigger Clone()
		{
			return new WidgetSelfActiveTweenTrigger(this);
		}

		protected override void OnAttached(Widget widget)
		{
			widget.SelfActivated += OnWidgetSelfActivated;
			widget.SelfDeactivated += OnWidgetSelfDeactivated;

			// Starts at once if the widget is already self-active when attached, since no
			// SelfActivated event will come.
			if (widget.SelfActive)
				StartTween();
		}

		protected override void OnDetached(Widget widget)
		{
			widget.SelfActivated -= OnWidgetSelfActivated;
			widget.SelfDeactivated -= OnWidgetSelfDeactivated;
			// Lets the tween fade out instead of staying on; it does nothing if not started.
			StopTween();
		}

		private void OnWidgetSelfActivated(object sender, EventArgs e)
		{
			StartTween();
		}

		private void OnWidgetSelfDeactivated(object sender, EventArgs e)
		{
			StopTween();
		}
	}
}
