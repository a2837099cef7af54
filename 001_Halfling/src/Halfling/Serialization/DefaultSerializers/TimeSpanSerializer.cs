/*
 * Stores TimeSpan values as their tick count in the generic form and as invariant-culture text in
 * object text. The "c" format round-trips through TimeSpan.Parse: 1 day 2 hours 3 minutes 4
 * seconds becomes "1.02:03:04" and reads back as the same value.
 */
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

using System;
using System.Globalization;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class TimeSpanSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type) => type == typeof(TimeSpan);
        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            var timeSpan = (TimeSpan) obj;
            // The tick count keeps the full 100-nanosecond precision, which the reader turns
            // straight back into a TimeSpan.
            writer.Write(timeSpan.Ticks);
        }
        public void Write(ObjectTextSerializer s, IOTNode dest, object obj, Type type, ProgressTracker progressTracker)
        {
            var timeSpan = (TimeSpan) obj;
            var text = timeSpan.ToString("c", CultureInfo.InvariantCulture);
            s.Write(dest, text);
        }

        public bool CanRead(Type type) => type == typeof(TimeSpan);
        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            var ticks = reader.Read<long>();
            return new TimeSpan(ticks);
        }
        public object Read(ObjectTextSerializer s, IOTNode source, Type type, ProgressTracker progressTracker)
        {
            var text = s.Read<string>(source);
            return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
