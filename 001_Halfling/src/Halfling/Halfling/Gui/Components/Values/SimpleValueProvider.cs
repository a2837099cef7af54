using System;
using Halfling.Events;

namespace Halfling.Gui.Components.Values
{
    /// <summary>
    ///     A simple value provider that provides the same value consistently.
    /// </summary>
    public partial class SimpleValueProvider<TValue>
    {
        /// <summary>
        ///     Represents the method that is called when this provider's value changes.
        /// </summary>
        /// <returns>
        ///     An EventHandler for the provider's ValueChanged event. This EventHandler will be triggered whenever the value
        ///     changes.
        /// </returns>
        public event EventHandler<ValueChangedEventArgs<TValue>> ValueChanged;

        /// <summary>
        ///     The consistent value provided by this provider. Subscribe to ValueChanged to get updates whenever this value
        ///     changes.
        /// </summary>
        public TValue Value
        {
            get => _value;
            set
            {
                if (!Equals(value, _value))
                {
                    var oldVal = _value;
                    _value = value;
                    ValueChanged?.Invoke(_sender, new ValueChangedEventArgs<TValue>(oldVal, value));
                }
            }
        }

        /// <summary>
        ///     Creates a new value provider with the specified value.
        /// </summary>
        /// <param name="value">The value to use.</param>
        /// <param name="sender">The object to use as the sender in ValueChanged events. If null, uses this SimpleValueProvider.</param>
        public SimpleValueProvider(TValue value, object sender)
        {
            _sender = sender ?? this;
            _value = value;
        }
    }
}
