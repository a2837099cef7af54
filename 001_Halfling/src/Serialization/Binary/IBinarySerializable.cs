using System.IO;

namespace Halfling.Serialization.Binary
{
	public interface IBinarySerializable
	{
		void WriteTo(BinarySerializer s, System.IO.BinaryWriter writer, ProgressTracker progressTracker);
	}
}
