using System;

namespace Halfling.Input
{
    /// <summary>
    /// Provides an <see cref="InputInt2Axis"/> that wraps two <see cref="InputIntAxis"/> instances, providing
    /// its axes values.
    /// </summary>
    public partial class WrappingInputInt2Axis : InputInt2Axis
    {
        /// <summary>
        /// Constructs a new <see cref="WrappingInputInt2Axis"/>.
        /// </summary>
        /// <param name="im">The <see cref="InputManager"/> managing this input 2-axis.</param>
        /// <param name="x">The <see cref="InputIntAxis"/> instance delegated to handle the x-axis of this axis.</param>
        /// <param name="y">The <see cref="InputIntAxis"/> instance delegated to handle the y-axis of this axis.</param>
        public WrappingInputInt2Axis(InputManager im, InputIntAxis x, InputIntAxis y)
        {
            if (im == null)
                throw new ArgumentNullException("im");
            if (x == null)
                throw new ArgumentNullException("x");
            if (y == null)
                throw new ArgumentNullException("y");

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
