/*
 * Runs a caller-supplied action when the attached widget raises Activated, then raises Triggered;
 * the subscription lasts from attach to detach.
 */
using System;

using Halfling.Gui.Components.Triggers;


namespace Halfling.Gui.Triggers
{
	public partial class WidgetActivatedTrigger : BaseWidgetTrigger
	{
		public event EventHandler<EventArgs> Triggered;

		public WidgetActivatedTrigger(Action<Widget> onActivated)
		{
			if (onActivated == null)
				throw new ArgumentNullException(nameof(onActivated));

			_onActivated = onActivated;
		}

		/// <summary>
		/// The clone shares the same action delegate but starts unattached, so the copy can be
		/// attached to another widget.
		/// </summary>
		public override IWidgetTrigger Clone()
		{
			return new WidgetActivatedTrigger(_onActivated);
		}

		protected override void OnAttached(Widget widget)
		{
			widget.Activated += OnWidgetActivated;
		}

		protected override void OnDetached(Widget widget)
		{
			widget.Activated -= OnWidgetActivated;
		}

		private void OnWidgetActivated(object sender, EventArgs e)
		{
			_onActivated(Widget);
			Triggered?.Invoke(this, EventArgs.Empty);
		}
	}
}
