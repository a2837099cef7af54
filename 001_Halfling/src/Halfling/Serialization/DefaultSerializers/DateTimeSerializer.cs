/*
 * Stores a DateTime as two named values, its Kind and its Ticks, through the generic writer, and
 * rebuilds it from those same two names when reading.
 */
using System;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// This class is a generic serializer for system-defined <see cref="DateTime"/> data.
    /// </summary>
    [DefaultSerializer]
    public class DateTimeSerializer : IGenericSerializer, IGenericDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(DateTime);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            DateTime date = (DateTime)obj;
            // Kind is saved because Ticks alone do not say whether the time is UTC, local or
            // unspecified, so that would be lost on reading.
            writer.Write("Kind", date.Kind);
            writer.Write("Ticks", date.Ticks);
        }

        public bool CanRead(Type type)
        {
            return type == typeof(DateTime);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            DateTimeKind kind = reader.Read<DateTimeKind>("Kind");
            long ticks = reader.Read<Int64>("Ticks");
            // The DateTime constructor throws if ticks fall outside the DateTime range or if kind
            // is not a defined DateTimeKind value.
            return new DateTime(ticks, kind);
        }
    }

}
