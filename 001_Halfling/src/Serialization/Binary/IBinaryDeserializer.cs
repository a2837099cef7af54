using System;

namespace Halfling.Serialization.Binary
{
	public interface IBinaryDeserializer
	{
		Boolean CanRead(Type type);
		Object Read(BinarySerializer s, System.IO.BinaryReader reader, Type type, ProgressTracker progressTracker);
	}
}
