using System;
using System.Collections.Generic;
using System.Text;

namespace Halfling.ObjectText
{
	/// <summary>
	/// The common base of all ObjectText nodes: place in the tree, paths and text.
	/// </summary>
	public abstract class OTBaseNode : IOTNode, INodeEx
	{
		private string _name;

		protected OTBaseNode(string name)
		{
			_name = name;
		}

		#region Tree

		public OTParentNode Parent { get; private set; }

		internal void SetParent(OTParentNode parent)
		{
			Parent = parent;
		}

		void INodeEx.SetParent(OTParentNode parent) => SetParent(parent);

		/// <summary>The node that took this one's place when it was replaced, if any.</summary>
		internal OTBaseNode ReplacedBy { get; set; }

		/// <summary>True if the node's parent is a list.</summary>
		public bool IsListed => Parent is OTListNode;

		public int Index => Parent == null ? -1 : Parent.LocalIndexOf(this);

		public string Name
		{
			get { return IsListed ? Index.ToString(System.Globalization.CultureInfo.InvariantCulture) : _name; }
			set
			{
				if (IsListed)
					throw new InvalidOperationException("A node in a list has no name.");
				if (!OTParser.IsName(value))
					throw new ArgumentException($"\"{value}\" is not a valid ObjectText name.", nameof(value));
				_name = value;
				FileRoot?.MarkDirty();
				NameChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>Raised when the node's name is set.</summary>
		public event EventHandler<EventArgs> NameChanged;

		public bool HasHashTag { get; set; }

		internal string RawName => _name;

		internal void SetRawName(string name)
		{
			_name = name;
		}

		public abstract OTNodeType NodeType { get; }

		public virtual int ChildCount => 0;

		public virtual OTFile FileRoot
		{
			get
			{
				IOTNode n = this;
				while (n.Parent != null)
					n = n.Parent;
				return n as OTFile;
			}
		}

		public OTFile OriginalRoot => FileRoot?.Loader ?? FileRoot;

		public string PathInFile
		{
			get
			{
				var names = new List<string>();
				for (OTBaseNode n = this; n != null && !(n is OTFile); n = n.Parent)
					names.Add(n.Name);
				names.Reverse();
				return string.Join("/", names);
			}
		}

		public string FullPath => PathWithFile;

		public string PathWithFile
		{
			get
			{
				OTFile file = FileRoot;
				string filePart = file != null ? "<" + file.FilePathText + ">" : "";
				string inFile = PathInFile;
				return inFile.Length == 0 ? filePart : filePart + "/" + inFile;
			}
		}

		#endregion

		#region Paths

		public IOTNode FindAtPath(string path, bool followReferences = true)
		{
			if (TryFindAtPath(path, out IOTNode node, followReferences))
				return node;
			throw new OTException($"Could not find node at path \"{path}\" relative to \"{PathWithFile}\".");
		}

		public bool TryFindAtPath(string path, out IOTNode node, bool followReferences = true)
		{
			node = Resolve(this, path, followReferences);
			return node != null;
		}

		public bool ExistsAtPath(string path, bool followReferences = true)
		{
			return Resolve(this, path, followReferences) != null;
		}

		public IOTNode MakeAtPath(string path)
		{
			IOTNode node = this;
			return Halfling.Developer.NonGame.OTNode.MakeAtPath(ref node, path);
		}

		/// <summary>
		/// Splits a path into segments; a "&lt;file&gt;" segment stays whole.
		/// </summary>
		internal static List<string> SplitPath(string path)
		{
			var segments = new List<string>();
			int i = 0;
			if (path.StartsWith("/"))
			{
				segments.Add("/");
				i = 1;
			}
			var sb = new StringBuilder();
			while (i < path.Length)
			{
				char c = path[i];
				if (c == '<' && sb.Length == 0)
				{
					int end = path.IndexOf('>', i);
					if (end < 0)
						throw new OTException($"Path \"{path}\" has a '<' without a '>'.");
					segments.Add(path.Substring(i, end - i + 1));
					i = end + 1;
					continue;
				}
				if (c == '/')
				{
					if (sb.Length > 0)
						segments.Add(sb.ToString());
					sb.Clear();
				}
				else sb.Append(c);
				i++;
			}
			if (sb.Length > 0)
				segments.Add(sb.ToString());
			return segments;
		}

		internal static IOTNode Resolve(IOTNode start, string path, bool followReferences)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			IOTNode current = start;
			foreach (string segment in SplitPath(path.Trim()))
			{
				if (current == null)
					return null;
				if (segment == "/" || segment == "~")
					current = current.FileRoot;
				else if (segment == "." )
					continue;
				else if (segment == ".." || segment == "^")
					current = current.Parent;
				else if (segment.StartsWith("<"))
				{
					OTFile from = current.FileRoot;
					if (from == null)
						return null;
					current = from.GetFile(segment.Substring(1, segment.Length - 2));
				}
				else
				{
					if (current is OTReferenceNode reference)
					{
						if (!followReferences)
							return null;
						current = reference.TryFindFinalTarget();
					}
					var parent = current as OTParentNode;
					current = parent?.GetChild(segment);
				}
			}
			return current;
		}

		#endregion

		#region Text

		/// <summary>Whitespace, comments and separators that stand before the node in its parent's text.</summary>
		internal string Leading { get; set; } = "";

		/// <summary>Text between the name and the value (as " = "); unused in lists.</summary>
		internal string NameSeparator { get; set; } = " = ";

		/// <summary>The indentation of the line the node starts on.</summary>
		internal string OwnIndent
		{
			get
			{
				int nl = Leading.LastIndexOf('\n');
				if (nl >= 0)
					return OTParser.IndentOf(Leading.Substring(nl + 1));
				if (Parent == null || Parent is OTFile)
					return "";
				return Parent.OwnIndent + (Parent.IsInline ? "" : "\t");
			}
		}

		/// <summary>Writes the node's value: its text without name and leading text.</summary>
		internal abstract void WriteValue(StringBuilder sb);

		/// <summary>Writes the node as it stands in its parent: name (in groups, or kept after removal from one) and value.</summary>
		internal virtual void WriteDefinition(StringBuilder sb)
		{
			if (!IsListed && RawName != null)
			{
				sb.Append(RawName);
				WriteBetweenNameAndValue(sb);
			}
			WriteValue(sb);
		}

		internal virtual void WriteBetweenNameAndValue(StringBuilder sb)
		{
			sb.Append(NameSeparator);
		}

		public string GetDefiningText()
		{
			var sb = new StringBuilder();
			WriteDefinition(sb);
			return sb.ToString();
		}

		/// <summary>The value's text (without name).</summary>
		public string GetValueText()
		{
			var sb = new StringBuilder();
			WriteValue(sb);
			return sb.ToString();
		}

		public void Format(IOTFormatter formatter)
		{
			if (formatter == null)
				throw new ArgumentNullException(nameof(formatter));
			formatter.Format(this);
		}

		internal virtual void FormatHumanReadable(string indent)
		{
			NameSeparator = " = ";
		}

		internal virtual void FormatCompact()
		{
			NameSeparator = " = ";
		}

		public override string ToString()
		{
			return PathWithFile;
		}

		#endregion
	}

	/// <summary>
	/// An error in an ObjectText document or path.
	/// </summary>
	public class OTException : Exception
	{
		public OTException(string message)
			: base(message)
		{ }

		public OTException(string message, Exception inner)
			: base(message, inner)
		{ }
	}
}
