using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Halfling.ObjectText
{
	/// <summary>
	/// A node that stands for another node: "Name = &amp;path" or "Name = &amp;&lt;file&gt;/path".
	/// The path is looked up from the node's parent, then from each ancestor in turn.
	/// </summary>
	public class OTReferenceNode : OTBaseNode, IOTGroupedNode, IOTListedNode
	{
		private string _target;

		OTGroupNode IGroupedNode.Parent => Parent as OTGroupNode;

		OTListNode IListedNode.Parent => Parent as OTListNode;

		public OTReferenceNode(string name, string target)
			: base(name)
		{
			_target = target;
		}

		public override OTNodeType NodeType => OTNodeType.Reference;

		/// <summary>The path that the reference points to, as written after '&amp;'.</summary>
		public string Target
		{
			get { return _target; }
			set
			{
				_target = value ?? throw new ArgumentNullException(nameof(value));
				FileRoot?.MarkDirty();
			}
		}

		/// <summary>Gets the node the reference points to (which may be a reference itself).</summary>
		public IOTNode FindTarget()
		{
			IOTNode target = ResolveScoped(Parent, _target);
			if (target == null)
				throw new OTException($"Reference \"{PathWithFile}\" points to \"{_target}\", which does not exist.");
			return target;
		}

		/// <summary>Follows references until a node that is not a reference.</summary>
		public IOTNode FindFinalTarget()
		{
			IOTNode target = this;
			var seen = new HashSet<IOTNode>();
			while (target is OTReferenceNode r)
			{
				if (!seen.Add(r))
					throw new OTException($"Reference \"{PathWithFile}\" is circular.");
				target = r.FindTarget();
			}
			return target;
		}

		internal IOTNode TryFindFinalTarget()
		{
			IOTNode target = this;
			var seen = new HashSet<IOTNode>();
			while (target is OTReferenceNode r)
			{
				if (!seen.Add(r))
					return null;
				target = ResolveScoped(r.Parent, r._target);
			}
			return target;
		}

		/// <summary>
		/// Looks up a path from a node; a plain relative path that is not found there is looked up from each ancestor.
		/// </summary>
		internal static IOTNode ResolveScoped(IOTNode context, string path)
		{
			if (context == null)
				return null;
			string p = path.Trim();
			bool anchored = p.StartsWith("/") || p.StartsWith("<") || p.StartsWith("~") || p.StartsWith(".") || p.StartsWith("^");
			for (IOTNode scope = context; scope != null; scope = scope.Parent)
			{
				IOTNode found = Resolve(scope, p, true);
				if (found != null || anchored)
					return found;
			}
			return null;
		}

		internal override void WriteValue(StringBuilder sb)
		{
			sb.Append('&');
			sb.Append(_target);
		}

		/// <summary>
		/// Replaces the node with a reference of the same name to the target node.
		/// </summary>
		public static OTReferenceNode Replace(IOTNode node, IOTNode target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (OTReferenceNode)OTFieldNode.ReplaceWithText(node, "&" + MakePath(node.FileRoot, target));
		}

		/// <summary>Makes a path to the target that can be written in the file.</summary>
		internal static string MakePath(OTFile from, IOTNode target)
		{
			OTFile targetFile = target.FileRoot;
			string inFile = target.PathInFile;
			if (targetFile == from || targetFile == null)
				return "/" + inFile;
			string file = targetFile.FilePathText;
			if (from?.FilePathText != null && file != null)
			{
				string dir = Path.GetDirectoryName(from.FilePathText) + Path.DirectorySeparatorChar;
				if (file.StartsWith(dir, StringComparison.Ordinal))
					file = file.Substring(dir.Length).Replace(Path.DirectorySeparatorChar, '/');
			}
			return "<" + file + ">" + (inFile.Length > 0 ? "/" + inFile : "");
		}
	}
}
