/*
 * Contract for objects that write themselves to a GenericSerialWriter with progress tracking.
 */
namespace Halfling.Serialization.Generic
{
	public interface IGenericSerializable
	{
		void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker);
	}
}
