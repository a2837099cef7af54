using System;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.ObjectText
{
	public partial class ObjectTextSerializer
	{
		#region Generic serializer

		/// <summary>
		/// Makes a serializer that inherits the base serializer's and adds the custom serializers and deserializers that
		/// are registered with the generic serializer (they run before the inherited ones).
		/// </summary>
		public ObjectTextSerializer(ObjectTextSerializer baseSerializer, GenericSerializer genericSerializer)
			: base(baseSerializer)
		{
			RegisterGenericSerializer(genericSerializer);
		}

		/// <summary>
		/// Makes a serializer with the default serializers and the custom serializers and deserializers that are
		/// registered with the generic serializer.
		/// </summary>
		public ObjectTextSerializer(GenericSerializer genericSerializer)
			: base(true)
		{
			RegisterGenericSerializer(genericSerializer);
		}

		private void RegisterGenericSerializer(GenericSerializer genericSerializer)
		{
			if (genericSerializer == null)
				throw new ArgumentNullException(nameof(genericSerializer));

			var bridge = new GenericSerializerBridge(genericSerializer);
			RegisterCustomSerializer((IGenericSerializer)bridge);
			RegisterCustomDeserializer((IGenericDeserializer)bridge);
		}

		/// <summary>
		/// Hands the types that a <see cref="GenericSerializer"/> has custom serializers for on to it.
		/// </summary>
		private class GenericSerializerBridge : IGenericSerializer, IGenericDeserializer
		{
			private readonly GenericSerializer _genericSerializer;

			public GenericSerializerBridge(GenericSerializer genericSerializer)
			{
				_genericSerializer = genericSerializer;
			}

			public bool CanWrite(Type type)
			{
				return _genericSerializer.HasCustomSerializer(type);
			}

			public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
			{
				_genericSerializer.UseCustomSerializer(writer, obj, type, progressTracker);
			}

			public bool CanRead(Type type)
			{
				return _genericSerializer.HasCustomDeserializer(type);
			}

			public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
			{
				return _genericSerializer.UseCustomDeserializer(reader, type, progressTracker);
			}
		}

		#endregion
	}
}
