/*
 * Holds a finished route of grid cells in a pooled, reference-counted object that callers read one
 * step at a time through the IPath interface. Alloc takes an instance from the ObjectPool, and the
 * cursor _cur and _curLength then move forward together through Path. Destroy resets all of it and
 * hands the instance back to the pool for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Pooling;

namespace Halfling.Pathfinding
{
	/// <summary>
	/// A completed path that has been traversed already. Used internally by algorithms to return constructed paths.
	/// </summary>
	public partial class CompletedGridPath : ReferenceCounted, IPath<IntVector2D>
	{
		IntVector2D IPath<IntVector2D>.CurrentNode { get { return Path[_cur]; } }
		float IPath<IntVector2D>.CurrentLength { get { return _curLength; } }
		/// <summary>
		/// The path is finished once the cursor sits on the last cell; a path holding one cell is
		/// finished as soon as it is created.
		/// </summary>
		bool IPath<IntVector2D>.IsFinished { get { return _cur == Path.Count - 1; } }
		
		static CompletedGridPath()
		{
			// The constructor is private, so the pool needs this factory to build new instances.
			ObjectPool<CompletedGridPath>.Allocator = new Allocator<CompletedGridPath>(() => new CompletedGridPath());
		}

		private CompletedGridPath()
		{
			Path = new List<IntVector2D>();
		}
		
		public static CompletedGridPath Alloc()
		{
			CompletedGridPath o = ObjectPool<CompletedGridPath>.Alloc();
			// A pooled instance may have been used before, so its count is set back to 1 for the
			// caller's reference.
			o._refCount = 1;
			return o;
		}

		public static CompletedGridPath Alloc(IEnumerable<IntVector2D> path, float totalLength)
		{
			CompletedGridPath o = Alloc();
			o.Path.AddRange(path);
			o.TotalLength = totalLength;
			return o;
		}

		IntVector2D IPath<IntVector2D>.GetNextNode()
		{
			if (((IPath<IntVector2D>)this).IsFinished)
				throw new System.InvalidOperationException("The path has been finished; there is no next node to retrieve.");
				
			// Adds the straight-line length of each step, so a straight step adds 1 and a diagonal
			// step from (0,0) to (1,1) adds sqrt(2), about 1.414.
			_curLength += DistanceBetween(Path[_cur], Path[_cur + 1]);
			_cur++;
			
			return Path[_cur];
		}

		protected override void Destroy()
		{
			// Resetting the cursor, length and list here means the next Alloc gets an instance
			// that starts empty at position 0.
			_cur = 0;
			_curLength = 0.0f;
			Path.Clear();
			TotalLength = 0.0f;

			ObjectPool<CompletedGridPath>.Recycle(this);
		}

		private static float DistanceBetween(IntVector2D p1, IntVector2D p2)
		{
			int x = Mathx.Abs(p1.X - p2.X);
			int y = Mathx.Abs(p1.Y - p2.Y);
			
			return Mathx.Sqrt(x * x + y * y);
		}
	}
}
