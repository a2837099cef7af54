/*
 * Wrapper holds one value and raises ValueChanged with the old and new value, but only when an
 * assignment actually changes it. Equality is checked with object.Equals. It converts implicitly
 * to the wrapped value.
 */
using System;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

namespace Halfling
{
    [Serialization.SerializeContent(Explicit = true)]
    public partial class Wrapper<TValue>
    {
        #region Events

        public event EventHandler<Events.ValueChangedEventArgs<TValue>> ValueChanged;

        #endregion
        #region Properties

        [Serialization.Serialize(Alias = "")]
        public TValue Value
        {
            get { return p_value; }
            set
            {
                // The static object.Equals treats two nulls as equal, so assigning null over null
                // raises no event.
                if (!Equals(p_value, value))
                {
                    var oldValue = p_value;
                    p_value = value;
                    ValueChanged?.Invoke(this, new Events.ValueChangedEventArgs<TValue>(oldValue, Value));
                }
            }
        }

        #endregion
        #region Constructors

        public Wrapper()
        {
        }

        public Wrapper(TValue value)
        {
            // This goes through the setter, but no handler can be subscribed yet, so construction
            // raises no event.
            Value = value;
        }

        #endregion
        #region Members

        public static implicit operator TValue(Wrapper<TValue> rpcv)
        {
            // A null wrapper throws a NullReferenceException when converted.
            return rpcv.Value;
        }

        #endregion
    }
}
