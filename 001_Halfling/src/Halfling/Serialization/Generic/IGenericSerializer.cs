/*
 * Serializer that reports which types it can write and writes an object of one of them.
 */
using System;

namespace Halfling.Serialization.Generic
{
	public interface IGenericSerializer
	{
		Boolean CanWrite(Type type);
		void Write(GenericSerialWriter writer, Object obj, Type type, ProgressTracker progressTracker);
	}
}
