using Halfling.Geometry;
using Halfling.Pooling;
using System;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// A CompletedGridPath is an IPath implementation that is a completed route between two grid locations. It is a
    /// lightweight, pooled object that doesn't contain references to any grids or algorithms.
    /// </summary>
    public partial class CompletedGridPath : ReferenceCounted, IPath<IntVector2D>
    {
        IntVector2D IPath<IntVector2D>.CurrentNode => Path[_cur];
        float IPath<IntVector2D>.CurrentLength => _curLength;
        bool IPath<IntVector2D>.IsFinished => _cur == Path.Count - 1;

        static CompletedGridPath()
        {
            ObjectPool<CompletedGridPath>.Allocator = new Allocator<CompletedGridPath>(() => new CompletedGridPath());
        }
        private CompletedGridPath()
        {
            Path = new System.Collections.Generic.List<IntVector2D>();
        }

        /// <summary>
        /// Allocates a new CompletedGridPath instance.
        /// </summary>
        /// <returns>The newly allocated instance.</returns>
        public static CompletedGridPath Alloc()
        {
            var ret = ObjectPool<CompletedGridPath>.Alloc();
            ret._refCount = 1;
            return ret;
        }
        /// <summary>
        /// Allocates a new CompletedGridPath instance, initialized with the specified path.
        /// </summary>
        /// <param name="path">The path to set the new instance's Path property to.</param>
        /// <param name="totalLength">The total distance along the path.</param>
        /// <returns>The newly allocated instance.</returns>
        public static CompletedGridPath Alloc(System.Collections.Generic.IEnumerable<IntVector2D> path, float totalLength)
        {
            var ret = Alloc();
            ret.Path.AddRange(path);
            ret.TotalLength = totalLength;
            return ret;
        }

        IntVector2D IPath<IntVector2D>.GetNextNode()
        {
            if (((IPath<IntVector2D>)this).IsFinished)
                throw new InvalidOperationException("The path has been finished; there is no next node to retrieve.");
            _curLength += DistanceBetween(Path[_cur], Path[_cur + 1]);
            _cur++;
            return Path[_cur];
        }

        protected override void Destroy()
        {
            _cur = 0;
            _curLength = 0;
            Path.Clear();
            TotalLength = 0;
            ObjectPool<CompletedGridPath>.Recycle(this);
        }

        private static float DistanceBetween(IntVector2D p1, IntVector2D p2)
        {
            var diffX = Mathx.Abs(p1.X - p2.X);
            var diffY = Mathx.Abs(p1.Y - p2.Y);
            return Mathx.Sqrt(diffX * diffX + diffY * diffY);
        }
    }
}
