/*
 * Provides a two-axis input built by wrapping two null single-axis inputs.
 */
using Halfling.Geometry;

namespace Halfling.Input.Null
{
    public class NullInput2Axis : WrappingInput2Axis
    {
        public NullInput2Axis(InputManager im)
            : base(im, new NullInputAxis(im), new NullInputAxis(im))
        {
        }
    }
}
