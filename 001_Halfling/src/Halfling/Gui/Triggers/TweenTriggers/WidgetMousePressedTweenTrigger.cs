/*
 * Runs the base class tween while a chosen mouse button is held on the widget: a press starts the
 * weight tween and the release stops it. The button is kept so that the same one is unregistered
 * on detach and carried into clones.
 */
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Triggers;
using Halfling.Input;
using System;

namespace Halfling.Gui.Triggers.TweenTriggers
{
	public partial class WidgetMousePressedTweenTrigger : BaseWidgetTweenTrigger
	{
		public WidgetMousePressedTweenTrigger(IInputButton mouseButton, AddInfluencersCallback addInfluencers)
			: base(addInfluencers)
		{
			if (mouseButton == null)
				throw new ArgumentNullException("mouseButton");

			_btn = mouseButton;
		}

		protected WidgetMousePressedTweenTrigger(WidgetMousePressedTweenTrigger copyFrom)
			: base(copyFrom)
		{
			_btn = copyFrom._btn;
		}

		public override IWidgetTrigger Clone()
		{
			return new WidgetMousePressedTweenTrigger(this);
		}

		protected override void OnAttached(Widget widget)
		{
			widget.RegisterMouseButtonPressed(_btn, OnWidgetMousePressed);
			widget.RegisterMouseButtonReleased(_btn, OnWidgetMouseReleased);
		}

		protected override void OnDetached(Widget widget)
		{
			widget.UnregisterMouseButtonPressed(_btn, OnWidgetMousePressed);
			widget.UnregisterMouseButtonReleased(_btn, OnWidgetMouseReleased);
			// Ends the tween on detach, because the release handler is gone and could no longer
			// stop it.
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
