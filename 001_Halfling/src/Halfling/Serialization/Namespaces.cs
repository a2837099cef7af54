// A namespace that serializer files import with `using` but that no file of the first commit declares. Declaring it
// empty lets those `using` lines resolve; it adds no types.
namespace Halfling.Utility.Reflection { }
