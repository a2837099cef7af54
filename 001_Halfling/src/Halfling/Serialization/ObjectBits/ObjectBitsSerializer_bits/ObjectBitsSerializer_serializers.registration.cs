using Halfling.Collections;
using Halfling.ObjectBits;
using Halfling.RawBits;

namespace Halfling.Serialization.ObjectBits
{
    public partial class ObjectBitsSerializer
    {
    }
}
