using System.Collections.Generic;

namespace Halfling.Gui.Components.Triggers
{
	// State of the trigger list whose members are in Code/Gui/Components/Triggers/WidgetTriggerManager.cs.
	public partial class WidgetTriggerManager
	{
		private readonly List<IWidgetTrigger> _triggers;
		private readonly Widget _widget;
	}
}
