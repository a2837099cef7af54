/*
 * Handles closed Nullable<T> types by passing the value back to the calling serializer with the
 * underlying type T. Only the binary format adds its own presence marker. The object-bits and text
 * paths pass the value straight on, so how an absent value is stored there depends on that
 * serializer.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.IO;

namespace Halfling.Serialization.DefaultSerializers
{
	[DefaultSerializer]
	public class NullableSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			// The checks exclude open forms such as Nullable<> itself, which
			// GetGenericTypeDefinition would also match.
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Nullable<>);
		}
		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			// A boxed nullable with no value is null, and one with a value boxes as T, so obj can
			// be passed on as the underlying type.
			bool hasValue = (obj != null);

			writer.Write(hasValue);

			if (hasValue)
				s.Write(writer, obj, Nullable.GetUnderlyingType(type), WriteFlags.None, progressTracker);
		}
		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			s.Write(node, obj, Nullable.GetUnderlyingType(type), WriteFlags.None, progressTracker);
		}
		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			s.Write(node, obj, Nullable.GetUnderlyingType(type), WriteFlags.None, progressTracker);
		}

		public bool CanRead(Type type)
		{
			return type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Nullable<>);
		}
		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
		{
			// The bool must be read before the value, in the same order Write uses.
			bool hasValue = reader.ReadBoolean();

			if (hasValue)
				return s.Read(reader, Nullable.GetUnderlyingType(type), ReadFlags.None, progressTracker);
			else
				return null;
		}
		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
		{
			return s.Read(node, Nullable.GetUnderlyingType(type), ReadFlags.None, progressTracker);
		}
		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
		{
			return s.Read(node, Nullable.GetUnderlyingType(type));
		}
	}
}
