namespace Halfling.Serialization.ObjectBits
{
	/// <summary>
	/// The name that the default serializers give to a custom ObjectBits serializer.
	/// </summary>
	public interface IOBNodeSerializer : IObjectBitsSerializer
	{
	}

	/// <summary>
	/// The name that the default serializers give to a custom ObjectBits deserializer.
	/// </summary>
	public interface IOBNodeDeserializer : IObjectBitsDeserializer
	{
	}
}
