// A namespace that serializer files import with `using`. Declaring it empty lets those `using`
// lines resolve; it adds no types.
namespace Halfling.Utility.Reflection { }
