using System;
using System.Globalization;
using Halfling.ObjectText;

namespace Halfling.Developer.NonGame
{
	/// <summary>
	/// Helpers that build ObjectText nodes for writing.
	/// </summary>
	public static class OTNode
	{
		/// <summary>
		/// Gets the node at the path below dest, making groups and placeholder ("null") nodes where the path does not
		/// exist yet. If dest itself cannot hold children it is replaced by a group, and dest is set to it.
		/// </summary>
		public static IOTNode MakeAtPath(ref IOTNode dest, string path)
		{
			if (dest == null)
				throw new ArgumentNullException(nameof(dest));
			if (path == null)
				throw new ArgumentNullException(nameof(path));

			IOTNode current = dest;
			bool first = true;
			foreach (string segment in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (current is OTReferenceNode reference)
					current = reference.FindFinalTarget();
				if (!(current is OTParentNode))
				{
					current = OTGroupNode.Replace(current);
					if (first)
						dest = current;
				}
				first = false;

				var parent = (OTParentNode)current;
				IOTNode child;
				if (parent is OTListNode list)
				{
					if (!int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out int index) || index > list.LocalChildren.Count)
						throw new OTException($"\"{segment}\" is not an index that can be written in list \"{list.PathWithFile}\".");
					child = index < list.LocalChildren.Count ? list.LocalChildren[index] : list.LocalChildren.Add(OTVoidNode.Keyword)[0];
				}
				else
				{
					var group = (OTGroupNode)parent;
					if (!group.LocalChildren.TryGetNode(segment, out IOTGroupedNode grouped))
						grouped = group.LocalChildren.Add(segment + " = " + OTVoidNode.Keyword)[0];
					child = grouped;
				}
				current = child;
			}
			return current;
		}
	}
}
