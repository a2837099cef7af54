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
            var obj2 = (TimeSpan) obj;
            writer.Write(obj2.Ticks);
        }
        public void Write(ObjectTextSerializer s, IOTNode dest, object obj, Type type, ProgressTracker progressTracker)
        {
            var obj2 = (TimeSpan) obj;
            var str = obj2.ToString("c", CultureInfo.InvariantCulture);
            s.Write(dest, str);
        }

        public bool CanRead(Type type) => type == typeof(TimeSpan);
        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            var res = reader.Read<long>();
            return new TimeSpan(res);
        }
        public object Read(ObjectTextSerializer s, IOTNode source, Type type, ProgressTracker progressTracker)
        {
            var str = s.Read<string>(source);
            return TimeSpan.Parse(str, CultureInfo.InvariantCulture);
        }
    }
}
