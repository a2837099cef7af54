/*
 * Binds the base deserializer contract to ObjectTextSerializer and IOTNode nodes.
 */
using System;
using Halfling.ObjectText;
using Halfling.Serialization.Base;

namespace Halfling.Serialization.ObjectText
{
	public interface IObjectTextDeserializer : IBaseDeserializer<ObjectTextSerializer, IOTNode>
	{
	}
}
