/*
 * Holds a finished route of any node type in a pooled, reference-counted object that callers walk
 * through the IPath interface. Alloc takes an instance from the pool and stores the node provider.
 * Each GetNextNode call asks that provider for the length of the step just taken, so _curLength
 * builds up as the path is walked. Destroy clears all state and recycles the instance.
 */
using System.Collections;
using System.Collections.Generic;
using Halfling.Pooling;

namespace Halfling.Pathfinding
{
	/// <summary>
	/// A completed path that has been traversed already. Used internally by algorithms to return constructed paths.
	/// </summary>
	/// <typeparam name="TNode">The type of the nodes making up the path.</typeparam>
	public partial class CompletedPath<TNode> : ReferenceCounted, IPath<TNode>
	{
		TNode IPath<TNode>.CurrentNode { get { return Path[_cur]; } }
		float IPath<TNode>.CurrentLength { get { return _curLength; } }
		/// <summary>
		/// Finished once the cursor is on the last node; a path of one node is finished from the
		/// start.
		/// </summary>
		bool IPath<TNode>.IsFinished { get { return _cur == Path.Count - 1; } }
		
		static CompletedPath()
		{
			// The constructor is private, so the pool needs this factory to create new instances.
			ObjectPool<CompletedPath<TNode>>.Allocator = new Allocator<CompletedPath<TNode>>(() => new CompletedPath<TNode>());
		}

		private CompletedPath()
		{
			Path = new List<TNode>();
		}
		
		public static CompletedPath<TNode> Alloc(INodeProvider<TNode> nodeProvider)
		{
			CompletedPath<TNode> o = ObjectPool<CompletedPath<TNode>>.Alloc();
			o._refCount = 1;
			// The provider is kept because GetNextNode needs it to measure each step.
			o._nodeProvider = nodeProvider;
			return o;
		}

		public static CompletedPath<TNode> Alloc(INodeProvider<TNode> nodeProvider, IEnumerable<TNode> path, float totalLength)
		{
			CompletedPath<TNode> o = CompletedPath<TNode>.Alloc(nodeProvider);
			o.Path.AddRange(path);
			o.TotalLength = totalLength;
			return o;
		}

		TNode IPath<TNode>.GetNextNode()
		{
			if (((IPath<TNode>)this).IsFinished)
				throw new System.InvalidOperationException("The path has been finished; there is no next node to retrieve.");
				
			// The step cost comes from the provider rather than a fixed formula, so the length
			// follows however that node type measures distance.
			_curLength += _nodeProvider.GetDistanceBetween(Path[_cur], Path[_cur + 1]);
			_cur++;
			
			return Path[_cur];
		}

		protected override void Destroy()
		{
			// Dropping the provider keeps a recycled instance from holding on to it, and the next
			// Alloc sets a fresh one.
			_nodeProvider = null;
			_cur = 0;
			_curLength = 0.0f;
			Path.Clear();
			TotalLength = 0.0f;

			ObjectPool<CompletedPath<TNode>>.Recycle(this);
		}
	}
}
