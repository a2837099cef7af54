/*
 * Lets a type write itself into an INode through an ObjectTextSerializer, reporting progress.
 */
using Halfling.ObjectText;

namespace Halfling.Serialization.ObjectText
{
	public interface IObjectTextSerializable
	{
		void WriteTo(ObjectTextSerializer s, INode node, ProgressTracker progressTracker);
	}
}
