// The namespace Halfling.Exceptions is imported by TextEditField, NullAudioManager and EnumSerializer;
// none of them uses a type from it, and it holds no types.
namespace Halfling.Exceptions
{
}
