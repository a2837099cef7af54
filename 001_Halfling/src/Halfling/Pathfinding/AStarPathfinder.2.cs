/*
 * Finds shortest paths and distances over a graph that an INodeProvider describes, using an A*
 * search whose state survives between calls. The closed set, the open set with its priority queue,
 * the distances from start and the predecessor map are instance fields. A later call with the same
 * start picks up where the earlier search stopped instead of starting over. Single-target searches
 * rank open nodes by distance plus a scaled heuristic estimate, while the all-targets enumeration
 * ranks them by distance alone. Paths are rebuilt by walking the predecessor map back from the
 * target, so interleaving searches on one instance changes what earlier lazy enumerations read.
 */
using System;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Pathfinding
{
	public partial class AStarPathfinder<TNode> : IPathfinder<TNode>
	{
		public AStarPathfinder(INodeProvider<TNode> nodeProvider)
		{
			if (nodeProvider == null)
				throw new ArgumentNullException(nameof(nodeProvider));

			// Every provider estimate is multiplied by this factor in EstimateDistanceBetween, so
			// a value of 1.00001 makes each estimate slightly larger than the provider's own.
			HeuristicFactor = 1 + 1e-5f;
			EnableCaching = true;
			_nodeProvider = nodeProvider;
		}



		IPath<TNode> IPathfinder<TNode>.FindShortestPath(TNode start, TNode end, int maxIterations)
		{
			return FindShortestPath(start, end, maxIterations);
		}

		public virtual CompletedPath<TNode> FindShortestPath(TNode start, TNode end, int maxIterations = int.MaxValue)
		{
			// Null means the end was not settled, either because maxIterations ran out or because
			// every reachable node was closed first.
			float? totalLength = FindNodeDistance(start, end, maxIterations);

			if (!totalLength.HasValue)
				return null;

			// _cameFrom still holds the predecessors from the search that just ran.
			return ReconstructPath(_cameFrom, end, totalLength.Value, _nodeProvider);
		}

		public virtual float? FindShortestDistance(TNode start, TNode end, int maxIterations = int.MaxValue)
		{
			return FindNodeDistance(start, end, maxIterations);
		}



		IEnumerable<IPath<TNode>> IPathfinder<TNode>.FindAllShortestPaths(TNode start, Predicate<TNode> returnOnly, int maxIterations)
		{
			return FindAllShortestPaths(start, returnOnly, maxIterations);
		}

		public virtual IEnumerable<CompletedPath<TNode>> FindAllShortestPaths(TNode start, Predicate<TNode> returnOnly = null, int maxIterations = int.MaxValue)
		{
			foreach (NodeDistancePair<TNode> pair in FindAllNodeDistancePairs(start, returnOnly, maxIterations))
			{
				// The enumeration is lazy, so each path is rebuilt from _cameFrom as it stands
				// when that pair is produced.
				yield return ReconstructPath(_cameFrom, pair.Node, pair.Distance, _nodeProvider);
			}
		}

		public virtual IEnumerable<NodeDistancePair<TNode>> FindAllShortestDistances(TNode start, Predicate<TNode> returnOnly = null, int maxIterations = int.MaxValue)
		{
			return FindAllNodeDistancePairs(start, returnOnly, maxIterations);
		}



		public void ClearCache()
		{
			_closed.Clear();
			_openQueue.Clear();
			_open.Clear();
			_distancesFromStart.Clear();
			_cameFrom.Clear();

			// The flag, not the reset value, is what marks the start as unset, since
			// default(TNode) may itself be a real node.
			_prevStart = default(TNode);
			_hasPrevStart = false;

			_prevEnd = default(TNode);
			_hasPrevEnd = false;
		}



		protected virtual float? FindNodeDistance(TNode start, TNode end, int maxIterations)
		{
			// Reset the flag.
			DidReachMaxIterations = false;


			// If the cache is disabled or we start a new search
			if (     !EnableCaching
				 || !_hasPrevStart
				 ||  !start.Equals(_prevStart))
			{
				// A different start invalidates every cached distance and predecessor, so the
				// whole search state is discarded.
				_closed.Clear();
				_openQueue.Clear();
				_open.Clear();
				_distancesFromStart.Clear();
				_cameFrom.Clear();

				_prevStart = start;
				_hasPrevStart = true;

				_prevEnd = end;
				_hasPrevEnd = true;

				// The start's distance is 0, so its priority is only the heuristic estimate to the
				// end.
				_openQueue.Enqueue(new OpenNode(start, EstimateDistanceBetween(start, end)));
				_open.Add(start);

				_distancesFromStart[start] = 0;
			}
			else
			{
				// If the reuqested end is a node that was already calculated before.
				if (_closed.Contains(end))
				{
					// A closed node's distance is final, so no iterations are spent and
					// DidReachMaxIterations stays false.
					return _distancesFromStart[end];
				}
				else if (!_hasPrevEnd || !_prevEnd.Equals(end))
				{
					// Rebuild the queue with the new end.
					_openQueue.Clear();

					// Open nodes keep their distances from start, but their priorities depend on
					// the end; a node at distance 3 with an estimate of 4 to the new end is queued
					// with priority 7.
					foreach (TNode node in _open)
					{
						float distanceToEnd = EstimateDistanceBetween(node, end);
						float totalEstimatedCost = distanceToEnd + _distancesFromStart[node];

						var newOpenNode = new OpenNode(node, totalEstimatedCost);
						_openQueue.Enqueue(newOpenNode);
					}

					_prevEnd = end;
					_hasPrevEnd = true;
				}
			}



			// Loop for at most maxIterations times.
			for (int i = 0; i < maxIterations && _openQueue.Count > 0; i++)
			{
				// Get the node with the lowest total estimated cost from the open set.
				OpenNode openNode = _openQueue.Dequeue();
				TNode node = openNode.Node;

				// Remove from the open set and add to the closed set.
				_open.Remove(node);
				_closed.Add(node);

				// Process the neighbors
				foreach (TNode neighbor in _nodeProvider.GetAdjacentNodes(node))
				{
					// Closed neighbors already have their final distance and are never reopened.
					if (_closed.Contains(neighbor))
						continue;

					// This is the cost of reaching the neighbor through the current node, compared
					// below with any cost already recorded for it.
					float tentative_distanceToNeighbor = _distancesFromStart[node] + _nodeProvider.GetDistanceBetween(node, neighbor);

					if (!_open.Contains(neighbor))
					{
						float distanceToEnd = EstimateDistanceBetween(neighbor, end);
						float totalEstimatedCost = distanceToEnd + tentative_distanceToNeighbor;

						var newNeighborOpenNode = new OpenNode(neighbor, totalEstimatedCost);

						_openQueue.Enqueue(newNeighborOpenNode);
						_open.Add(neighbor);
						_distancesFromStart[neighbor] = tentative_distanceToNeighbor;
						_cameFrom[neighbor] = node;
					}
					else if (tentative_distanceToNeighbor < _distancesFromStart[neighbor])
					{
						float distanceToEnd = EstimateDistanceBetween(neighbor, end);
						float totalEstimatedCost = distanceToEnd + tentative_distanceToNeighbor;

						var newNeighborOpenNode = new OpenNode(neighbor, totalEstimatedCost);

						// The stale entry is removed before the new one is enqueued, so the queue
						// holds at most one entry for each open node.
						_openQueue.RemoveWhere((onode) =>
						{
							var n = onode.Node;
							return n.Equals(neighbor);
						});

						_openQueue.Enqueue(newNeighborOpenNode);
						_distancesFromStart[neighbor] = tentative_distanceToNeighbor;
						_cameFrom[neighbor] = node;
					}
				}


				// Return the distance if node is the desired end.
				if (node.Equals(end))
				{
					// The queued priority of the end node is its distance from start plus the
					// scaled estimate from the end to itself.
					return openNode.TotalEstimatedCost;
				}
			}

			// True only when the iteration limit stopped the loop while nodes were still open; an
			// emptied queue leaves it false.
			DidReachMaxIterations = _openQueue.Count > 0;

			return null;
		}

		/// <summary>
		/// Being an iterator, this method does nothing until enumerated, and each step settles one
		/// node in increasing order of distance from start.
		/// </summary>
		protected virtual IEnumerable<NodeDistancePair<TNode>> FindAllNodeDistancePairs(TNode start, Predicate<TNode> returnOnly, int maxIterations)
		{
			// Reset the flag.
			DidReachMaxIterations = false;


			// If the cache is disabled or we start a new search
			if (     !EnableCaching
				 || !_hasPrevStart
				 ||  !start.Equals(_prevStart))
			{
				_closed.Clear();
				_openQueue.Clear();
				_open.Clear();
				
				_distancesFromStart.Clear();
				_cameFrom.Clear();

				_prevStart = start;
				_hasPrevStart = true;

				// A false flag tells later calls that the queue priorities are plain distances
				// with no heuristic added.
				_hasPrevEnd = false;

				
				_openQueue.Enqueue(new OpenNode(start, 0));
				_open.Add(start);

				_distancesFromStart[start] = 0;
			}
			else
			{
				// Nodes closed by earlier calls are reported first with their stored final
				// distances.
				foreach (TNode closedNode in _closed)
				{
					if (returnOnly != null && !returnOnly(closedNode))
						continue;

					yield return new NodeDistancePair<TNode>(closedNode, _distancesFromStart[closedNode]);
				}

				// The last search ranked the queue by a heuristic, so every open node is requeued
				// by its distance alone before expanding further.
				if (_hasPrevEnd)
				{
					// Rebuild the queue without the heuristic.
					_openQueue.Clear();

					foreach (TNode node in _open)
					{
						float totalEstimatedCost = _distancesFromStart[node];

						var newOpenNode = new OpenNode(node, totalEstimatedCost);
						_openQueue.Enqueue(newOpenNode);
					}

					_hasPrevEnd = false;
				}
			}



			// Loop for at most maxIterations times.
			for (int i = 0; i < maxIterations && _openQueue.Count > 0; i++)
			{
				// Get the node with the lowest total estimated cost from the open set.
				OpenNode openNode = _openQueue.Dequeue();
				TNode node = openNode.Node;

				// Remove from the open set and add to the closed set.
				_open.Remove(node);
				_closed.Add(node);

				// Process the neighbors
				foreach (TNode neighbor in _nodeProvider.GetAdjacentNodes(node))
				{
					if (_closed.Contains(neighbor))
						continue;

					float tentative_distanceToNeighbor = _distancesFromStart[node] + _nodeProvider.GetDistanceBetween(node, neighbor);

					if (!_open.Contains(neighbor))
					{
						var newNeighborOpenNode = new OpenNode(neighbor, tentative_distanceToNeighbor);

						_openQueue.Enqueue(newNeighborOpenNode);
						_open.Add(neighbor);
						_distancesFromStart[neighbor] = tentative_distanceToNeighbor;
						_cameFrom[neighbor] = node;
					}
					else if (tentative_distanceToNeighbor < _distancesFromStart[neighbor])
					{
						var newNeighborOpenNode = new OpenNode(neighbor, tentative_distanceToNeighbor);

						_openQueue.RemoveWhere((onode) =>
						{
							var n = onode.Node;
							return n.Equals(neighbor);
						});

						_openQueue.Enqueue(newNeighborOpenNode);
						_distancesFromStart[neighbor] = tentative_distanceToNeighbor;
						_cameFrom[neighbor] = node;
					}
				}


				// The filter applies only to what is yielded, so rejected nodes are still expanded
				// and their neighbors still reached.
				if (returnOnly != null && !returnOnly(node))
					continue;

				// Without a heuristic, the dequeued priority equals the node's final distance from
				// start.
				yield return new NodeDistancePair<TNode>(node, openNode.TotalEstimatedCost);
			}

			DidReachMaxIterations = _openQueue.Count > 0;
		}



		/// <summary>
		/// Every heuristic value used in queue priorities passes through here, scaled by
		/// HeuristicFactor.
		/// </summary>
		protected virtual float EstimateDistanceBetween(TNode n1, TNode n2)
		{
			float distance = _nodeProvider.EstimateDistanceBetween(n1, n2);

			return distance * HeuristicFactor;
		}

		private partial struct OpenNode
		{
			public OpenNode(TNode node, float totalEstimatedCost)
			{
				Node = node;
				TotalEstimatedCost = totalEstimatedCost;
			}
		}

		private class OpenNodeComparer : IComparer<OpenNode>
		{
			public int Compare(OpenNode node1, OpenNode node2)
			{
				// Entries compare by total estimated cost only, so nodes with equal cost have no
				// defined order between them.
				return Mathx.Sign(node1.TotalEstimatedCost - node2.TotalEstimatedCost);
			}
		}

		/// <summary>
		/// The start never gets a _cameFrom entry because it is closed before any neighbor could
		/// record it. The walk therefore stops there, prepending each predecessor so the list runs
		/// from start to end.
		/// </summary>
		private static CompletedPath<TNode> ReconstructPath(IDictionary<TNode, TNode> cameFrom, TNode end, float totalLength, INodeProvider<TNode> nodeProvider)
		{
			var reverseQueue = new LinkedList<TNode>();
			reverseQueue.AddFirst(end);

			TNode current;
			while (cameFrom.TryGetValue(end, out current))
			{
				end = current;
				reverseQueue.AddFirst(end);
			}

			var path = new List<TNode>(reverseQueue.Count);
			path.AddRange(reverseQueue);

			return new CompletedPath<TNode>(nodeProvider, totalLength, path.AsReadOnly());
		}

		/// <summary>
		/// One comparer is shared by all instances, and the static constructor assigns it before
		/// the _openQueue initializer of any instance reads it.
		/// </summary>
		private static readonly IComparer<OpenNode> _comparer;

		private readonly HashSet<TNode> _closed = new HashSet<TNode>();
		private readonly MinQueue<OpenNode> _openQueue = new MinQueue<OpenNode>(_comparer);
		private readonly HashSet<TNode> _open = new HashSet<TNode>();
		private readonly Dictionary<TNode, float> _distancesFromStart = new Dictionary<TNode, float>();
		private readonly Dictionary<TNode, TNode> _cameFrom = new Dictionary<TNode, TNode>();

		private readonly INodeProvider<TNode> _nodeProvider;

		/// <summary>
		/// The paired flag records whether a start is cached, since default(TNode) could be a valid
		/// node.
		/// </summary>
		private TNode _prevStart;
		private bool _hasPrevStart;

		/// <summary>
		/// This field is only compared when _hasPrevEnd is true, which also marks the queue
		/// priorities as including the heuristic toward it.
		/// </summary>
		private TNode _prevEnd;
		private bool _hasPrevEnd;

		static AStarPathfinder()
		{
			_comparer = new OpenNodeComparer();
		}
	}
}
