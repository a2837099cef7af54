using System;
using Halfling.ObjectText;

namespace Halfling.Serialization.ObjectText
{
	public interface IObjectTextSerializer
	{
		bool CanWrite(Type type);
		void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker);
	}
}
