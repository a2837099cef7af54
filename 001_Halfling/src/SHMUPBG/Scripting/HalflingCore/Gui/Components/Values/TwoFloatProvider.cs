using System;
using Halfling.Geometry;
using Halfling.Events;

namespace Halfling.Gui.Components.Values
{
    /// <summary>
    /// A 2-dimensional vector provider based on two underlying float providers.
    /// </summary>
    public partial class TwoFloatProvider : IValueProvider<Vector2D>
    {
        /// <summary>
        /// Fired when either value has changed
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<Vector2D>> ValueChanged;

        /// <summary>
        /// The value
        /// </summary>
        public Vector2D Value => new Vector2D(_x.Value, _y.Value);

        /// <summary>
        /// Creates a new two float provider based on the
        /// underlying X and Y float value providers.
        /// </summary>
        public TwoFloatProvider(IValueProvider<float> x, IValueProvider<float> y)
        {
            if (x == null) throw new ArgumentNullException("x");
            if (y == null) throw new ArgumentNullException("y");
            _x = x;
            _y = y;

            WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(x, nameof(x.ValueChanged), OnXValueChanged);
            WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(y, nameof(y.ValueChanged), OnYValueChanged);
        }

        private void OnXValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            ValueChanged?.Invoke(this, new ValueChangedEventArgs<Vector2D>(
                new Vector2D(e.OldValue, _y.Value),
                new Vector2D(e.NewValue, _y.Value)
                ));
        }
        private void OnYValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            ValueChanged?.Invoke(this, new ValueChangedEventArgs<Vector2D>(
                new Vector2D(_x.Value, e.OldValue),
                new Vector2D(_x.Value, e.NewValue)
                ));
        }
    }
}
