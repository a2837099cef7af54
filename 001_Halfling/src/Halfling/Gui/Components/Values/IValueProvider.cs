/*
 * Exposes a read-only value and an event for changes to it.
 */
using System;

namespace Halfling.Gui.Components.Values
{
	public interface IValueProvider<TValue>
	{
		event EventHandler<ValueChangedEventArgs<TValue>> ValueChanged;
		TValue Value { get; }
	}
}
