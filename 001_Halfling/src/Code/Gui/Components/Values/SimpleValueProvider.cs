using System;

using Halfling.Events;
using Halfling.Graphics;
using Halfling.Gui;

namespace Halfling.Gui.Components.Values
{
    /// <summary>
    /// Represents a simple IValueProvider that allows setting the value.
    /// </summary>
    public partial class SimpleValueProvider<TValue> : IValueProvider<TValue>
    {
        /// <summary>
        /// Occurs when the value being provided changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<TValue>> ValueChanged;

        /// <summary>
        /// Gets or sets the value being provided by this provider, and raises a ValueChanged event if the value changes.
        /// </summary>
        public TValue Value
        {
            get { return _value; }
            set
            {
                if (!Object.Equals(value, _value))
                {
                    TValue oldValue = _value;
                    _value = value;
                    if (ValueChanged != null)
                    {
                        ValueChanged(_sender, new ValueChangedEventArgs<TValue>(oldValue, value));
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a SimpleValueProvider with an initial value, and the sender to use for ValueChanged events.
        /// If sender is null, this instance is used.
        /// </summary>
        public SimpleValueProvider(TValue value, object sender)
        {
            _sender = sender ?? this;
            _value = value;
        }
    }
}
