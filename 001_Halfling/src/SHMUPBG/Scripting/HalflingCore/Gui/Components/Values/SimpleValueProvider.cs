using System;
using Halfling.Geometry;
using Halfling.Events;

namespace Halfling.Gui.Components.Values
{
    /// <summary>
    /// A simple value provider which simply stores a value and allows for
    /// events to fire when the value changes.
    /// </summary>
    public partial class SimpleValueProvider<TValue> : IValueProvider<TValue>
    {
        /// <summary>
        /// Fired when the value has changed
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<TValue>> ValueChanged;

        /// <summary>
        /// The value
        /// </summary>
        public TValue Value
        {
            get => _value;
            set
            {
                if(!Object.Equals(value, _value))
                {
                    TValue oldCenter = _value;
                    _value = value;
                    ValueChanged?.Invoke(_sender, new ValueChangedEventArgs<TValue>(oldCenter, value));
                }
            }
        }

        /// <summary>
        /// Creates a new simple value provider. Specify the initial value
        /// as well as the sender of the event (if not specified, the sender will be this instance).
        /// </summary>
        public SimpleValueProvider(TValue value, object sender)
        {
            _sender = sender ?? this;
            _value = value;
        }
    }
}
