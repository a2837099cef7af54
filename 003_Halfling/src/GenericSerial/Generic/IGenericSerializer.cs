/*
 * Pluggable format-neutral writer: CanWrite picks types, and Write emits an object through a
 * GenericSerialWriter.
 */
using System;

namespace Halfling.Serialization.Generic
{
	public interface IGenericSerializer
	{
		bool CanWrite(Type type);
		void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker);
	}
}
