using Halfling.ObjectText;
using Halfling.Serialization.Base;

namespace Halfling.Serialization.ObjectText
{
	/// <summary>
	/// Writes and reads the object text of the types it accepts (e.g. AnchorPresets.Serializer, which writes preset names).
	/// </summary>
	public interface ISerializer : IBaseSerializer<ObjectTextSerializer, IOTNode>, IBaseDeserializer<ObjectTextSerializer, IOTNode>
	{
	}
}
