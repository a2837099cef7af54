/*
 * Provides an integer two-axis input built by wrapping two null integer axes.
 */
using Halfling.Geometry;

namespace Halfling.Input.Null
{
    public class NullInputInt2Axis : WrappingInputInt2Axis
    {
        public NullInputInt2Axis(InputManager im)
            : base(im, new NullInputIntAxis(im), new NullInputIntAxis(im))
        {
        }
    }
}
