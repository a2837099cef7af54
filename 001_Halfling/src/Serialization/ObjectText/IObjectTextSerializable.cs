/*
 * Binds the base serializable contract to ObjectTextSerializer and IOTNode nodes.
 */
using Halfling.ObjectText;
using Halfling.Serialization.Base;

namespace Halfling.Serialization.ObjectText
{
	public interface IObjectTextSerializable : IBaseSerializable<ObjectTextSerializer, IOTNode>
	{
	}
}
