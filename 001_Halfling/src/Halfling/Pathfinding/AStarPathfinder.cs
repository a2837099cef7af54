/*
 * Runs A* and a heuristic-free variant of it over a graph supplied by a node provider, returning
 * either one shortest path or distance, or every node reached from a start. Both searches share
 * one set of cached state (the open queue and set, the closed set, the distances from start and
 * the predecessor map), keyed on the last start and end. A later call with the same start keeps
 * extending that search instead of starting over, unless caching is off. Paths are built
 * afterwards by walking the predecessor map back from the target node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// A generic implementation of A* pathfinding.
    /// </summary>
    ///
    /// <typeparam name="TNode">The type of a node.</typeparam>
    public partial class AStarPathfinder<TNode>
        : IPathfinder<TNode>
    {
        /// <summary>
        /// Explicit interface implementation that forwards to the public overload, so the interface
        /// can return the concrete path type as its interface.
        /// </summary>
        IPath<TNode> IPathfinder<TNode>.FindShortestPath(TNode start, TNode end, int maxIterations)
            => FindShortestPath(start, end, maxIterations);

        /// <inheritdoc cref="IPathfinder{TNode}.FindShortestPath(TNode,TNode,int)"/>
        public virtual CompletedPath<TNode> FindShortestPath(TNode start, TNode end,
            int maxIterations = int.MaxValue)
        {
            // Null means the end was not reached, either because the open queue ran out or because
            // the iteration limit was hit first (see DidReachMaxIterations).
            var distance = FindNodeDistance(start, end, maxIterations);
            if (!distance.HasValue) return null;
            else return ReconstructPath(_cameFrom, end, distance.Value, _nodeProvider);
        }

        /// <inheritdoc cref="IPathfinder{TNode}.FindShortestDistance(TNode,TNode,int)"/>
        public virtual float? FindShortestDistance(TNode start, TNode end,
            int maxIterations = int.MaxValue)
            => FindNodeDistance(start, end, maxIterations);

        /// <summary>
        /// Forwards to the public overload so interface callers get the concrete paths as their
        /// interface type.
        /// </summary>
        IEnumerable<IPath<TNode>> IPathfinder<TNode>.FindAllShortestPaths(TNode start,
            Predicate<TNode> returnOnly, int maxIterations)
            => FindAllShortestPaths(start, returnOnly, maxIterations);

        /// <inheritdoc cref="IPathfinder{TNode}.FindAllShortestPaths(TNode,Predicate{TNode},int)"/>
        public virtual IEnumerable<CompletedPath<TNode>> FindAllShortestPaths(TNode start,
            Predicate<TNode> returnOnly = null, int maxIterations = int.MaxValue)
        {
            // This is a lazy iterator. Each path is rebuilt from _cameFrom at the moment its node
            // is yielded, so it reflects the predecessor map as the search stands at that point.
            foreach ((var node, var distance)
                in FindAllNodeDistancePairs(start, returnOnly, maxIterations)) {
                yield return ReconstructPath(_cameFrom, node, distance, _nodeProvider);
            }
        }

        /// <inheritdoc cref="IPathfinder{TNode}.FindAllShortestDistances(TNode,Predicate{TNode},int)"/>
        public virtual IEnumerable<(TNode node, float distance)> FindAllShortestDistances(
            TNode start, Predicate<TNode> returnOnly = null, int maxIterations = int.MaxValue)
            => FindAllNodeDistancePairs(start, returnOnly, maxIterations);

        /// <summary>
        /// Manually clear the A* cache.
        /// </summary>
        public void ClearCache()
        {
            // Emptying every collection and dropping both remembered endpoints makes the next
            // search take the full rebuild branch.
            _closed.Clear();
            _openQueue.Clear();
            _open.Clear();
            _distancesFromStart.Clear();
            _cameFrom.Clear();
            _prevStart = default;
            _hasPrevStart = false;
            _prevEnd = default;
            _hasPrevEnd = false;
        }

        protected virtual float? FindNodeDistance(TNode start, TNode end, int maxIterations)
        {
            // Reset on every call so the flag describes only this search.
            DidReachMaxIterations = false;

            // If our cached view of the graph is not valid, reevaluate
            // the A* view from the start.
            if (!EnableCaching || !_hasPrevStart || !start.Equals(_prevStart)) {
                _closed.Clear();
                _openQueue.Clear();
                _open.Clear();
                _distancesFromStart.Clear();
                _cameFrom.Clear();

                _prevStart = start;
                _hasPrevStart = true;
                _prevEnd = end;
                _hasPrevEnd = true;

                // The start has a distance of zero, so its priority is just the scaled estimate to
                // the end.
                _openQueue.Enqueue(new OpenNode(start,
                    EstimateDistanceBetween(start, end)));
                _open.Add(start);
                _distancesFromStart[start] = 0.0f;
            } else {
                // Otherwise, the cached version is valid.
                // We can do some optimizations here: for example if the end is in the list of
                // already evaluated nodes, we can immediately return with the distance.
                if (_closed.Contains(end)) return _distancesFromStart[end];

                // Reevaluates the pqueue with updated estimated distances, since the end changed.
                if (!_hasPrevEnd || !_prevEnd.Equals(end)) {
                    // The queue priorities include an estimate toward the old end, so every open
                    // node is re-queued with its known distance plus a fresh estimate toward the
                    // new end. For example, a node 3 from the start with a new estimate of 4 gets
                    // priority 7.
                    _openQueue.Clear();
                    foreach (var node in _open) {
                        var estimate = EstimateDistanceBetween(node, end);
                        var totalCost = estimate + _distancesFromStart[node];
                        var nextNode = new OpenNode(node, totalCost);
                        _openQueue.Enqueue(nextNode);
                    }
                    _prevEnd = end;
                    _hasPrevEnd = true;
                }
            }

            // Evaluate the graph.
            for (var numIter = 0; numIter < maxIterations && _openQueue.Count > 0; numIter++) {
                // The cheapest open node is settled: it leaves the open set and joins the closed
                // set. Closed nodes are never reopened later.
                var current = _openQueue.Dequeue();
                var node = current.Node;
                _open.Remove(node);
                _closed.Add(node);

                // Settled neighbours are skipped. The rest are either newly discovered or checked
                // for a shorter route through this node.
                foreach (var adj in _nodeProvider.GetAdjacentNodes(node)) {
                    // Skip nodes that are already evaluated.
                    if (_closed.Contains(adj)) continue;

                    // Tentative distance from the start through this node. For example, a node at
                    // distance 3 with an edge cost of 2 gives 5.
                    var adjGscore = _distancesFromStart[node]
                        + _nodeProvider.GetDistanceBetween(node, adj);

                    // A newly discovered node is queued and recorded with this node as its
                    // predecessor.
                    if (!_open.Contains(adj)) {
                        var estimate = EstimateDistanceBetween(adj, end);
                        var totalCost = estimate + adjGscore;
                        var nextNode = new OpenNode(adj, totalCost);
                        _openQueue.Enqueue(nextNode);
                        _open.Add(adj);
                        _distancesFromStart[adj] = adjGscore;
                        _cameFrom[adj] = node;
                    } else if (adjGscore < _distancesFromStart[adj]) {
                        var estimate = EstimateDistanceBetween(adj, end);
                        var totalCost = estimate + adjGscore;

                        var match = adj;
                        // The old queue entry is removed before the cheaper one is added, so the
                        // node is queued only once. A capture copy, match, is used in the lambda.
                        _openQueue.RemoveWhere(onode => onode.Node.Equals(match));

                        var nextNode = new OpenNode(adj, totalCost);
                        _openQueue.Enqueue(nextNode);
                        _distancesFromStart[adj] = adjGscore;
                        _cameFrom[adj] = node;
                    }
                }

                // If we found the end, we're done.
                if (node.Equals(end)) return current.TotalEstimatedCost;
            }

            // True only when the loop stopped with nodes still queued, that is, when the iteration
            // limit ended the search before the graph ran out.
            DidReachMaxIterations = _openQueue.Count > 0;
            return null;
        }

        /// <summary>
        /// Dijkstra-style expansion in which the priority is the distance from the start alone.
        /// Every settled node is yielded in order of its distance. Because this is an iterator,
        /// none of this work, including the state changes, happens until the result is enumerated.
        /// </summary>
        protected virtual IEnumerable<(TNode node, float distance)> FindAllNodeDistancePairs(
            TNode start, Predicate<TNode> returnOnly, int maxIterations)
        {
            DidReachMaxIterations = false;
            // If our cached view of the graph is not valid, reevaluate
            // the A* view from the start.
            if (!EnableCaching || !_hasPrevStart || !start.Equals(_prevStart)) {
                _closed.Clear();
                _openQueue.Clear();
                _open.Clear();
                _distancesFromStart.Clear();
                _cameFrom.Clear();

                _prevStart = start;
                _hasPrevStart = true;
                // No end is involved, so the queue holds no estimates and a later FindNodeDistance
                // call must rebuild the priorities for its end.
                _hasPrevEnd = false;

                // The start goes in with priority 0 because this search ignores the heuristic.
                _openQueue.Enqueue(new OpenNode(start, 0));
                _open.Add(start);
                _distancesFromStart[start] = 0.0f;
            } else {
                // Return the cached nodes.
                foreach (var cnode in _closed) {
                    if (returnOnly == null || returnOnly(cnode)) {
                        // Nodes already settled by an earlier search are reported first, using
                        // their stored distances.
                        yield return (node: cnode, distance: _distancesFromStart[cnode]);
                    }
                }

                // Requeue if we need to.
                if (_hasPrevEnd) {
                    // A previous FindNodeDistance left priorities that include estimates, so the
                    // open nodes are re-queued by distance from the start alone.
                    _openQueue.Clear();
                    foreach (var node in _open) {
                        var nextNode = new OpenNode(node, _distancesFromStart[node]);
                        _openQueue.Enqueue(nextNode);
                    }
                    _hasPrevEnd = false;
                }
            }

            // Evaluate the graph.
            for (var nIter = 0; nIter < maxIterations && _openQueue.Count > 0; nIter++) {
                var current = _openQueue.Dequeue();
                var node = current.Node;
                _open.Remove(node);
                _closed.Add(node);

                foreach (var adj in _nodeProvider.GetAdjacentNodes(node)) {
                    // Skip nodes that are already evaluated.
                    if (_closed.Contains(adj)) continue;

                    var adjGscore = _distancesFromStart[node]
                        + _nodeProvider.GetDistanceBetween(node, adj);
                    // Priorities here are plain distances, for example a node at 3 plus an edge of
                    // 2 enters at 5.
                    if (!_open.Contains(adj)) {
                        var nextNode = new OpenNode(adj, adjGscore);
                        _openQueue.Enqueue(nextNode);
                        _open.Add(adj);
                        _distancesFromStart[adj] = adjGscore;
                        _cameFrom[adj] = node;
                    } else if (adjGscore < _distancesFromStart[adj]) {
                        var match = adj;
                        _openQueue.RemoveWhere(onode => onode.Node.Equals(match));
                        var nextNode = new OpenNode(adj, adjGscore);
                        _openQueue.Enqueue(nextNode);
                        _distancesFromStart[adj] = adjGscore;
                        _cameFrom[adj] = node;
                    }
                }

                if (returnOnly == null || returnOnly(node)) {
                    // Every queue entry in this method carries its distance from the start, so the
                    // dequeued cost is that node's distance.
                    yield return (node: node, distance: current.TotalEstimatedCost);
                }
            }

            // Set after the loop, so it is only meaningful once the enumeration has finished.
            DidReachMaxIterations = _openQueue.Count > 0;
        }

        /// <summary>
        /// Scales the provider's estimate by HeuristicFactor, so an estimate of 4 with a factor of
        /// 1.5 becomes 6.
        /// </summary>
        protected virtual float EstimateDistanceBetween(TNode n1, TNode n2)
            => _nodeProvider.EstimateDistanceBetween(n1, n2) * HeuristicFactor;

        /// <summary>
        /// Walks predecessors from the end back to the start, which is the one node without an
        /// entry, then reverses the result into a path that runs from start to end.
        /// </summary>
        private static CompletedPath<TNode> ReconstructPath(
            IDictionary<TNode, TNode> stampedPrevs, TNode end, float totalLength,
            INodeProvider<TNode> nodeProvider)
        {
            // The temporary list comes from a pool and is released when the using block ends, even
            // after the return.
            using (var newPathList = Pooling.TempList<TNode>.Alloc()) {
                newPathList.Add(end);
                while (stampedPrevs.TryGetValue(end, out var prev)) {
                    end = prev;
                    newPathList.Add(end);
                }

                var path = CompletedPath<TNode>.Alloc(nodeProvider);
                // Grows the path's capacity to fit all the nodes before adding them, and never
                // shrinks it.
                path.Path.Capacity = Mathx.Max(path.Path.Capacity, newPathList.Count);
                // The nodes were collected from end to start, so they are added in reverse to give
                // start-to-end order.
                for (int n = newPathList.Count - 1; n >= 0; n--) path.Path.Add(newPathList[n]);
                path.TotalLength = totalLength;
                return path;
            }
        }

        /// <summary>
        /// The comparer is shared by every search of this node type, so it is created once per
        /// closed generic type.
        /// </summary>
        static AStarPathfinder()
        {
            _comparer = new OpenNodeComparer();
        }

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
            /// Orders open nodes by TotalEstimatedCost, passing the cost difference through
            /// Mathx.Sign instead of casting it to int.
            /// </summary>
            public int Compare(OpenNode node1, OpenNode node2)
            {
                return Mathx.Sign(node1.TotalEstimatedCost - node2.TotalEstimatedCost);
            }
        }
    }
}
