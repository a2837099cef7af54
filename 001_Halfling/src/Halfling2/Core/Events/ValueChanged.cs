using System;

namespace Halfling.Events
{
    /// <summary>
    /// Event arguments for value-changed events.
    /// </summary>
    /// <typeparam name="TValue">The type of the changed value</typeparam>
    public partial class ValueChangedEventArgs<TValue>
        : EventArgs
    {
        /// <summary>
        /// Constructs value-changed event arguments.
        /// </summary>
        /// <param name="oldValue">The old, now changed, value</param>
        /// <param name="newValue">The new value, that the value has been changed to</param>
        public ValueChangedEventArgs(TValue oldValue, TValue newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
