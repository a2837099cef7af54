/*
 * Pluggable binary reader: CanRead picks the types it handles, and Read rebuilds one value from
 * the stream.
 */
using System;
using System.IO;

namespace Halfling.Serialization.Binary
{
	public interface IBinaryDeserializer
	{
		bool CanRead(Type type);
		object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker);
	}
}
