// Namespaces that engine files import with `using` but that hold no types.
// Declaring them (empty) lets those files compile. Only names that shadow no type are listed here:
// an empty Halfling.Math or Halfling.Stream, say, would hide System.Math or System.IO.Stream for every
// file inside namespace Halfling.

namespace Halfling.Core
{
}

namespace Halfling.Geometry.Shapes
{
}

namespace Halfling.Serialization.Encrypt
{
}
