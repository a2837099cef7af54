/*
 * Declares a parameterless hook that types implement for reflective deserialization.
 */
namespace Halfling.Serialization
{
	public interface IAfterReflectiveDeserialize
	{
		void AfterReflectiveDeserialize();
	}
}
