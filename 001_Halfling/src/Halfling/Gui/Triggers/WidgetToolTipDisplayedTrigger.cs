/*
 * Reacts to a widget's tooltip being shown. Attaching fetches the widget's tooltip display
 * controller through the given function and subscribes to it, and each display calls the callback
 * with the widget and then raises Triggered. The controller is stored so that detach unsubscribes
 * from the same one.
 */
using System;
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Components.Triggers;

namespace Halfling.Gui.Triggers
{
	public partial class WidgetToolTipDisplayedTrigger : BaseWidgetTrigger
	{
		public WidgetToolTipDisplayedTrigger(Func<Widget, WidgetToolTipDisplayController> getToolTipDisplayController, Action<Widget> onDisplayed)
		{
			if (getToolTipDisplayController == null)
				throw new ArgumentNullException("getToolTipDisplayController");

			if (onDisplayed == null)
				throw new ArgumentNullException("onDisplayed");

			_getToolTipDisplayController = getToolTipDisplayController;
			_onDisplayed = onDisplayed;
		}

		public static WidgetToolTipDisplayedTrigger ForToolTipLabel(Action<ToolTipLabel> onDisplayed)
		{
			if (onDisplayed == null)
				throw new ArgumentNullException("onDisplayed");

			// Both lambdas cast the widget to ToolTipLabel, so attaching this trigger to any other
			// widget type throws InvalidCastException.
			return new WidgetToolTipDisplayedTrigger
			(
				getToolTipDisplayController: w => ((ToolTipLabel)w).ToolTipDisplayController,
				onDisplayed: w => onDisplayed((ToolTipLabel)w)
			);
		}

		public event EventHandler<EventArgs> Triggered;

		public override IWidgetTrigger Clone()
		{
			// Clones share the same two delegates but get their own controller reference, which is
			// set when they are attached.
			return new WidgetToolTipDisplayedTrigger(_getToolTipDisplayController, _onDisplayed);
		}

		protected override void OnAttached(Widget widget)
		{
			_toolTipDisplayController = _getToolTipDisplayController(widget);
			_toolTipDisplayController.ToolTipDisplayed += OnWidgetToolTipDisplayed;
		}

		protected override void OnDetached(Widget widget)
		{
			_toolTipDisplayController.ToolTipDisplayed -= OnWidgetToolTipDisplayed;
			_toolTipDisplayController = null;
		}

		private void OnWidgetToolTipDisplayed(object sender, EventArgs e)
		{
			_onDisplayed(Widget);
			Triggered?.Invoke(this, EventArgs.Empty);
		}
	}
}
