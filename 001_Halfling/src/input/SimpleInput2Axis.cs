/*
 * A two-dimensional float axis built from two SimpleInputAxis, one per component, which the caller
 * drives by pushing whole vectors. Update(value) shifts each component's current value into its
 * previous one. The two-argument form sets both outright, for example to reset the history.
 */
using System;
using Halfling.Geometry;

namespace Halfling.Input
{
    public partial class SimpleInput2Axis : Input2Axis
    {
        public override InputAxis X => _x;
        public override InputAxis Y => _y;

        public SimpleInput2Axis(InputManager im, Vector2D value = default, Vector2D prevValue = default)
        {
            if (im == null) { throw new ArgumentNullException(nameof(im)); }
            
            _im = im;
            _x = new SimpleInputAxis(im, value.X, prevValue.X);
            _y = new SimpleInputAxis(im, value.Y, prevValue.Y);
        }

        public void Update(Vector2D value)
        {
            _x.Update(value.X);
            _y.Update(value.Y);
        }
        public void Update(Vector2D value, Vector2D prevValue)
        {
            _x.Update(value.X, prevValue.X);
            _y.Update(value.Y, prevValue.Y);
        }

        protected sealed override InputManager GetInputManager()
        {
            return _im;
        }
    }
}
