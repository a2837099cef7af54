/*
 * Exposes only a Triggered event and holds no state.
 */
using System;

namespace ZennoVik.Ships.Parts
{
	interface IPartComponentTrigger
	{
		event System.EventHandler<EventArgs> Triggered;
	}
}
