/*
 * Adds no members; it combines the BinaryReader-based base deserializer with the ObjectBits and
 * ObjectText deserializer contracts.
 */
using System;

using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.Binary
{
	public interface IBinaryDeserializer : IBaseDeserializer<BinarySerializer, System.IO.BinaryReader>, IObjectBitsDeserializer, IObjectTextDeserializer
	{
	}
}
