namespace Halfling.Serialization.ObjectText
{
	/// <summary>
	/// The name that the default serializers and the script manager give to a custom ObjectText serializer.
	/// </summary>
	public interface IOTNodeSerializer : IObjectTextSerializer
	{
	}

	/// <summary>
	/// The name that the default serializers and the script manager give to a custom ObjectText deserializer.
	/// </summary>
	public interface IOTNodeDeserializer : IObjectTextDeserializer
	{
	}
}
