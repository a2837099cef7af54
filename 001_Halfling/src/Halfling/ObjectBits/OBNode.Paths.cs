/*
 * Resolves '/'-separated paths through an OBNode tree, following links before each step; map
 * children are found by key and list children by decimal index. GetAtPath and ExistsAtPath build
 * on TryGetAtPath, while MakeAtPath creates missing maps and children along the way.
 */
using System;
using System.Globalization;

namespace Halfling.ObjectBits
{
	public partial class OBNode
	{
		private static readonly byte[] ZERO_DATA;

		private OBNodeType _type;
		private object _contents;

		partial class OBNodeWriter
		{
			private readonly OBNode _node;
		}

		#region Paths

		/// <summary>
		/// Gets the node at the path ("key/3/key": map keys and list indices split by '/'); links are followed.
		/// </summary>
		public bool TryGetAtPath(string path, out OBNode node)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			node = this;
			// Empty segments are dropped, so "a//b" is the same as "a/b", and "" or "/" returns
			// this node unchanged.
			foreach (string segment in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// An empty link gives null here, and the lookup then fails.
				node = node?.FinalLinkTarget;
				if (node == null)
					return false;
				switch (node.NodeType)
				{
					case OBNodeType.ChildMap:
						if (!node.TryGetChild(segment, out node))
							return false;
						break;
					case OBNodeType.ChildList:
						// NumberStyles.None accepts digits only, so "-1" and " 2" fail. In a list
						// of 3, "3" is also out of range.
						if (!int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out int index) || index >= node.ChildCount)
						{
							node = null;
							return false;
						}
						node = node[index];
						break;
					default:
						node = null;
						return false;
				}
			}
			// The last node is returned as found, even if it is itself a link.
			return node != null;
		}

		public bool ExistsAtPath(string path)
		{
			return TryGetAtPath(path, out OBNode _);
		}

		public OBNode GetAtPath(string path)
		{
			if (TryGetAtPath(path, out OBNode node))
				return node;
			throw new ArgumentException($"No OBNode at path \"{path}\".", nameof(path));
		}

		/// <summary>
		/// Gets the node at the path, making maps and unset nodes where it does not exist yet.
		/// </summary>
		public OBNode MakeAtPath(string path)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			OBNode node = this;
			foreach (string segment in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Unlike TryGetAtPath, an empty link here throws instead of failing quietly.
				node = node.FinalLinkTarget ?? throw new InvalidOperationException($"Path \"{path}\" goes through an empty link.");
				// An unset node becomes a map, so "a/b" on a fresh node makes map "a" holding an
				// unset "b".
				if (node.NodeType == OBNodeType.Unset)
					node.ChangeToChildMap();
				if (node.NodeType == OBNodeType.ChildMap)
				{
					node = node.GetOrMakeChild(segment);
				}
				else if (node.NodeType == OBNodeType.ChildList)
				{
					if (!int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out int index) || index > node.ChildCount)
						throw new InvalidOperationException($"\"{segment}\" is not an index that can be made in a list of {node.ChildCount}.");
					// An index equal to the count appends one node: a list of 2 grows for "2" but
					// throws for "3".
					if (index == node.ChildCount)
						node.AddChild(new OBNode());
					node = node[index];
				}
				else throw new InvalidOperationException($"Cannot make path \"{path}\" through an OBNode of type {node.NodeType}.");
			}
			return node;
		}

		#endregion
	}
}
