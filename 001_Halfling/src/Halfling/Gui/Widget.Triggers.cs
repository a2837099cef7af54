using Halfling.Gui.Components.Triggers;

namespace Halfling.Gui
{
	// The triggers of a widget (tweens and callbacks that react to its events).
	public partial class Widget
	{
		private WidgetTriggerManager p_triggers;

		/// <summary>The triggers attached to this widget.</summary>
		public WidgetTriggerManager Triggers
		{
			get
			{
				if (p_triggers == null) p_triggers = new WidgetTriggerManager(this);
				return p_triggers;
			}
		}

		partial void CopyTriggersFromPartial(Widget other)
		{
			if (other.p_triggers != null && other.p_triggers.Count > 0)
			{
				Triggers.CopyTriggersFrom(other.p_triggers);
			}
		}
	}
}
