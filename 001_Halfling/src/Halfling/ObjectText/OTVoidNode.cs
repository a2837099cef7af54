using System;
using System.Text;

namespace Halfling.ObjectText
{
	/// <summary>
	/// A node that stands for nothing (null): "Name = null".
	/// </summary>
	public class OTVoidNode : OTBaseNode, IOTGroupedNode, IOTListedNode
	{
		public const string Keyword = "null";

		OTGroupNode IGroupedNode.Parent => Parent as OTGroupNode;

		OTListNode IListedNode.Parent => Parent as OTListNode;

		public OTVoidNode(string name)
			: base(name)
		{ }

		public override OTNodeType NodeType => OTNodeType.Void;

		internal override void WriteValue(StringBuilder sb)
		{
			sb.Append(Keyword);
		}

		/// <summary>
		/// Replaces the node with a void node of the same name.
		/// </summary>
		public static OTVoidNode Replace(IOTNode node)
		{
			return (OTVoidNode)OTFieldNode.ReplaceWithText(node, Keyword);
		}
	}
}
