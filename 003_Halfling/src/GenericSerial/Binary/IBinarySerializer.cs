/*
 * Pluggable binary writer: CanWrite picks the types it handles, and Write emits one object to the
 * stream.
 */
using System;
using System.IO;

namespace Halfling.Serialization.Binary
{
	public interface IBinarySerializer
	{
		bool CanWrite(Type type);
		void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker);
	}
}
