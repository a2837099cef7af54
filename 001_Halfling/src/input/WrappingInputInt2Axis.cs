/*
 * Joins two caller-supplied integer axes as the X and Y of one integer 2-axis under the given
 * manager. The manager and both axes must be non-null, and each is checked before anything is
 * stored.
 */
using System;
using Halfling.Geometry;

namespace Halfling.Input
{
    /// <summary>
    /// An input axis that just wraps two other axis
    /// </summary>
    public partial class WrappingInputInt2Axis : InputInt2Axis
    {
        public WrappingInputInt2Axis(InputManager im, InputIntAxis x, InputIntAxis y)
        {
            if (im == null) { throw new ArgumentNullException(nameof(im)); }
            if (x == null) { throw new ArgumentNullException(nameof(x)); }
            if (y == null) { throw new ArgumentNullException(nameof(y)); }
            
            _im = im;

            X = x;
            Y = y;
        }


        protected sealed override InputManager GetInputManager()
        {
            return _im;
        }
    }
}
