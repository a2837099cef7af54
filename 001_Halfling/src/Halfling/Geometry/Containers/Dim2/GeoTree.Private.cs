/*
 * Inserts a leaf by walking down with a perimeter cost, detaches leaves, refits and rotates
 * ancestors, finds leaves by object or position, and pools nodes. AddLeaf and RemoveLeaf both end
 * in WalkUpAndFix. That method calls Balance on each ancestor, then recomputes its height, bounds
 * and layer mask from its children, so every internal node keeps summarizing its subtree. A leaf
 * is put into _leaves under its key when allocated and taken out only by RecycleNode.
 */
using System;
using System.Collections.Generic;
using Halfling.Pooling;

namespace Halfling.Geometry.Containers.Dim2
{
	public partial class GeoTree<TObj, TPos> where TPos : IBounded2DShape
	{
		/// <summary>
		/// An empty tree takes the leaf as root; otherwise the loop walks down from the root to
		/// choose which node the new leaf is paired with.
		/// </summary>
		private void AddLeaf(Node leaf)
		{
			if (_root == null)
			{
				_root = leaf;
				return;
			}

			Rect bounds = leaf.Bounds;
			Node sibling = _root;

			while (!sibling.IsLeaf)
			{
				Node child1 = sibling.Child1;
				Node child2 = sibling.Child2;

				Rect parentBounds = sibling.Bounds;
				float parentPerimeter = parentBounds.Perimeter;
				Rect combinedBounds = Rect.BoundRects(parentBounds, bounds);
				float combinedPerimeter = combinedBounds.Perimeter;

				// Perimeter stands in for area in these costs. Example: a node perimeter of 40
				// with a combined perimeter of 40 gives cost1 80 and inheritance 0; if Child1 is a
				// leaf whose union with the new bounds has perimeter 20, cost2 is 20 and the walk
				// descends into Child1.
				float cost1 = 2 * combinedPerimeter; // surface area of our new internal node
				float inheritancePerimeter = 2 * (combinedPerimeter - parentPerimeter); // cost to propagate an internal node up to an ancestor

				float cost2; // surface area of our new leaf node + cost of pushing an internal node down
				Rect child1Bounds = child1.Bounds;
				Rect c1CombinedBounds = Rect.BoundRects(bounds, child1Bounds);

				if (child1.IsLeaf)
				{
					cost2 = c1CombinedBounds.Perimeter + inheritancePerimeter;
				}
				else
				{
					float c1Cost = child1Bounds.Perimeter;
					float c1CombinedCost = c1CombinedBounds.Perimeter;
					cost2 = c1CombinedCost - c1Cost + inheritancePerimeter;
				}

				Rect child2Bounds = child2.Bounds;
				Rect c2CombinedBounds = Rect.BoundRects(bounds, child2Bounds);

				float cost3;
				if (child2.IsLeaf)
				{
					cost3 = c2CombinedBounds.Perimeter + inheritancePerimeter;
				}
				else
				{
					float c2Cost = child2Bounds.Perimeter;
					float c2CombinedCost = c2CombinedBounds.Perimeter;
					cost3 = c2CombinedCost - c2Cost + inheritancePerimeter;
				}

				// Pairs with this node only when that is strictly cheaper than both descents; on a
				// tie between the two children, Child2 is taken.
				if (cost1 < cost2 && cost1 < cost3) break;

				sibling = cost2 < cost3 ? child1 : child2;
			}

			Node oldParent = sibling.Parent;
			// The new parent links sibling and leaf to itself, gets its own Parent next, and takes
			// sibling's slot in oldParent or the root.
			Node newParent = AllocateNode(sibling, leaf);
			newParent.Parent = oldParent;

			if (oldParent != null)
			{
				if (oldParent.Child1 == sibling) oldParent.Child1 = newParent;
				else oldParent.Child2 = newParent;
			}
			else _root = newParent;

			WalkUpAndFix(leaf.Parent);
		}

		/// <summary>
		/// Updates the Geo in place and reinserts only when the layer changes or the new position
		/// leaves the padded Bounds, so a small move needs no tree change; a null newLayer keeps
		/// the current mask.
		/// </summary>
		private void MoveLeaf(Node leaf, TPos newPos, int? newLayer)
		{
			leaf.Geo.Position = newPos;
			if (newLayer.HasValue) leaf.Geo.Layer = newLayer.Value;

			uint? mask = newLayer == null ? (uint?) null : 1u << newLayer.Value;
			uint layerMask = mask ?? leaf.LayerMask;

			if (leaf.LayerMask != layerMask || !newPos.ContainedBy(leaf.Bounds))
			{
				RemoveLeaf(leaf);
				leaf.Bounds = GetLeafBounds(newPos, _posTester);
				leaf.LayerMask = layerMask;
				AddLeaf(leaf);
			}
		}

		/// <summary>
		/// Splices the sibling into the parent's place and recycles the parent; the leaf itself is
		/// not recycled, so MoveLeaf can reinsert it and the Remove methods recycle it afterwards.
		/// </summary>
		private void RemoveLeaf(Node leaf)
		{
			if (leaf == _root)
			{
				_root = null;
				return;
			}

			Node parent = leaf.Parent;
			Node grandParent = parent.Parent;
			Node sibling;

			if (parent.Child1 == leaf) sibling = parent.Child2;
			else sibling = parent.Child1;

			if (grandParent != null)
			{
				if (grandParent.Child1 == parent) grandParent.Child1 = sibling;
				else grandParent.Child2 = sibling;

				sibling.Parent = grandParent;
				RecycleNode(parent);

				WalkUpAndFix(grandParent);
			}
			else
			{
				_root = sibling;
				sibling.Parent = null;
				RecycleNode(parent);
			}
		}

		/// <summary>
		/// Balance may return a different node that now heads the subtree; the refit and the next
		/// step up start from that node.
		/// </summary>
		private void WalkUpAndFix(Node node)
		{
			while (node != null)
			{
				node = Balance(node);

				Node child1 = node.Child1;
				Node child2 = node.Child2;

				node.Height = Mathx.Max(child1.Height, child2.Height) + 1;
				node.Bounds = Rect.BoundRects(child1.Bounds, child2.Bounds);
				node.LayerMask = child1.LayerMask | child2.LayerMask;

				node = node.Parent;
			}
		}

		/// <summary>
		/// Rotates when the children's heights differ by more than 1, e.g. 0 and 2 give balance 2.
		/// The taller child takes a's place and a becomes its Child1. The taller grandchild stays
		/// with the promoted node and the shorter one moves under a. a is refit before the promoted
		/// node, which depends on it.
		/// </summary>
		private Node Balance(Node a)
		{
			if (a.IsLeaf || a.Height < 2) return a;

			Node b = a.Child1;
			Node c = a.Child2;
			int balance = c.Height - b.Height;

			if (balance > 1)
			{
				Node f = c.Child1;
				Node g = c.Child2;

				c.Child1 = a;
				c.Parent = a.Parent;
				a.Parent = c;

				if (c.Parent != null)
				{
					if (c.Parent.Child1 == a) c.Parent.Child1 = c;
					else c.Parent.Child2 = c;
				}
				else _root = c;

				if (f.Height > g.Height)
				{
					c.Child2 = f;
					a.Child2 = g;
					g.Parent = a;

					a.Bounds = Rect.BoundRects(b.Bounds, g.Bounds);
					c.Bounds = Rect.BoundRects(a.Bounds, f.Bounds);

					a.Height = 1 + Mathx.Max(b.Height, g.Height);
					c.Height = 1 + Mathx.Max(a.Height, f.Height);

					a.LayerMask = b.LayerMask | g.LayerMask;
					c.LayerMask = a.LayerMask | f.LayerMask;
				}
				else
				{
					c.Child2 = g;
					a.Child2 = f;
					f.Parent = a;

					a.Bounds = Rect.BoundRects(b.Bounds, f.Bounds);
					c.Bounds = Rect.BoundRects(a.Bounds, g.Bounds);

					a.Height = 1 + Mathx.Max(b.Height, f.Height);
					c.Height = 1 + Mathx.Max(a.Height, g.Height);

					a.LayerMask = b.LayerMask | f.LayerMask;
					c.LayerMask = a.LayerMask | g.LayerMask;
				}

				return c;
			}

			if (balance < -1)
			{
				Node d = b.Child1;
				Node e = b.Child2;

				b.Child1 = a;
				b.Parent = a.Parent;
				a.Parent = b;

				if (b.Parent != null)
				{
					if (b.Parent.Child1 == a) b.Parent.Child1 = b;
					else b.Parent.Child2 = b;
				}
				else _root = b;

				if (d.Height > e.Height)
				{
					b.Child2 = d;
					a.Child1 = e;
					e.Parent = a;

					a.Bounds = Rect.BoundRects(c.Bounds, e.Bounds);
					b.Bounds = Rect.BoundRects(a.Bounds, d.Bounds);

					a.Height = 1 + Mathx.Max(c.Height, e.Height);
					b.Height = 1 + Mathx.Max(a.Height, d.Height);

					a.LayerMask = c.LayerMask | e.LayerMask;
					b.LayerMask = a.LayerMask | d.LayerMask;
				}
				else
				{
					b.Child2 = e;
					a.Child1 = d;
					d.Parent = a;

					a.Bounds = Rect.BoundRects(c.Bounds, d.Bounds);
					b.Bounds = Rect.BoundRects(a.Bounds, e.Bounds);

					a.Height = 1 + Mathx.Max(c.Height, d.Height);
					b.Height = 1 + Mathx.Max(a.Height, e.Height);

					a.LayerMask = c.LayerMask | d.LayerMask;
					b.LayerMask = a.LayerMask | e.LayerMask;
				}

				return b;
			}

			return a;
		}


		/// <summary>
		/// Uses the Geo's layer as a one-bit mask; C# keeps only the low five bits of a uint shift
		/// count, so layer 32 gives the same mask as layer 0.
		/// </summary>
		private Node GetLeaf(Geo<TObj, TPos> geo)
		{
			return GetLeaf(geo.Object, geo.Position, 1u << geo.Layer);
		}

		/// <summary>
		/// Depth-first search on a pooled stack that skips subtrees by layer mask and by bounds not
		/// containing the position's bounding rect; the first leaf whose object and position both
		/// compare equal is returned.
		/// </summary>
		private Node GetLeaf(TObj obj, TPos pos, uint layerMask)
		{
			if (_root == null) return null;

			Rect posBounds = _posTester.GetPosBoundingRect(pos);

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;
					if (!node.Bounds.Contains(posBounds)) continue;

					if (node.IsLeaf)
					{
						if (node.Geo.Object.Equals(obj) && node.Geo.Position.Equals(pos))
						{
							// Leaves the pooled stack empty before the using block disposes it.
							stack.Clear();
							return node;
						}
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Matches on the object alone, so only the layer mask prunes; with duplicates, the first
		/// leaf popped wins.
		/// </summary>
		private Node GetLeaf(TObj obj, uint layerMask)
		{
			if (_root == null) return null;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;

					if (node.IsLeaf)
					{
						if (node.Geo.Object.Equals(obj))
						{
							stack.Clear();
							return node;
						}
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Matches on position alone, pruned by layer and by bounds; the first equal leaf popped
		/// wins.
		/// </summary>
		private Node GetLeaf(TPos pos, uint layerMask)
		{
			if (_root == null) return null;

			Rect posBounds = _posTester.GetPosBoundingRect(pos);

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;
					if (!node.Bounds.Contains(posBounds)) continue;

					if (node.IsLeaf)
					{
						if (node.Geo.Position.Equals(pos))
						{
							stack.Clear();
							return node;
						}
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}

			return null;
		}


		/// <summary>
		/// Takes a pooled node, or refills the pool with 31 and creates one more when it is empty.
		/// The do-while skips any key still in _leaves, so two live leaves never share a key. The
		/// leaf is registered before AddLeaf links it.
		/// </summary>
		private Node AllocateNode(Geo<TObj, TPos> geo, out int key)
		{
			Node node;
			if (_recycledNodes.Count > 0)
			{
				node = _recycledNodes.Pop();
			}
			else
			{
				AddRecycledNodes(31);
				node = new Node();
			}

			do
			{
				key = _nextKey++;
			} while (_leaves.ContainsKey(key));

			node.Set(geo, key, _posTester);
			_leaves.Add(key, node);

			return node;
		}

		private Node AllocateNode(Node child1, Node child2)
		{
			Node node;
			if (_recycledNodes.Count > 0)
			{
				node = _recycledNodes.Pop();
			}
			else
			{
				AddRecycledNodes(31);
				node = new Node();
			}

			node.Set(child1, child2);

			return node;
		}

		/// <summary>
		/// Must run while IsLeaf still reflects the node's role, since that flag decides whether
		/// its key leaves _leaves.
		/// </summary>
		private void RecycleNode(Node node)
		{
			if (node.IsLeaf)
				_leaves.Remove(node.Key);
			node.Clear();
			_recycledNodes.Push(node);
		}


		private void AddRecycledNodes(int count)
		{
			for (int i = 0; i < count; i++)
				_recycledNodes.Push(new Node());
		}


		/// <summary>
		/// Pads the bounding rect by half its smaller side on both axes, e.g. 4 by 2 gives 1; a
		/// zero-width or zero-height position gets no padding.
		/// </summary>
		private static Rect GetLeafBounds(TPos pos, IShapeTester<I2DShape, TPos> posTester)
		{
			Rect posBounds = posTester.GetPosBoundingRect(pos);

			float min = Mathx.Min(posBounds.Width, posBounds.Height);
			float inflate = min * 0.5f;
			Rect bounds = posBounds.Inflate(inflate, inflate);

			return bounds;
		}
	}
}
