/*
 * Wraps a CompletedGridPath and forwards node, length and finish queries to it through its
 * IPath<IntVector2D> interface. Its only addition is a Released event, which callers raise through
 * OnReleased.
 */
using Halfling.Geometry;
using Halfling.Pathfinding;

using System;
using System.Collections.ObjectModel;

namespace ZennoVik.Ships.Crew.Pathing {
	/// <summary>
	/// This class handles the path following of a <see cref="Crewman"/> along a <see cref="CompletedGridPath"/>.
	/// </summary>
	internal class CrewPath : IPath<IntVector2D> {
		/// <summary>
		/// This is set once in the constructor and never null. Every query reads through it, so
		/// position and progress come from the wrapped path.
		/// </summary>
		readonly CompletedGridPath _computedPath;

		public event EventHandler<EventArgs> Released;

		public float CurrentLength {
			get { return ((IPath<IntVector2D>)_computedPath).CurrentLength; }
		}

		public ReadOnlyCollection<IntVector2D> Path {
			get { return _computedPath.Path; }
		}

		public IntVector2D CurrentNode {
			get { return ((IPath<IntVector2D>)_computedPath).CurrentNode; }
		}

		public bool IsFinished {
			get { return ((IPath<IntVector2D>)_computedPath).IsFinished; }
		}

		public CrewPath(CompletedGridPath computedPath) {
			if (computedPath == null) {
				throw new ArgumentNullException("computedPath");
			}
			this._computedPath = computedPath;
		}

		public IntVector2D GetNextNode() {
			return ((IPath<IntVector2D>)_computedPath).GetNextNode();
		}

		public void OnReleased() {
			// Does nothing when no handler is subscribed; the sender is this wrapper, not the
			// inner path.
			Released?.Invoke(this, EventArgs.Empty);
		}
	}
}
