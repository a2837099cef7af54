using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Halfling.ObjectText
{
	/// <summary>
	/// A group of named nodes: "Name { ... }", or "Name : Base { ... }" that inherits the children of Base.
	/// </summary>
	public abstract class OTGroupNode : OTParentNode
	{
		private readonly OTGroupedChildren _localChildren;

		protected OTGroupNode(string name)
			: base(name)
		{
			_localChildren = new OTGroupedChildren(this);
		}

		public override OTNodeType NodeType => OTNodeType.Group;

		public new OTGroupedChildren LocalChildren => _localChildren;

		internal override OTChildren GetLocalChildren()
		{
			return _localChildren;
		}

		/// <summary>The paths of the groups that this one inherits from, as written after ':'.</summary>
		public IReadOnlyList<string> InheritedPaths => Bases;

		internal List<string> Bases { get; } = new List<string>();

		/// <summary>The text between the name and '{' with the inheritance (as " : Base\n").</summary>
		internal string InheritText { get; set; } = "";

		/// <summary>Gets the groups this one inherits from.</summary>
		public IEnumerable<OTGroupNode> GetBaseGroups()
		{
			foreach (string path in Bases)
			{
				IOTNode b = OTReferenceNode.ResolveScoped(Parent, path);
				if (b is OTReferenceNode r)
					b = r.TryFindFinalTarget();
				var group = b as OTGroupNode;
				if (group == null)
					throw new OTException($"\"{PathWithFile}\" inherits from \"{path}\", which is not a group.");
				yield return group;
			}
		}

		[ThreadStatic]
		private static int t_depth;

		internal override IOTNode GetChild(string name)
		{
			OTBaseNode local = _localChildren.FindLocal(name);
			if (local != null)
				return local;
			if (Bases.Count == 0)
				return null;
			t_depth++;
			try
			{
				if (t_depth > 64)
					throw new OTException($"Inheritance of \"{PathWithFile}\" loops.");
				foreach (OTGroupNode b in GetBaseGroups().Reverse())
				{
					IOTNode inherited = b.GetChild(name);
					if (inherited != null)
						return inherited;
				}
				return null;
			}
			finally
			{
				t_depth--;
			}
		}

		/// <summary>All children: own ones, then inherited ones whose names are not overridden.</summary>
		public override IEnumerable<IOTNode> Children
		{
			get
			{
				var seen = new HashSet<string>();
				var result = new List<IOTNode>();
				foreach (OTBaseNode c in Local)
				{
					if (seen.Add(c.RawName))
						result.Add(c);
				}
				if (Bases.Count == 0)
					return result;
				t_depth++;
				try
				{
					if (t_depth > 64)
						throw new OTException($"Inheritance of \"{PathWithFile}\" loops.");
					foreach (OTGroupNode b in GetBaseGroups().Reverse())
					{
						foreach (IOTNode c in b.Children)
						{
							if (seen.Add(c.Name))
								result.Add(c);
						}
					}
				}
				finally
				{
					t_depth--;
				}
				return result;
			}
		}

		/// <summary>Gets the child with the specified name (its own or inherited).</summary>
		public new IOTGroupedNode this[string name] => (IOTGroupedNode)base[name];

		public bool TryGetNode(string name, out IOTGroupedNode node)
		{
			node = GetChild(name) as IOTGroupedNode;
			return node != null;
		}

		/// <summary>The text between the braces.</summary>
		public string GetBodyText()
		{
			var sb = new StringBuilder();
			WriteChildren(sb);
			return sb.ToString();
		}

		internal override void WriteBetweenNameAndValue(StringBuilder sb)
		{
			sb.Append(InheritText);
			sb.Append(NameSeparator);
		}

		internal override void WriteValue(StringBuilder sb)
		{
			sb.Append('{');
			WriteChildren(sb);
			sb.Append('}');
		}

		internal override void FormatHumanReadable(string indent)
		{
			base.FormatHumanReadable(indent);
			if (Bases.Count > 0)
				InheritText = " : " + string.Join(", ", Bases);
			NameSeparator = "\n" + indent;
		}

		internal override void FormatCompact()
		{
			base.FormatCompact();
			if (Bases.Count > 0)
				InheritText = " : " + string.Join(", ", Bases);
			NameSeparator = " ";
		}

		/// <summary>
		/// Replaces the node with an empty group of the same name (or an empty group item, in a list).
		/// </summary>
		public static OTGroupNode Replace(IOTNode node)
		{
			return (OTGroupNode)OTFieldNode.ReplaceWithText(node, "{}");
		}

		/// <summary>
		/// Makes the node a group for writing into: a group stays (with its layout), keeping only its own children named
		/// in keepChildren and the bases named in keepBases (null keeps none); any other node is replaced by an empty group.
		/// </summary>
		public static OTGroupNode Replace(IOTNode node, string[] keepChildren)
		{
			return Replace(node, keepChildren, null);
		}

		public static OTGroupNode Replace(IOTNode node, string[] keepChildren, string[] keepBases)
		{
			var group = node as OTGroupNode;
			if (group == null)
				return group ?? Replace(node);

			foreach (OTBaseNode child in group.Local.ToList())
			{
				if (keepChildren == null || Array.IndexOf(keepChildren, child.RawName) < 0)
					group.RemoveLocal(child);
			}
			if (group.Bases.RemoveAll(b => keepBases == null || Array.IndexOf(keepBases, b) < 0) > 0)
				group.InheritText = group.Bases.Count == 0 ? "" : " : " + string.Join(", ", group.Bases);
			group.FileRoot?.MarkDirty();
			return group;
		}
	}

	/// <summary>
	/// A group that is a named child of another group.
	/// </summary>
	public class OTGroupedGroupNode : OTGroupNode, IOTGroupedNode
	{
		OTGroupNode IGroupedNode.Parent => Parent as OTGroupNode;

		public OTGroupedGroupNode(string name)
			: base(name)
		{ }
	}

	/// <summary>
	/// A group that is an item of a list.
	/// </summary>
	public class OTListedGroupNode : OTGroupNode, IOTListedNode
	{
		OTListNode IListedNode.Parent => Parent as OTListNode;

		public OTListedGroupNode()
			: base(null)
		{ }
	}
}
