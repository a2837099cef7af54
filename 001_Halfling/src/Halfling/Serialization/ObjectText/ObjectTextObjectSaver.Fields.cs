/*
 * Holds the saver's node and serializer; both are readonly, so they are set only during
 * construction.
 */
using Halfling.ObjectText;

namespace Halfling.Serialization.ObjectText
{
	public partial class ObjectTextObjectSaver
	{
		private readonly IOTNode _node;
		private readonly ObjectTextSerializer _serializer;
	}
}
