using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
	// TargetBlendMode implements these explicitly in HalflingCore/Graphics/TargetBlendMode.cs; its declaration lists only
	// the binary ones.
	public partial struct TargetBlendMode :
		IBaseSerializable<ObjectTextSerializer, IOTNode>,
		IBaseContentDeserializable<ObjectTextSerializer, IOTNode>,
		IBaseSerializable<ObjectBitsSerializer, OBNode>,
		IBaseContentDeserializable<ObjectBitsSerializer, OBNode>
	{
	}
}
