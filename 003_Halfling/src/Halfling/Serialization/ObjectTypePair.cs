/*
 * Serializes an arbitrary object together with its runtime Type. WriteTo emits "Type" and then
 * "Data", and the reader constructor reads them in the same order, using the stored Type to decode
 * Data.
 */
using System;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization
{
	public class ObjectTypePair : IGenericSerializable
	{
		public object Object { get; private set; }

		public ObjectTypePair(object obj)
		{
			Object = obj;
		}

		public ObjectTypePair(GenericSerialReader reader, ProgressTracker progressTracker)
		{
			Type type = reader.Read<Type>("Type", progressTracker: null);
			Object = reader.Read("Data", type, progressTracker: progressTracker);
		}

		public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			// Object must be non-null here because GetType is called on it; progress is tracked
			// only for Data.
			writer.Write("Type", (object)Object.GetType(), progressTracker: null);
			writer.Write("Data", Object, progressTracker: progressTracker);
		}
	}
}
