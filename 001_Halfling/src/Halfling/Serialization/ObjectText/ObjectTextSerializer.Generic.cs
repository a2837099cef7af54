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

			// Ahead of the default generic serializers of the same level (the specific ones still go first).
			var bridge = new GenericSerializerBridge(genericSerializer);
			RegisterCustomSerializer(bridge, 1);
			RegisterCustomDeserializer(bridge, 1);
		}

		/// <summary>
		/// Hands the types that a <see cref="GenericSerializer"/> has custom serializers for (registered by hand: its
		/// default ones are this serializer's defaults too) on to them.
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
				return _genericSerializer.FindRegisteredSerializer(type) != null;
			}

			public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
			{
				_genericSerializer.FindRegisteredSerializer(type).Write(writer, obj, type, progressTracker);
			}

			public bool CanRead(Type type)
			{
				return _genericSerializer.FindRegisteredDeserializer(type) != null;
			}

			public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
			{
				return _genericSerializer.FindRegisteredDeserializer(type).Read(reader, type, progressTracker);
			}
		}

		#endregion
	}
}
