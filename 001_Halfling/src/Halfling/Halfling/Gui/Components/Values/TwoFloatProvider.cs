using System;
using Halfling.Events;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Values
{
    /// <summary>
    ///     Provides a vector from two float providers.
    /// </summary>
    public partial class TwoFloatProvider
    {
        /// <summary>
        ///     Represents the method that is called when this provider's value changes.
        /// </summary>
        /// <returns>
        ///     An EventHandler for the provider's ValueChanged event. This EventHandler will be triggered when the value from
        ///     either of the existing providers has changed.
        /// </returns>
        public event EventHandler<ValueChangedEventArgs<Vector2D>> ValueChanged;

        /// <summary>
        ///     The current vector built from its x and y components.
        /// </summary>
        public Vector2D Value => new Vector2D(_x.Value, _y.Value);

        /// <summary>
        ///     Creates a new two float provider.
        /// </summary>
        /// <param name="x">The provider for the first component of the vector. Not null.</param>
        /// <param name="y">The provider for the second component of the vector. Not null.</param>
        public TwoFloatProvider(IValueProvider<float> x, IValueProvider<float> y)
        {
            if (x == null) throw new ArgumentNullException(nameof(x));
            if (y == null) throw new ArgumentNullException(nameof(y));

            _x = x;
            _y = y;

            WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(x, nameof(x.ValueChanged), OnXValueChanged);
            WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(y, nameof(y.ValueChanged), OnYValueChanged);
        }

        private void OnXValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            ValueChanged?.Invoke(this,
                new ValueChangedEventArgs<Vector2D>(new Vector2D(e.OldValue, _y.Value),
                    new Vector2D(e.NewValue, _y.Value)));
        }

        private void OnYValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            ValueChanged?.Invoke(this,
                new ValueChangedEventArgs<Vector2D>(new Vector2D(_x.Value, e.OldValue),
                    new Vector2D(_x.Value, e.NewValue)));
        }
    }
}
