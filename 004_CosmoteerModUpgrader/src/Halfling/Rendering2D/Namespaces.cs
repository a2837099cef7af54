// Program.cs imports Halfling.Rendering2D, a namespace that no type of HalflingCore is in (empty namespaces are not
// carried in an assembly). Declaring it here lets that `using` line resolve; it adds no types.
namespace Halfling.Rendering2D { }
