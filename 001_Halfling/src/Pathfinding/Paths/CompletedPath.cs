using Halfling.Pooling;
using Halfling.Geometry;
using System;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// A CompletedPath is an IPath implementation that is a completed route between two locations. It is a
    /// lightweight, pooled object that doesn't contain references to any algorithms.
    /// </summary>
    public partial class CompletedPath<TNode> : ReferenceCounted, IPath<TNode>
    {
        TNode IPath<TNode>.CurrentNode => Path[_cur];
        float IPath<TNode>.CurrentLength => _curLength;
        bool IPath<TNode>.IsFinished => _cur == Path.Count - 1;

        static CompletedPath()
        {
            ObjectPool<CompletedPath<TNode>>.Allocator = new Allocator<CompletedPath<TNode>>(() => new CompletedPath<TNode>());
        }
        private CompletedPath()
        {
            Path = new System.Collections.Generic.List<TNode>();
        }

        /// <summary>
        /// Allocates a new CompletedPath instance.
        /// </summary>
        /// <param name="nodeProvider">The node provider responsible for returning the distance between adjacent nodes.</param>
        /// <returns>The newly allocated instance.</returns>
        public static CompletedPath<TNode> Alloc(INodeProvider<TNode> nodeProvider)
        {
            var ret = ObjectPool<CompletedPath<TNode>>.Alloc();
            ret._refCount = 1;
            ret._nodeProvider = nodeProvider;
            return ret;
        }
        /// <summary>
        /// Allocates a new CompletedPath instance, initialized with the specified path.
        /// </summary>
        /// <param name="nodeProvider">The node provider responsible for returning the distance between adjacent nodes.</param>
        /// <param name="path">The path to set the new instance's Path property to.</param>
        /// <param name="totalLength">The total distance along the path.</param>
        /// <returns>The newly allocated instance.</returns>
        public static CompletedPath<TNode> Alloc(INodeProvider<TNode> nodeProvider, System.Collections.Generic.IEnumerable<TNode> path, float totalLength)
        {
            var ret = Alloc(nodeProvider);
            ret.Path.AddRange(path);
            ret.TotalLength = totalLength;
            return ret;
        }

        TNode IPath<TNode>.GetNextNode()
        {
            if (((IPath<TNode>)this).IsFinished)
                throw new InvalidOperationException("The path has been finished; there is no next node to retrieve.");
            _curLength += _nodeProvider.GetDistanceBetween(Path[_cur], Path[_cur + 1]);
            _cur++;
            return Path[_cur];
        }

        protected override void Destroy()
        {
            _nodeProvider = null;
            _cur = 0;
            _curLength = 0;
            Path.Clear();
            TotalLength = 0;
            ObjectPool<CompletedPath<TNode>>.Recycle(this);
        }
    }
}
