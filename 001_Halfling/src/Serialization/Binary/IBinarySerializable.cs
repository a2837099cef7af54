/*
 * Adds no members; it is the base serializable contract bound to BinarySerializer and
 * BinaryWriter.
 */
using System.IO;

using Halfling.Serialization.Base;

namespace Halfling.Serialization.Binary
{
	public interface IBinarySerializable : IBaseSerializable<BinarySerializer, System.IO.BinaryWriter>
	{
	}
}
