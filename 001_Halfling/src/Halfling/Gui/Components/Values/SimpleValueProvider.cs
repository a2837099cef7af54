/*
 * Stores a value and raises ValueChanged only when a set differs by Equals, passing old and new
 * values with the given sender, or with itself when sender is null.
 */
using System;
using Halfling.Events;

namespace Halfling.Gui.Components.Values
{
	public partial class SimpleValueProvider<TValue>
	{
		public event EventHandler<ValueChangedEventArgs<TValue>> ValueChanged;

		public TValue Value
		{
			get => _value;
			set
			{
				if (!Equals(value, _value))
				{
					var oldValue = _value;
					_value = value;
					ValueChanged?.Invoke(_sender, new ValueChangedEventArgs<TValue>(oldValue, value));
				}
			}
		}
		
		public SimpleValueProvider(TValue value, object sender)
		{
			_sender = sender ?? this;
			_value = value;
		}
	}
}
