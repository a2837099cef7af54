using System;

namespace Halfling.ObjectText
{
	/// <summary>
	/// The kinds of ObjectText nodes.
	/// </summary>
	public enum OTNodeType
	{
		Field,
		Group,
		List,
		Reference,
		Void,
		File
	}

	/// <summary>
	/// A node of an ObjectText document.
	/// </summary>
	public interface IOTNode
	{
		/// <summary>The node's name in its group, or its index in its list.</summary>
		string Name { get; }

		OTNodeType NodeType { get; }

		/// <summary>The group or list that holds the node; null for a file.</summary>
		OTParentNode Parent { get; }

		/// <summary>The file that holds the node.</summary>
		OTFile FileRoot { get; }

		/// <summary>The file that loaded, directly or through others, the file that holds the node.</summary>
		OTFile OriginalRoot { get; }

		/// <summary>The path of the node from its file's root.</summary>
		string PathInFile { get; }

		/// <summary>The path of the node with its file, as in "&lt;file&gt;/path".</summary>
		string PathWithFile { get; }

		/// <summary>Same as <see cref="PathWithFile"/> (its older name).</summary>
		string FullPath { get; }

		/// <summary>Number of children (0 for nodes that have none).</summary>
		int ChildCount { get; }

		IOTNode FindAtPath(string path, bool followReferences = true);
		bool TryFindAtPath(string path, out IOTNode node, bool followReferences = true);
		bool ExistsAtPath(string path, bool followReferences = true);

		/// <summary>Gets the node at the path, making groups and placeholder nodes where it does not exist yet.</summary>
		IOTNode MakeAtPath(string path);

		/// <summary>The text that defines the node, its name included.</summary>
		string GetDefiningText();

		/// <summary>Lays out the node's text anew.</summary>
		void Format(IOTFormatter formatter);
	}

	/// <summary>
	/// A node held by a group, known by its name.
	/// </summary>
	public interface IOTGroupedNode : IGroupedNode
	{
	}

	/// <summary>
	/// A node held by a list, known by its index.
	/// </summary>
	public interface IOTListedNode : IListedNode
	{
	}
}
