using System;
using System.Collections.Generic;

namespace Halfling.Gui.Components.Toggles
{
	// State of the toggle collection whose members are in Halfling/Halfling/Gui/Components/Toggles/ActiveStateToggleCollection.cs.
	public partial class ActiveStateToggleCollection
	{
		private readonly Dictionary<IActiveStateToggled, ToggleWithCallback> _toggles;

		private partial class ToggleWithCallback
		{
			public readonly IToggle Toggle;
			public readonly EventHandler<EventArgs> Callback;
		}

		public partial class ObjectCollection
		{
			private readonly ActiveStateToggleCollection _wct;
		}

		public partial class ToggleCollection
		{
			private readonly ActiveStateToggleCollection _wct;
		}
	}
}
