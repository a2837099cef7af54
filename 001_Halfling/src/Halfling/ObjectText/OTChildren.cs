using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.ObjectText
{
	/// <summary>
	/// The children written in a group or list (inherited ones not included). Children are added as ObjectText text.
	/// </summary>
	public abstract class OTChildren : IEnumerable
	{
		internal readonly OTParentNode Owner;

		internal OTChildren(OTParentNode owner)
		{
			Owner = owner;
		}

		public int Count => Owner.Local.Count;

		public IOTNode this[int index] => Owner.Local[index];

		/// <summary>
		/// Gets the index of the node; a node that was replaced stands for the first node that replaced it.
		/// </summary>
		public int IndexOf(IOTNode node)
		{
			for (var n = node as OTBaseNode; n != null; n = n.ReplacedBy)
			{
				int index = Owner.Local.IndexOf(n);
				if (index >= 0)
					return index;
			}
			return -1;
		}

		public bool Contains(IOTNode node)
		{
			return IndexOf(node) >= 0;
		}

		public bool TryGetNode(string name, out IOTNode node)
		{
			node = FindLocal(name);
			return node != null;
		}

		internal abstract OTBaseNode FindLocal(string name);

		/// <summary>Parses the text and inserts the nodes it defines at the index; returns them.</summary>
		public IReadOnlyList<IOTNode> Insert(int index, string text)
		{
			return Owner.InsertText(index, text);
		}

		/// <summary>Parses the text and adds the nodes it defines at the end; returns them.</summary>
		public IReadOnlyList<IOTNode> Add(string text)
		{
			return Owner.InsertText(Owner.Local.Count, text);
		}

		/// <summary>Replaces the node with the nodes that the text defines; returns them.</summary>
		public IReadOnlyList<IOTNode> Replace(IOTNode node, string text)
		{
			return Owner.ReplaceText(Checked(node), text);
		}

		public bool Remove(IOTNode node)
		{
			var n = node as OTBaseNode;
			if (n == null || !Owner.Local.Contains(n))
				return false;
			Owner.RemoveLocal(n);
			return true;
		}

		public void RemoveAt(int index)
		{
			Owner.RemoveLocal(Owner.Local[index]);
		}

		public void Clear()
		{
			foreach (OTBaseNode n in Owner.Local.ToList())
				Owner.RemoveLocal(n);
		}

		internal OTBaseNode Checked(IOTNode node)
		{
			var n = node as OTBaseNode;
			if (n == null || n.Parent != Owner)
				throw new ArgumentException($"The node is not a child of \"{Owner.PathWithFile}\".", nameof(node));
			return n;
		}

		public IEnumerator GetEnumerator()
		{
			return Owner.Local.GetEnumerator();
		}
	}

	/// <summary>
	/// The children written in a group, known by name.
	/// </summary>
	public class OTGroupedChildren : OTChildren, IEnumerable<IOTGroupedNode>
	{
		internal OTGroupedChildren(OTGroupNode owner)
			: base(owner)
		{ }

		internal override OTBaseNode FindLocal(string name)
		{
			// The last definition of a name wins, as when reading.
			for (int i = Owner.Local.Count - 1; i >= 0; i--)
			{
				if (Owner.Local[i].RawName == name)
					return Owner.Local[i];
			}
			return null;
		}

		public new IOTGroupedNode this[int index] => (IOTGroupedNode)Owner.Local[index];

		public IOTGroupedNode this[string name]
		{
			get
			{
				if (!TryGetNode(name, out IOTGroupedNode node))
					throw new OTException($"\"{Owner.PathWithFile}\" has no child \"{name}\" of its own.");
				return node;
			}
		}

		public bool TryGetNode(string name, out IOTGroupedNode node)
		{
			node = FindLocal(name) as IOTGroupedNode;
			return node != null;
		}

		public bool Contains(string name)
		{
			return FindLocal(name) != null;
		}

		public bool Remove(string name)
		{
			OTBaseNode n = FindLocal(name);
			if (n == null)
				return false;
			Owner.RemoveLocal(n);
			return true;
		}

		public new IReadOnlyList<IOTGroupedNode> Insert(int index, string text)
		{
			return Owner.InsertText(index, text).Cast<IOTGroupedNode>().ToList();
		}

		public new IReadOnlyList<IOTGroupedNode> Add(string text)
		{
			return Owner.InsertText(Owner.Local.Count, text).Cast<IOTGroupedNode>().ToList();
		}

		public new IReadOnlyList<IOTGroupedNode> Replace(IOTNode node, string text)
		{
			return Owner.ReplaceText(Checked(node), text).Cast<IOTGroupedNode>().ToList();
		}

		public new IEnumerator<IOTGroupedNode> GetEnumerator()
		{
			return Owner.Local.Cast<IOTGroupedNode>().GetEnumerator();
		}

		IEnumerator<IOTGroupedNode> IEnumerable<IOTGroupedNode>.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// The items of a list, known by index.
	/// </summary>
	public class OTListedChildren : OTChildren, IEnumerable<IOTListedNode>
	{
		internal OTListedChildren(OTListNode owner)
			: base(owner)
		{ }

		internal override OTBaseNode FindLocal(string name)
		{
			if (int.TryParse(name, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int index) && index < Owner.Local.Count)
				return Owner.Local[index];
			return null;
		}

		public new IOTListedNode this[int index] => (IOTListedNode)Owner.Local[index];

		public new IReadOnlyList<IOTListedNode> Insert(int index, string text)
		{
			return Owner.InsertText(index, text).Cast<IOTListedNode>().ToList();
		}

		public new IReadOnlyList<IOTListedNode> Add(string text)
		{
			return Owner.InsertText(Owner.Local.Count, text).Cast<IOTListedNode>().ToList();
		}

		public new IReadOnlyList<IOTListedNode> Replace(IOTNode node, string text)
		{
			return Owner.ReplaceText(Checked(node), text).Cast<IOTListedNode>().ToList();
		}

		public new IEnumerator<IOTListedNode> GetEnumerator()
		{
			return Owner.Local.Cast<IOTListedNode>().GetEnumerator();
		}

		IEnumerator<IOTListedNode> IEnumerable<IOTListedNode>.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
