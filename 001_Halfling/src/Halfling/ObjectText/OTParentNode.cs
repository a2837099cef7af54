using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Halfling.ObjectText
{
	/// <summary>
	/// A node that holds other nodes: a group (named children) or a list (indexed children).
	/// </summary>
	public abstract class OTParentNode : OTBaseNode, IEnumerable<IOTNode>
	{
		internal readonly List<OTBaseNode> Local = new List<OTBaseNode>();

		protected OTParentNode(string name)
			: base(name)
		{ }

		/// <summary>Whitespace and comments after the last child, before the closing bracket.</summary>
		internal string Closing { get; set; } = "";

		/// <summary>True if the node's children stand on one line with it.</summary>
		internal bool IsInline => Closing.IndexOf('\n') < 0 && Local.All(c => c.Leading.IndexOf('\n') < 0);

		/// <summary>The children written in this node (not inherited ones).</summary>
		public OTChildren LocalChildren => GetLocalChildren();

		internal abstract OTChildren GetLocalChildren();

		/// <summary>All children, inherited ones included.</summary>
		public virtual IEnumerable<IOTNode> Children => Local;

		public override int ChildCount => Children.Count();

		public int Count => ChildCount;

		internal int LocalIndexOf(OTBaseNode node)
		{
			return Local.IndexOf(node);
		}

		/// <summary>Gets the child with the specified name (groups) or index (lists), or null.</summary>
		internal abstract IOTNode GetChild(string name);

		public IOTNode this[string name]
		{
			get
			{
				IOTNode child = GetChild(name);
				if (child == null)
					throw new OTException($"\"{PathWithFile}\" has no child \"{name}\".");
				return child;
			}
		}

		public bool Contains(string name)
		{
			return GetChild(name) != null;
		}

		public IEnumerator<IOTNode> GetEnumerator()
		{
			return Children.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region Editing

		/// <summary>
		/// Parses the text as children of this node and inserts them at the index.
		/// </summary>
		internal IReadOnlyList<OTBaseNode> InsertText(int index, string text, string leading = null)
		{
			if (index < 0 || index > Local.Count)
				throw new ArgumentOutOfRangeException(nameof(index));
			List<OTBaseNode> nodes = OTParser.ParseFragment(text, this is OTListNode, FileRoot?.FilePathText);
			if (nodes.Count == 0)
				return nodes;

			bool multiLine = Local.Count > 0 ? !IsInline : (Closing.IndexOf('\n') >= 0 || this is OTFile);
			string childIndent = Local.Count > 0 ? Local[Math.Min(index, Local.Count - 1)].OwnIndent : OwnIndent + (this is OTFile ? "" : "\t");
			bool commas = this is OTListNode && (Local.Count < 2 ? !multiLine : Local.Skip(1).Any(c => c.Leading.Contains(",")));

			for (int i = 0; i < nodes.Count; i++)
			{
				OTBaseNode node = nodes[i];
				int at = index + i;
				if (i == 0 && leading != null)
					node.Leading = leading;
				else if (multiLine)
					node.Leading = (commas && at > 0 ? "," : "") + ((at == 0 && this is OTFile && Local.Count == 0) ? "" : "\n" + childIndent);
				else if (this is OTListNode)
					node.Leading = at == 0 ? "" : (commas ? ", " : " ");
				else
					node.Leading = at == 0 && Closing.Length == 0 && Local.Count == 0 ? " " : (at == 0 ? "" : " ");
				node.SetParent(this);
				Local.Insert(at, node);
			}

			// The node that followed the inserted ones may have been first: it needs a separator now.
			int after = index + nodes.Count;
			if (index == 0 && after < Local.Count)
			{
				OTBaseNode next = Local[after];
				if (this is OTListNode && commas && !next.Leading.Contains(","))
					next.Leading = "," + (next.Leading.Length == 0 ? " " : next.Leading);
				else if (next.Leading.Length == 0)
					next.Leading = multiLine ? "\n" + childIndent : " ";
			}
			if (multiLine && Local.Count == nodes.Count && Closing.IndexOf('\n') < 0 && !(this is OTFile))
				Closing = "\n" + OwnIndent;
			else if (!multiLine && Local.Count == nodes.Count && !(this is OTListNode) && Closing.Length == 0)
				Closing = " ";

			FileRoot?.MarkDirty();
			return nodes;
		}

		internal IReadOnlyList<OTBaseNode> ReplaceText(OTBaseNode node, string text)
		{
			int index = Local.IndexOf(node);
			if (index < 0)
				throw new ArgumentException($"\"{node.PathWithFile}\" is not a child of \"{PathWithFile}\".", nameof(node));
			string leading = node.Leading;
			Local.RemoveAt(index);
			node.SetParent(null);
			IReadOnlyList<OTBaseNode> nodes;
			try
			{
				nodes = InsertText(index, text, leading);
			}
			catch
			{
				Local.Insert(index, node);
				node.SetParent(this);
				throw;
			}
			if (nodes.Count > 0)
				node.ReplacedBy = nodes[0];
			return nodes;
		}

		internal void RemoveLocal(OTBaseNode node)
		{
			int index = Local.IndexOf(node);
			if (index < 0)
				return;
			Local.RemoveAt(index);
			node.SetParent(null);
			if (index == 0 && Local.Count > 0)
			{
				// The new first child takes the leading text of the removed one (a list's first item has no comma).
				Local[0].Leading = node.Leading;
			}
			FileRoot?.MarkDirty();
		}

		#endregion

		#region Text

		internal void WriteChildren(StringBuilder sb)
		{
			foreach (OTBaseNode child in Local)
			{
				sb.Append(child.Leading);
				child.WriteDefinition(sb);
			}
			sb.Append(Closing);
		}

		internal override void FormatHumanReadable(string indent)
		{
			base.FormatHumanReadable(indent);
			bool inline = this is OTListNode && Local.All(c => !(c is OTParentNode));
			string childIndent = this is OTFile ? indent : indent + "\t";
			for (int i = 0; i < Local.Count; i++)
			{
				OTBaseNode child = Local[i];
				if (inline)
					child.Leading = i == 0 ? "" : ", ";
				else
					child.Leading = (this is OTListNode && i > 0 ? "," : "") + "\n" + childIndent;
				child.FormatHumanReadable(inline ? indent : childIndent);
			}
			Closing = inline || Local.Count == 0 ? "" : "\n" + indent;
		}

		internal override void FormatCompact()
		{
			base.FormatCompact();
			for (int i = 0; i < Local.Count; i++)
			{
				OTBaseNode child = Local[i];
				child.Leading = i == 0 ? "" : (this is OTListNode ? ", " : "; ");
				child.FormatCompact();
			}
			Closing = "";
		}

		#endregion
	}
}
