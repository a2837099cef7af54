/*
 * Value provider that also exposes a minimum and a maximum value, each with its own change event.
 */
using System;

namespace Halfling.Gui.Components.Values
{
	public interface IRangedValueProvider<TValue> : IValueProvider<TValue>
	{
		event EventHandler<ValueChangedEventArgs<TValue>> MinValueChanged;
		event EventHandler<ValueChangedEventArgs<TValue>> MaxValueChanged;

		TValue MinValue
		{
			get;
		}
		TValue MaxValue
		{
			get;
		}
	}
}
