using System.IO;

using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.Binary
{
	public interface IBinarySerializable : IBaseSerializable<BinarySerializer, System.IO.BinaryWriter>, IObjectBitsSerializable, IObjectTextSerializable
	{
	}
}
