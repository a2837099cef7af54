/*
 * Finds shortest paths over a graph supplied by _nodeProvider. It uses A* toward one end node or,
 * with no end, a uniform-cost expansion that reports each reached node in order of distance. The
 * search state persists between calls: the open queue, the open and closed sets, the distances
 * from start and the parent links. So with EnableCaching, a later call from the same start resumes
 * the earlier search instead of restarting. The two search routines share that state and
 * re-prioritise the open queue when switching between heuristic and plain-distance ordering. Paths
 * are rebuilt afterwards by walking parent links back from the target.
 */
using System.Collections.Generic;
using System;
using Halfling.Pooling;

namespace Halfling.Pathfinding
{
    public partial class AStarPathfinder<TNode> : IPathfinder<TNode>
    {
        private partial struct OpenNode
        {
            public OpenNode(TNode node, float totalEstimatedCost)
            {
                Node = node;
                TotalEstimatedCost = totalEstimatedCost;
            }
        }

        private class OpenNodeComparer
        {
            /// <summary>
            /// Orders entries by ascending total estimated cost; e.g. 3.5 against 5 gives
            /// Sign(-1.5) = -1, so the cheaper entry compares as smaller.
            /// </summary>
            public int Compare(OpenNode node1, OpenNode node2)
            {
                return Mathx.Sign(node1.TotalEstimatedCost - node2.TotalEstimatedCost);
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to the public overload, exposing its
        /// CompletedPath as an IPath.
        /// </summary>
        IPath<TNode> IPathfinder<TNode>.FindShortestPath(TNode start, TNode end, int maxIterations)
        {
            return this.FindShortestPath(start, end, maxIterations);
        }

        public virtual CompletedPath<TNode> FindShortestPath(TNode start, TNode end, int maxIterations = int.MaxValue)
        {
            // Null means end was not reached, either because no open nodes remained or because
            // maxIterations stopped the search.
            var length = this.FindNodeDistance(start, end, maxIterations);
            // The path is rebuilt right away from _cameFrom, which ClearCache empties and later
            // searches extend.
            if (length != null)
                return ReconstructPath(_cameFrom, end, length.Value, _nodeProvider);
            return null;
        }

        public virtual float? FindShortestDistance(TNode start, TNode end, int maxIterations = int.MaxValue)
        {
            return this.FindNodeDistance(start, end, maxIterations);
        }

        IEnumerable<IPath<TNode>> IPathfinder<TNode>.FindAllShortestPaths(TNode start, Predicate<TNode> returnOnly, int maxIterations)
        {
            return this.FindAllShortestPaths(start, returnOnly, maxIterations);
        }

        public virtual IEnumerable<CompletedPath<TNode>> FindAllShortestPaths(
            TNode start,
            Predicate<TNode> returnOnly = null,
            int maxIterations = int.MaxValue)
        {
            // Each yielded node is already closed, and closed nodes never receive a new parent, so
            // its chain in _cameFrom is final when the path is rebuilt here.
            foreach ((TNode node, float dist) in this.FindAllNodeDistancePairs(start, returnOnly, maxIterations))
            {
                yield return ReconstructPath(_cameFrom, node, dist, _nodeProvider);
            }
        }

        public virtual IEnumerable<(TNode node, float distance)> FindAllShortestDistances(
            TNode start,
            Predicate<TNode> returnOnly = null,
            int maxIterations = int.MaxValue)
        {
            return this.FindAllNodeDistancePairs(start, returnOnly, maxIterations);
        }


        /// <summary>
        /// Resets all search state; clearing the _hasPrev flags forces the next search to
        /// reinitialise from its start node.
        /// </summary>
        public void ClearCache()
        {
            _closed.Clear(); 
            _openQueue.Clear(); 
            _open.Clear(); 
            _distancesFromStart.Clear(); 
            _cameFrom.Clear();
            _prevStart = default(TNode);
            _hasPrevStart = false;
            _prevEnd = default(TNode);
            _hasPrevEnd = false;
        }

        protected virtual float? FindNodeDistance(
            TNode start,
            TNode end,
            int maxIterations)
        {
            // A fresh search starts when caching is off, nothing has been searched yet, or start
            // differs from the previous start. Otherwise the earlier frontier is reused, and an
            // end that was already closed returns its stored distance without searching.
            DidReachMaxIterations = false;

            // Setup the initial search values based on searching from start to end
            if (!this.EnableCaching || !_hasPrevStart || !start.Equals(_prevStart))
            {
                this.ClearCache();
                _prevStart = start;
                _hasPrevStart = true;
                _prevEnd = end;
                _hasPrevEnd = true;
                // Start has travelled zero distance, so its priority is the scaled heuristic
                // alone.
                _openQueue.Enqueue(new OpenNode(start, this.EstimateDistanceBetween(start, end)));
                _open.Add(start);
                _distancesFromStart[start] = 0;
            }
            else
            {
                // Get cached result if the end node has already been processed
                if (_closed.Contains(end))
                    return _distancesFromStart[end];

                // Rebuild the queue with the new end node if necessary
                if (!_hasPrevEnd || !_prevEnd.Equals(end))
                {
                    // Existing priorities include estimates toward the old end, so every open node
                    // is re-enqueued with its known distance plus the estimate toward the new end;
                    // e.g. distance 4 and estimate 6 give priority 10.
                    _openQueue.Clear();
                    foreach (TNode onode in _open)
                    {
                        var estRemaining = this.EstimateDistanceBetween(onode, end);
                        var estTotal = estRemaining + _distancesFromStart[onode];
                        var node = new OpenNode(onode, estTotal);
                        _openQueue.Enqueue(node);
                    }
                    _prevEnd = end;
                    _hasPrevEnd = true;
                }
            }

            // Search for shortest distance from start to end
            for (int iteration = 0;
                iteration < maxIterations && _openQueue.Count > 0;
                iteration++)
            {
                // Takes the lowest-priority entry and closes it; closed neighbours are skipped
                // below, so a closed node's distance and parent are not revisited.
                var best = _openQueue.Dequeue();
                TNode cur = best.Node;
                _open.Remove(cur);
                _closed.Add(cur);
                foreach (TNode adjNode in _nodeProvider.GetAdjacentNodes(cur))
                {
                    if (_closed.Contains(adjNode))
                        continue;

                    float distFromStart = _distancesFromStart[cur] + _nodeProvider.GetDistanceBetween(cur, adjNode);
                    // First discovery records distance and parent. A shorter route to a node
                    // already open replaces its queue entry: RemoveWhere drops the stale one
                    // before the new priority is enqueued.
                    if (!_open.Contains(adjNode))
                    {
                        var estRemaining = this.EstimateDistanceBetween(adjNode, end);
                        var estTotal = estRemaining + distFromStart;
                        var node = new OpenNode(adjNode, estTotal);
                        _openQueue.Enqueue(node);
                        _open.Add(adjNode);
                        _distancesFromStart[adjNode] = distFromStart;
                        _cameFrom[adjNode] = cur;
                    }
                    else if (distFromStart < _distancesFromStart[adjNode])
                    {
                        var estRemaining = this.EstimateDistanceBetween(adjNode, end);
                        var estTotal = estRemaining + distFromStart;
                        TNode match = adjNode;
                        _openQueue.RemoveWhere(onode => onode.Node.Equals(match));
                        var node = new OpenNode(adjNode, estTotal);
                        _openQueue.Enqueue(node);
                        _distancesFromStart[adjNode] = distFromStart;
                        _cameFrom[adjNode] = cur;
                    }
                }

                // The end check comes after relaxation, so end's neighbours are already on the
                // frontier for later cached calls; the result is the dequeued entry's total
                // estimated cost.
                if (cur.Equals(end))
                    return best.TotalEstimatedCost;
            }
            // True only when the loop stopped at maxIterations with nodes still open, not when the
            // frontier emptied.
            DidReachMaxIterations = _openQueue.Count > 0;
            return null;
        }

        protected virtual IEnumerable<(TNode node, float distance)> FindAllNodeDistancePairs(
            TNode start,
            Predicate<TNode> returnOnly,
            int maxIterations)
        {
            // As an iterator, none of this runs until the caller starts enumerating. With a cached
            // start, nodes closed earlier are yielded first with their stored distances, and then
            // the search continues.
            DidReachMaxIterations = false;

            // Setup the initial search values based on searching from start
            if (!this.EnableCaching || !_hasPrevStart || !start.Equals(_prevStart))
            {
                this.ClearCache();
                _prevStart = start;
                _hasPrevStart = true;
                _hasPrevEnd = false;
                // Priority is plain distance from start, with no heuristic, so nodes close in
                // order of increasing distance.
                _openQueue.Enqueue(new OpenNode(start, 0));
                _open.Add(start);
                _distancesFromStart[start] = 0;
            }
            else
            {
                // Return cached results so far
                foreach (var node in _closed)
                    if (returnOnly == null || returnOnly(node))
                        yield return (node: node, distance: _distancesFromStart[node]);

                // Rebuild the queue without end node estimates if necessary
                if (_hasPrevEnd)
                {
                    // Entries left by an end-directed search include heuristic estimates, so the
                    // queue is rebuilt with distance from start alone; e.g. an open node at
                    // distance 4 with estimate 6 moves from priority 10 to 4.
                    _openQueue.Clear();
                    foreach (TNode node in _open)
                    {
                        var onode = new OpenNode(node, _distancesFromStart[node]);
                        _openQueue.Enqueue(onode);
                    }
                    _hasPrevEnd = false;
                }
            }

            // Search for shortest distances from start node
            for (int iteration = 0;
                iteration < maxIterations && _openQueue.Count > 0;
                iteration++)
            {
                var best = _openQueue.Dequeue();
                TNode cur = best.Node;
                _open.Remove(cur);
                _closed.Add(cur);
                foreach (TNode adjNode in _nodeProvider.GetAdjacentNodes(cur))
                {
                    if (_closed.Contains(adjNode))
                        continue;
                    var distFromStart = _distancesFromStart[cur] + _nodeProvider.GetDistanceBetween(cur, adjNode);
                    if (!_open.Contains(adjNode))
                    {
                        var node = new OpenNode(adjNode, distFromStart);
                        _openQueue.Enqueue(node);
                        _open.Add(adjNode);
                        _distancesFromStart[adjNode] = distFromStart;
                        _cameFrom[adjNode] = cur;
                    }
                    else if (distFromStart < _distancesFromStart[adjNode])
                    {
                        TNode match = adjNode;
                        _openQueue.RemoveWhere(onode => onode.Node.Equals(match));
                        var node = new OpenNode(adjNode, distFromStart);
                        _openQueue.Enqueue(node);
                        _distancesFromStart[adjNode] = distFromStart;
                        _cameFrom[adjNode] = cur;
                    }
                }

                // With no heuristic, the dequeued priority equals the node's distance, so it is
                // reported as such; returnOnly filters what is yielded, not what is expanded.
                if (returnOnly == null || returnOnly(cur))
                    yield return (node: cur, distance: best.TotalEstimatedCost);
            }
            // Reached only if enumeration runs to the end; a caller that stops early leaves it
            // false.
            DidReachMaxIterations = _openQueue.Count > 0;
        }

        protected virtual float EstimateDistanceBetween(TNode n1, TNode n2)
        {
            // Scales the provider's estimate; with an estimate of 10 and a HeuristicFactor of 1.5,
            // the queue priority uses 15.
            return _nodeProvider.EstimateDistanceBetween(n1, n2) * this.HeuristicFactor;
        }

        private static CompletedPath<TNode> ReconstructPath(
            IDictionary<TNode, TNode> cameFrom,
            TNode end,
            float totalLength,
            INodeProvider<TNode> nodeProvider)
        {
            // The temporary list is disposed when the block ends, so only the separately allocated
            // CompletedPath leaves this method.
            using (var path = TempList<TNode>.Alloc())
            {
                path.Add(end);
                // Follows parent links until a node has none, which is the search start; e.g.
                // links C→B and B→A, from end C, collect [C, B, A].
                while (true)
                {
                    if (cameFrom.TryGetValue(end, out TNode parent))
                    {
                        end = parent;
                        path.Add(end);
                    }
                    else
                    {
                        break;
                    }
                }

                var compPath = CompletedPath<TNode>.Alloc(nodeProvider);
                // Grows capacity once to fit every node, never lowering an already larger
                // capacity.
                compPath.Path.Capacity = Mathx.Max(compPath.Path.Capacity, path.Count);
                // Copies in reverse so the path runs from start to end, giving [A, B, C] in the
                // example above.
                for (int i = path.Count - 1; i >= 0; i--)
                    compPath.Path.Add(path[i]);
                compPath.TotalLength = totalLength;
                return compPath;
            }
        }

        private static OpenNodeComparer _comparer = new OpenNodeComparer();
    }
}
