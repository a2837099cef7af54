using System;
using System.Linq;

namespace Halfling.Serialization.Generic
{
	public partial class GenericSerializer
	{
		#region Registered serializers

		/// <summary>
		/// The first custom serializer for the type that was registered by hand (not one of the [DefaultSerializer]
		/// ones), here or in the base serializer; null if there is none.
		/// </summary>
		internal IGenericSerializer FindRegisteredSerializer(Type type)
		{
			IGenericSerializer found = _customSerializers.FirstOrDefault(s => !IsDefault(s) && s.CanWrite(type));
			return found ?? _baseSerializer?.FindRegisteredSerializer(type);
		}

		/// <summary>
		/// The first custom deserializer for the type that was registered by hand (not one of the [DefaultSerializer]
		/// ones), here or in the base serializer; null if there is none.
		/// </summary>
		internal IGenericDeserializer FindRegisteredDeserializer(Type type)
		{
			IGenericDeserializer found = _customDeserializers.FirstOrDefault(d => !IsDefault(d) && d.CanRead(type));
			return found ?? _baseSerializer?.FindRegisteredDeserializer(type);
		}

		private static bool IsDefault(object serializer)
		{
			return Attribute.IsDefined(serializer.GetType(), typeof(DefaultSerializerAttribute));
		}

		#endregion
	}
}
