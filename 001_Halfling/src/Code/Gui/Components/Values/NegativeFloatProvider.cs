/*
 * Wraps another float provider and reports the negation of its value. The source's change events
 * are re-raised with this instance as sender and both values negated, so a change from 2 to 5
 * arrives as -2 to -5.
 */
using System;

using Halfling.Events;
using Halfling.Graphics;
using Halfling.Gui;

namespace Halfling.Gui.Components.Values
{
    public partial class NegativeFloatProvider : IValueProvider<float>
    {
        public event EventHandler<ValueChangedEventArgs<float>> ValueChanged;

        public float Value
        {
            // Computed from the source on every read, with nothing cached.
            get { return -_valProvider.Value; }
        }

        public NegativeFloatProvider(IValueProvider<float> valProvider)
        {
            if (valProvider == null)
            {
                throw new System.ArgumentNullException("valProvider");
            }
            _valProvider = valProvider;
            WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(_valProvider, "ValueChanged", OnValueChanged);
        }

        private void OnValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new ValueChangedEventArgs<float>(-e.OldValue, -e.NewValue));
            }
        }
    }
}
