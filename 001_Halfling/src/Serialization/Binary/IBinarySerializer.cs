/*
 * Adds no members; it combines the BinaryWriter-based base serializer with the ObjectBits and
 * ObjectText serializer contracts.
 */
using System;

using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.Binary
{
	public interface IBinarySerializer : IBaseSerializer<BinarySerializer, System.IO.BinaryWriter>, IObjectBitsSerializer, IObjectTextSerializer
	{
	}
}
