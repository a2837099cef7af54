using System;

namespace Halfling.Serialization.Binary
{
	public interface IBinarySerializer
	{
		Boolean CanWrite(Type type);
		void Write(BinarySerializer s, System.IO.BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker);
	}
}
