using System;
using Halfling.Events;

namespace Halfling.Gui.Components.Values
{
    /// <summary>
    ///     Provides the negative of values from an existing provider.
    /// </summary>
    public partial class NegativeFloatProvider
    {
        /// <summary>
        ///     Represents the method that is called when this provider's value changes.
        /// </summary>
        /// <returns>
        ///     An EventHandler for the provider's ValueChanged event. This EventHandler will be triggered when the value from
        ///     the existing provider has changed.
        /// </returns>
        public event EventHandler<ValueChangedEventArgs<float>> ValueChanged;

        /// <summary>
        ///     The negative of the existing provider's value.
        /// </summary>
        public float Value => -_valProvider.Value;

        /// <summary>
        ///     Creates a new negative float provider.
        /// </summary>
        /// <param name="valProvider">The existing value provider. Not null.</param>
        public NegativeFloatProvider(IValueProvider<float> valProvider)
        {
            if (valProvider == null) throw new ArgumentNullException(nameof(valProvider));

            _valProvider = valProvider;
            WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(_valProvider, nameof(_valProvider.ValueChanged), OnValueChanged);
        }

        private void OnValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            ValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(-e.OldValue, -e.NewValue));
        }
    }
}
