/*
 * Exposes an on/off toggle state and an event raised when it changes.
 */
using System;

namespace ZennoVik.Ships.Parts
{
	interface IPartComponentToggle
	{
		event System.EventHandler<EventArgs> ToggleChanged;

		bool IsToggleOn { get; }
	}
}
