/*
 * Deserializer that reports which types it can read and reads an object of one of them.
 */
using System;

namespace Halfling.Serialization.Generic
{
	public interface IGenericDeserializer
	{
		Boolean CanRead(Type type);
		Object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker);
	}
}
