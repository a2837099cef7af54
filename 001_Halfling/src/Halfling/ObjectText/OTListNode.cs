using System;
using System.Globalization;
using System.Text;

namespace Halfling.ObjectText
{
	/// <summary>
	/// A list of nodes: "[a, b, c]".
	/// </summary>
	public class OTListNode : OTParentNode, IOTGroupedNode, IOTListedNode
	{
		private readonly OTListedChildren _localChildren;

		OTGroupNode IGroupedNode.Parent => Parent as OTGroupNode;

		OTListNode IListedNode.Parent => Parent as OTListNode;

		public OTListNode(string name)
			: base(name)
		{
			_localChildren = new OTListedChildren(this);
		}

		public override OTNodeType NodeType => OTNodeType.List;

		public new OTListedChildren LocalChildren => _localChildren;

		internal override OTChildren GetLocalChildren()
		{
			return _localChildren;
		}

		internal override IOTNode GetChild(string name)
		{
			return _localChildren.FindLocal(name);
		}

		public IOTListedNode this[int index] => _localChildren[index];

		internal override void WriteValue(StringBuilder sb)
		{
			sb.Append('[');
			WriteChildren(sb);
			sb.Append(']');
		}

		internal override void FormatHumanReadable(string indent)
		{
			base.FormatHumanReadable(indent);
			if (!IsInline)
				NameSeparator = " =\n" + indent;
		}

		/// <summary>
		/// Replaces the node with an empty list of the same name (or an empty list item, in a list).
		/// </summary>
		public static OTListNode Replace(IOTNode node)
		{
			return (OTListNode)OTFieldNode.ReplaceWithText(node, "[]");
		}

		/// <summary>
		/// Replaces the node with a list of the same name that holds count void items, to be written over.
		/// </summary>
		public static OTListNode Replace(IOTNode node, int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException(nameof(count));
			var items = new string[count];
			for (int i = 0; i < count; i++)
				items[i] = OTVoidNode.Keyword;
			return (OTListNode)OTFieldNode.ReplaceWithText(node, "[" + string.Join(", ", items) + "]");
		}
	}
}
