/*
 * Combines two float providers into a single provider of a 2D vector, with x as the first
 * component and y as the second. Each read of Value builds the vector from both components, and a
 * change in either component is re-raised as a vector change. The handlers are attached to each
 * source's "ValueChanged" event by name through WeakEventHandler.
 */
using System;

using Halfling.Events;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;

namespace Halfling.Gui.Components.Values
{
    public partial class TwoFloatProvider : IValueProvider<Vector2D>
    {
        public event EventHandler<ValueChangedEventArgs<Vector2D>> ValueChanged;

        public Vector2D Value
        {
            // A new vector is built on each read, so it always reflects both components' current
            // values.
            get { return new Vector2D(_x.Value, _y.Value); }
        }

        /// <summary>
        /// Initializes a TwoFloatProvider with x and y providers.
        /// </summary>
        public TwoFloatProvider(IValueProvider<float> x, IValueProvider<float> y)
        {
            // x is checked before y, so when both are null the exception names "x".
            if (x == null)
            {
                throw new System.ArgumentNullException("x");
            }
            if (y == null)
            {
                throw new System.ArgumentNullException("y");
            }
            _x = x;
            _y = y;
            // The fields are assigned before subscribing because the handlers read _x and _y.
            WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(x, "ValueChanged", OnXValueChanged);
            WeakEventHandler.Subscribe<IValueProvider<float>, ValueChangedEventArgs<float>>(y, "ValueChanged", OnYValueChanged);
        }

        private void OnXValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            // The event is raised only when there are subscribers.
            if (ValueChanged != null)
            {
                // Only x changed, so y's current value fills both vectors; for example, x going
                // 1→3 with y at 5 reports (1,5)→(3,5).
                ValueChanged(this, new ValueChangedEventArgs<Vector2D>(new Vector2D(e.OldValue, _y.Value), new Vector2D(e.NewValue, _y.Value)));
            }
        }

        private void OnYValueChanged(object sender, ValueChangedEventArgs<float> e)
        {
            if (ValueChanged != null)
            {
                // This mirrors the x handler, with x's current value held fixed in both the old
                // and new vectors.
                ValueChanged(this, new ValueChangedEventArgs<Vector2D>(new Vector2D(_x.Value, e.OldValue), new Vector2D(_x.Value, e.NewValue)));
            }
        }
    }
}
