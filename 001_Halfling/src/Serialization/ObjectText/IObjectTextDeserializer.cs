/*
 * CanRead reports whether a type is handled; Read returns an object of that type from an
 * ObjectText node.
 */
using System;
using Halfling.ObjectText;

namespace Halfling.Serialization.ObjectText
{
	public interface IObjectTextDeserializer
	{
		Boolean CanRead(Type type);
		Object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker);
	}
}
