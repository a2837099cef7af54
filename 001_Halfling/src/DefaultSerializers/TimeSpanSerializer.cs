/*
 * Stores a TimeSpan as its tick count, in 100-nanosecond units, through the generic writer and
 * rebuilds it from that long. Only the generic format is handled.
 */
using System;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.DefaultSerializers {
	[DefaultSerializer]
	public class TimeSpanSerializer : IGenericSerializer, IGenericDeserializer {
		public bool CanWrite(Type type) {
			return type == typeof (TimeSpan);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			TimeSpan timeSpan = (TimeSpan) obj;
			// The tick value is written without a key, so Read must take exactly one unnamed long.
			writer.Write(timeSpan.Ticks);
		}

		public bool CanRead(Type type) {
			return type == typeof (TimeSpan);
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			return new TimeSpan(reader.Read<long>());
		}
	}
}
