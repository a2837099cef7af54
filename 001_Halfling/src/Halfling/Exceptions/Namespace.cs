// The namespace Halfling.Exceptions is imported by TextEditField, NullAudioManager and EnumSerializer;
// none of them uses a type from it, and no file of the first commit declares one.
namespace Halfling.Exceptions
{
}
