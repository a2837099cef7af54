/*
 * Holds a root node and a path string for an `OTSymLink`, both readonly.
 */
namespace Halfling.ObjectText
{
	public partial class OTSymLink
	{
		private readonly IOTNode _root;
		private readonly string _path;
	}
}
