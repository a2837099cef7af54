using System;

namespace Halfling
{
    [Serialization.ReflectiveSerializable(Explicit = true)]
    public partial class Wrapper<TValue>
    {
        /// <summary>
        /// Event invoked when the value is changed. Event args will contain the before and after values.
        /// </summary>
        public event EventHandler<Events.ValueChangedEventArgs<TValue>> ValueChanged;
        /// <summary>
        /// Wrap
        /// </summary>
        [Serialization.Serial]
        public TValue Value
        {
            get => p_value;
            set
            {
                if (!Equals(p_value, value))
                {
                    var before = p_value;
                    p_value = value;
                    ValueChanged?.Invoke(this, new Events.ValueChangedEventArgs<TValue>(before, Value));
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Wrapper{TValue}"/> with no initial value.
        /// </summary>
        public Wrapper()
        {
        }
        /// <summary>
        /// Initializes a new instance of <see cref="Wrapper{TValue}"/> with an initial value.
        /// </summary>
        public Wrapper(TValue value)
        {
            Value = value;
        }

        public static implicit operator TValue(Wrapper<TValue> rpcv)
        {
            return rpcv.Value;
        }
    }
}
