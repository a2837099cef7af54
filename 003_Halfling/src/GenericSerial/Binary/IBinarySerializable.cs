/*
 * Lets a type write itself to a binary stream while reporting progress.
 */
using System.IO;

namespace Halfling.Serialization.Binary
{
	public interface IBinarySerializable
	{
		void WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker);
	}
}
