using System;
using Halfling.Geometry;
using Halfling.Events;

namespace Halfling.Gui.Components.Values
{
    /// <summary>
    /// A float provider which watches another float provider and whenever
    /// the float value changes, this will reflect the negated value.
    /// </summary>
    public partial class NegativeFloatProvider : IValueProvider<float>
    {
        /// <summary>
        /// Fired when the value has changed
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<float>> ValueChanged;

        /// <summary>
        /// The value
        /// </summary>
        public float Value => -_valProvider.Value;

        /// <summary>
        /// Creates a new negative float provider from the
        /// value provider given.
        /// 
        /// Whenever the specified value provider changes, the negated
        /// value will change as well.
        /// </summary>
        public NegativeFloatProvider(IValueProvider<float> valProvider)
        {
            if (valProvider == null) throw new ArgumentNullException("valProvider");
            _valProvider = valProvider;

            WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(_valProvider, nameof(_valProvider.ValueChanged), OnValueChanged);
        }

        private void OnValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            ValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(-e.OldValue, -e.NewValue));
        }
    }
}
