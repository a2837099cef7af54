/*
 * Exposes a read-only on/off state and an event raised when it changes.
 */
using System;

namespace Halfling.Gui.Components.Toggles
{
	public interface IToggle
	{
		event EventHandler<EventArgs> IsOnChanged;

		bool IsOn
		{
			get;
		}
	}
}
