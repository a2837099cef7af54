/*
 * Wraps a CompletedGridPath, forwarding path data and stepping to it through the
 * IPath<IntVector2D> interface, and raises Released when OnReleased is called.
 */
using System;
using System.Collections.ObjectModel;
using Halfling.Geometry;
using Halfling.Pathfinding;

namespace ZennoVik.Ships.Crew.Pathing
{
    internal class CrewPath : IPath<IntVector2D>
    {
        private readonly CompletedGridPath _computedPath;

        public event EventHandler<EventArgs> Released;

        public ReadOnlyCollection<IntVector2D> Path => _computedPath.Path;
        public IntVector2D CurrentNode => ((IPath<IntVector2D>)_computedPath).CurrentNode;
        public float CurrentLength => ((IPath<IntVector2D>)_computedPath).CurrentLength;
        public bool IsFinished => ((IPath<IntVector2D>)_computedPath).IsFinished;


        public CrewPath(CompletedGridPath computedPath)
        {
            if (computedPath == null)
                throw new ArgumentNullException("computedPath");

            _computedPath = computedPath;
        }

        public IntVector2D GetNextNode()
        {
            return ((IPath<IntVector2D>)_computedPath).GetNextNode();
        }

        /// <summary>
        /// Only raises Released; the wrapped path is left untouched.
        /// </summary>
        public void OnReleased()
        {
            InvokeReleased();
        }


        private void InvokeReleased()
        {
            if (Released != null)
                Released(this, EventArgs.Empty);
        }
    }
}
