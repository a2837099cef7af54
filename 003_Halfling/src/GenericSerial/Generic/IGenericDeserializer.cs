/*
 * Pluggable format-neutral reader: CanRead picks types, and Read builds one through a
 * GenericSerialReader.
 */
using System;

namespace Halfling.Serialization.Generic
{
	public interface IGenericDeserializer
	{
		bool CanRead(Type type);
		object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker);
	}
}
