using System;
using Halfling.ObjectText;

namespace Halfling.Serialization.ObjectText
{
	public interface IObjectTextDeserializer
	{
		bool CanRead(Type type);
		object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker);
	}
}
