/*
 * Finds shortest routes over a graph supplied by an INodeProvider, using A* when a target is given
 * and a plain distance-ordered expansion when every reachable node is wanted. Both searches share
 * one set of state: the open queue and its mirror set, the closed set, the distance-from-start
 * table, and the predecessor table that ReconstructPath walks backwards to build a path. When
 * caching is on and the start repeats, a call resumes from that state instead of starting over,
 * and it re-scores the open queue if the target or the kind of search changed. Each pass of a
 * search loop expands one node, so maxIterations caps the work done per call.
 */
using System;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Pathfinding {

    public class AStarPathfinder <TNode> : IPathfinder<TNode> {

        protected readonly INodeProvider<TNode> _nodeProvider;
        /// <summary>
        /// Nodes already expanded; once a node is here, its distance and predecessor are never
        /// updated again, because neighbors in this set are skipped.
        /// </summary>
        private readonly HashSet<TNode> _closed = new HashSet<TNode>();
        /// <summary>
        /// Holds one entry per node in _open, ordered by the cost stored in the entry, which is the
        /// A* total or just the distance from start, depending on the search that filled it.
        /// </summary>
        private readonly MinQueue<OpenNode> _openQueue = new MinQueue<OpenNode>(_comparer);
        /// <summary>
        /// Mirrors the queue's contents so membership can be tested without scanning the queue.
        /// </summary>
        private readonly HashSet<TNode> _open = new HashSet<TNode>();
        private readonly Dictionary<TNode, float> _distancesFromStart = new Dictionary<TNode, float>();
        /// <summary>
        /// Predecessor on the best known route; the start never gets an entry, which is what ends
        /// the backward walk in ReconstructPath.
        /// </summary>
        private readonly Dictionary<TNode, TNode> _cameFrom = new Dictionary<TNode, TNode>();

        /// <summary>
        /// Start and target of the cached state; _hasPrevEnd is false when the queue is ordered by
        /// plain distance rather than by an estimate toward a target.
        /// </summary>
        private TNode _prevStart;
        private bool  _hasPrevStart;
        private TNode _prevEnd; 
        private bool  _hasPrevEnd;

        private static readonly OpenNodeComparer _comparer = new OpenNodeComparer();



        /// <summary>
        /// Multiplies every provider estimate; it defaults to 1.00001, so estimates are weighted
        /// slightly more than the provider gives them.
        /// </summary>
        public float HeuristicFactor {get;set;}

        public bool EnableCaching {get;set;}

        /// <summary>
        /// Set to true only when a search stopped on its iteration limit while open nodes remained;
        /// running out of nodes leaves it false.
        /// </summary>
        public bool DidReachMaxIterations { get; private set; }



        public AStarPathfinder( INodeProvider<TNode> nodeProvider ) {
            if( nodeProvider == null ) {
                throw new ArgumentNullException("nodeProvider");
            }

            HeuristicFactor = 1.00001f;
            EnableCaching = true;
            _nodeProvider = nodeProvider;
        }

        /// <summary>
        /// Forwards to the public overload, which returns the concrete CompletedPath type.
        /// </summary>
        IPath<TNode> IPathfinder<TNode>.FindShortestPath( TNode start, TNode end, int maxIterations ) {
            return FindShortestPath( start, end, maxIterations );
        }


        /// <summary>
        /// Returns null when the end was not reached, either because it is unreachable or because
        /// maxIterations ran out.
        /// </summary>
        public virtual CompletedPath<TNode> FindShortestPath( TNode start, TNode end, int maxIterations=int.MaxValue ) {
            float? dst = FindNodeDistance( start, end, maxIterations );
            return dst == null ? null : ReconstructPath( _cameFrom, end, dst.Value, _nodeProvider );
        }
        
        public virtual float? FindShortestDistance( TNode start, TNode end, int maxIterations=int.MaxValue ) {
            return FindNodeDistance( start, end, maxIterations );
        }
        
        IEnumerable<IPath<TNode>> IPathfinder<TNode>.FindAllShortestPaths( TNode start, Predicate<TNode> returnOnly, int maxIterations ) {
            return FindAllShortestPaths( start, returnOnly, maxIterations );
        }

        /// <summary>
        /// Lazy: the search runs as the sequence is enumerated, and each path is rebuilt from the
        /// shared predecessor table at the moment its node is yielded.
        /// </summary>
        public virtual IEnumerable<CompletedPath<TNode>> FindAllShortestPaths( TNode start, Predicate<TNode> returnOnly=null, int maxIterations=int.MaxValue ) {
            foreach( var pair in FindAllNodeDistancePairs( start, returnOnly, maxIterations ) ) {
                yield return ReconstructPath( _cameFrom, pair.Node, pair.Distance, _nodeProvider );
            }
        }
        
        public virtual IEnumerable<NodeDistancePair<TNode>> FindAllShortestDistances( TNode start, Predicate<TNode> returnOnly=null, int maxIterations=int.MaxValue ) {
            return FindAllNodeDistancePairs( start, returnOnly, maxIterations );
        }
        
        /// <summary>
        /// Forces the next search to start from scratch even if the start node repeats.
        /// </summary>
        public void ClearCache() {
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

        protected virtual float? FindNodeDistance( TNode start, TNode end, int maxIterations ) {
            DidReachMaxIterations = false;

            // A new start, or caching turned off, discards all state and seeds the queue with only
            // the start node.
            if( !EnableCaching || !_hasPrevStart || !(start.Equals(_prevStart)) )  {
                _closed.Clear();
                _openQueue.Clear();
                _open.Clear();
                _distancesFromStart.Clear();
                _cameFrom.Clear();

                _prevStart = start;
                _hasPrevStart = true;

                _prevEnd = end;
                _hasPrevEnd = true;

                _openQueue.Enqueue( new OpenNode( start, EstimateDistanceBetween( start, end ) ) );
                _open.Add( start );
                _distancesFromStart[start] = 0f;


            } else {
                // Cached hit: a closed node's distance is already final, so no further search is
                // needed.
                if( _closed.Contains(end) ) {
                    return _distancesFromStart[end];
                }

                // The queued totals were computed against the old target, so every open node is
                // re-scored as its distance plus its estimate to the new end.
                if( !_hasPrevEnd || !(_prevEnd.Equals(end)) ) {
                    _openQueue.Clear();
                    foreach( var node in _open ) {
                        float estDst = EstimateDistanceBetween( node, end );
                        float totEstDst = estDst + _distancesFromStart[node];
                        var onode = new OpenNode( node, totEstDst );
                        _openQueue.Enqueue( onode );
                    }
                    _prevEnd = end;
                    _hasPrevEnd = true;
                }

            }

            // With the same start and end, the loop simply resumes from the queue left by the
            // previous call.
            for( int i=0;  i<maxIterations && _openQueue.Count>0; i++ ) {
                var node = _openQueue.Dequeue();
                var current = node.Node;

                _open.Remove( current );
                _closed.Add( current );

                foreach( var neighbor in _nodeProvider.GetAdjacentNodes(current) ) {
                    if( _closed.Contains(neighbor) ) {
                        continue;
                    }

                    // Distance to the neighbor through current; for example, current at 4 and an
                    // edge of 2.5 gives 6.5.
                    float tentGScore = _distancesFromStart[current] + _nodeProvider.GetDistanceBetween( current, neighbor );

                    if( !_open.Contains(neighbor) ) {
                        float estDst = EstimateDistanceBetween( neighbor, end );
                        float totEstDst = estDst + tentGScore;

                        var newNode = new OpenNode( neighbor, totEstDst );
                        _openQueue.Enqueue( newNode );

                        _open.Add( neighbor );
                        _distancesFromStart[neighbor] = tentGScore;
                        _cameFrom[neighbor] = current;

                    } else {
                        // Only a strictly shorter route replaces the stored one, so on a tie the
                        // first predecessor found is kept.
                        if( tentGScore < _distancesFromStart[neighbor] ) {
                            float estDst = EstimateDistanceBetween( neighbor, end );
                            float totEstDst = estDst + tentGScore;

                            var match = neighbor;
                            // The old entry is removed before re-adding, so the queue keeps a
                            // single entry per open node and stays in step with _open.
                            _openQueue.RemoveWhere( onode => {
                                var n = onode.Node;
                                return n.Equals(match);
                            } );

                            var newNode = new OpenNode( neighbor, totEstDst );
                            _openQueue.Enqueue( newNode );

                            _distancesFromStart[neighbor] = tentGScore;
                            _cameFrom[neighbor] = current;
                        }

                    }
                }


                // The end is tested after its neighbors are expanded, so they are already queued
                // if the search later resumes with caching.
                if( current.Equals(end) ) {
                    // The value returned is the queued total, which is the distance plus the
                    // scaled estimate from the end to itself.
                    return node.TotalEstimatedCost;
                }
            }


            DidReachMaxIterations = (_openQueue.Count > 0);
            return null;
        }

        protected virtual IEnumerable<NodeDistancePair<TNode>> FindAllNodeDistancePairs( TNode start, Predicate<TNode> returnOnly, int maxIterations ) {
            // As an iterator, this reset and the whole search run only when enumeration begins,
            // not at the call.
            DidReachMaxIterations = false;

            if( !EnableCaching || !_hasPrevStart || !(start.Equals(_prevStart)) )  {
                _closed.Clear();
                _openQueue.Clear();
                _open.Clear();
                _distancesFromStart.Clear();
                _cameFrom.Clear();

                _prevStart = start;
                _hasPrevStart = true;

                _hasPrevEnd = false;

                // The priority is the distance from start alone, with no estimate, so nodes close
                // in order of increasing distance.
                _openQueue.Enqueue( new OpenNode( start, 0 ) );
                _open.Add( start );
                _distancesFromStart[start] = 0f;

            } else {
                // Nodes closed by earlier calls are reported first, using their stored distances.
                foreach( var closedNode in _closed ) {
                    if( returnOnly == null || returnOnly(closedNode) ) {
                        yield return new NodeDistancePair<TNode>( closedNode, _distancesFromStart[closedNode] );
                    }
                }


                // A queue left by an A* call is ordered by totals that include estimates, so it is
                // rebuilt keyed on plain distance.
                if( _hasPrevEnd ) {
                    _openQueue.Clear();
                    foreach( var node in _open ) {
                        var onode = new OpenNode( node, _distancesFromStart[node] );
                        _openQueue.Enqueue( onode );
                    }
                    _hasPrevEnd = false;
                }
            }

            for( int j=0;  j<maxIterations && _openQueue.Count>0; j++ ) {
                var node = _openQueue.Dequeue();
                var current = node.Node;

                _open.Remove( current );
                _closed.Add( current );

                foreach( var neighbor in _nodeProvider.GetAdjacentNodes(current) ) {
                    if( _closed.Contains(neighbor) ) {
                        continue;
                    }

                    float tentGScore = _distancesFromStart[current] + _nodeProvider.GetDistanceBetween( current, neighbor );

                    if( !_open.Contains(neighbor) ) {
                        var newNode = new OpenNode( neighbor, tentGScore );
                        _openQueue.Enqueue( newNode );

                        _open.Add( neighbor );
                        _distancesFromStart[neighbor] = tentGScore;
                        _cameFrom[neighbor] = current;

                    } else {
                        if( tentGScore < _distancesFromStart[neighbor] ) {
                            var match = neighbor;
                            _openQueue.RemoveWhere( onode => {
                                var n = onode.Node;
                                return n.Equals(match);
                            } );

                            var newNode = new OpenNode( neighbor, tentGScore );
                            _openQueue.Enqueue( newNode );

                            _distancesFromStart[neighbor] = tentGScore;
                            _cameFrom[neighbor] = current;
                        }
                    }
                }

                if( returnOnly == null || returnOnly(current) ) {
                    // Here the stored cost equals the distance from start, since no estimate was
                    // added.
                    yield return new NodeDistancePair<TNode>( current, node.TotalEstimatedCost );
                }
            }

            DidReachMaxIterations = (_openQueue.Count > 0);
        }

        protected virtual float EstimateDistanceBetween( TNode n1, TNode n2 ) {
            return _nodeProvider.EstimateDistanceBetween(n1,n2) * HeuristicFactor;
        }

        /// <summary>
        /// Walks predecessors back from end and prepends each one; for example, cameFrom {B→A, C→B}
        /// with end C yields [A, B, C].
        /// </summary>
        private static CompletedPath<TNode> ReconstructPath( IDictionary<TNode,TNode> cameFrom, TNode end, float totalLength, INodeProvider<TNode> nodeProvider ) {
            var reversedList = new LinkedList<TNode>();
            reversedList.AddFirst(end);
            TNode current;
            while( cameFrom.TryGetValue(end,out current) ) {
                end = current;
                reversedList.AddFirst(end);
            }

            var list = new List<TNode>( reversedList.Count );
            list.AddRange(reversedList);

            return new CompletedPath<TNode>( nodeProvider, totalLength, list.AsReadOnly() );
        }



        private struct OpenNode {
            public readonly TNode Node;
            public readonly float TotalEstimatedCost;
            
            public OpenNode( TNode node, float totalEstimatedCost ) {
                Node = node;
                TotalEstimatedCost = totalEstimatedCost;
            }
        }

        private class OpenNodeComparer : IComparer<OpenNode> {

            public int Compare( OpenNode node1, OpenNode node2 ) {
                // The sign of the difference orders entries by cost, so a cost of 3.5 ranks before
                // 5; a NaN cost makes Math.Sign throw an ArithmeticException.
                return Math.Sign( node1.TotalEstimatedCost - node2.TotalEstimatedCost );
            }
        }

    }

}
