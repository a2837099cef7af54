/*
 * Defines the tree node used by GeoTree. A leaf carries one Geo and its key; an internal node
 * carries two children. Both kinds keep Bounds, LayerMask and Height, which summarize the subtree
 * below them. Set builds a node from a Geo or from two children, Clear empties it for the recycle
 * pool, and the rest are lazy recursive iterators that the tree's IEnumerable queries start at the
 * root. Each query first skips a subtree whose LayerMask shares no bit with the requested mask,
 * then tests the search shape against Bounds with the bounds tester, and only at a leaf decides
 * with the position tester. The Approximate variants never consult the position tester.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Halfling.Geometry.Containers.Dim2
{
	public partial class GeoTree<TObj, TPos> where TPos : IBounded2DShape
	{
		#region Private Class: Node

		private partial class Node
		{
			/// <summary>
			/// Drops the child, parent and Geo references so a pooled node holds nothing alive;
			/// IsLeaf, Key, Bounds and Height keep their old values until the next Set overwrites
			/// them.
			/// </summary>
			public void Clear()
			{
				Child1 = null;
				Child2 = null;
				Parent = null;

				Geo = default;
			}

			/// <summary>
			/// Bounds are the padded rect from GetLeafBounds rather than the exact bounding rect,
			/// so a small move can stay inside them; the mask holds one bit, e.g. layer 3 gives 1u
			/// &lt;&lt; 3 = 8.
			/// </summary>
			public void Set(Geo<TObj, TPos> geo, int key, IShapeTester<I2DShape, TPos> posTester)
			{
				Geo = geo;
				Key = key;
				IsLeaf = true;
				Bounds = GetLeafBounds(geo.Position, posTester);
				LayerMask = 1u << geo.Layer;
				Height = 0;
			}

			/// <summary>
			/// Only the children's Parent links are set here; the caller must hook this node to its
			/// own parent or make it the root.
			/// </summary>
			public void Set(Node child1, Node child2)
			{
				Child1 = child1;
				Child2 = child2;
				IsLeaf = false;
				// A parent's bounds, mask and height come only from its two children, e.g. child
				// heights 0 and 2 give height 3.
				Bounds = Rect.BoundRects(child1.Bounds, child2.Bounds);
				LayerMask = child1.LayerMask | child2.LayerMask;
				Height = Mathx.Max(child1.Height, child2.Height) + 1;

				child1.Parent = this;
				child2.Parent = this;
			}

			/// <summary>
			/// Masks match when they share at least one bit: a node mask 0b0101 against a query
			/// 0b0010 gives 0 and the subtree is skipped, while uint.MaxValue matches any node with
			/// a nonzero mask.
			/// </summary>
			public bool MatchesLayerMask(uint layerMask)
			{
				return (LayerMask & layerMask) != 0;
			}

			/// <summary>
			/// Yields every leaf below whose layer matches, Child1's subtree before Child2's; no
			/// geometry is tested.
			/// </summary>
			public IEnumerable<Geo<TObj, TPos>> GetAllGeos(uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					if (IsLeaf) yield return Geo;
					else
					{
						foreach (Geo<TObj, TPos> geo in Child1.GetAllGeos(layerMask))
						{
							yield return geo;
						}

						foreach (Geo<TObj, TPos> geo in Child2.GetAllGeos(layerMask))
						{
							yield return geo;
						}
					}
				}
			}

			/// <summary>
			/// Same walk as GetAllGeos, yielding each matching leaf's object.
			/// </summary>
			public IEnumerable<TObj> GetAllObjects(uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					if (IsLeaf) yield return Geo.Object;
					else
					{
						foreach (TObj obj in Child1.GetAllObjects(layerMask))
						{
							yield return obj;
						}

						foreach (TObj obj in Child2.GetAllObjects(layerMask))
						{
							yield return obj;
						}
					}
				}
			}

			/// <summary>
			/// Same walk as GetAllGeos, yielding each matching leaf's position.
			/// </summary>
			public IEnumerable<TPos> GetAllPositions(uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					if (IsLeaf) yield return Geo.Position;
					else
					{
						foreach (TPos pos in Child1.GetAllPositions(layerMask))
						{
							yield return pos;
						}

						foreach (TPos pos in Child2.GetAllPositions(layerMask))
						{
							yield return pos;
						}
					}
				}
			}

			/// <summary>
			/// Same walk as GetAllGeos, yielding each matching leaf's key.
			/// </summary>
			public IEnumerable<int> GetAllKeys(uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					if (IsLeaf) yield return Key;
					else
					{
						foreach (int key in Child1.GetAllKeys(layerMask))
						{
							yield return key;
						}

						foreach (int key in Child2.GetAllKeys(layerMask))
						{
							yield return key;
						}
					}
				}
			}

			/// <summary>
			/// Writes one line per node, indented one tab per level of depth, with the Geo appended
			/// for leaves; the null-conditional calls end the recursion at leaves, which have no
			/// children.
			/// </summary>
			public void GetDebugText(StringBuilder sb, int indent)
			{
				for (int i = 0; i < indent; i++)
				{
					sb.Append('\t');
				}

				sb.Append(Bounds);
				if (IsLeaf) sb.Append(" | " + Geo);
				sb.AppendLine();

				Child1?.GetDebugText(sb, indent + 1);
				Child2?.GetDebugText(sb, indent + 1);
			}

			/// <summary>
			/// Descends only into nodes whose Bounds contain the search shape, then keeps a leaf
			/// only when the position tester reports the search equal to its position.
			/// </summary>
			public IEnumerable<Geo<TObj, TPos>> FindAt(I2DShape search, IShapeTester<I2DShape, TPos> posTester,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
				{
					if (IsLeaf)
					{
						if (posTester.SearchEqualsPos(search, Geo.Position)) yield return Geo;
					}
					else
					{
						foreach (Geo<TObj, TPos> geo in Child1.FindAt(search, posTester, boundsTester, layerMask))
						{
							yield return geo;
						}

						foreach (Geo<TObj, TPos> geo in Child2.FindAt(search, posTester, boundsTester, layerMask))
						{
							yield return geo;
						}
					}
				}
			}

			/// <summary>
			/// Key counterpart of FindAt, with the same pruning and leaf test.
			/// </summary>
			public IEnumerable<int> FindKeysAt(I2DShape search, IShapeTester<I2DShape, TPos> posTester,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
				{
					if (IsLeaf)
					{
						if (posTester.SearchEqualsPos(search, Geo.Position)) yield return Key;
					}
					else
					{
						foreach (int key in Child1.FindKeysAt(search, posTester, boundsTester, layerMask))
						{
							yield return key;
						}

						foreach (int key in Child2.FindKeysAt(search, posTester, boundsTester, layerMask))
						{
							yield return key;
						}
					}
				}
			}

			/// <summary>
			/// Picks one of three cases per node: bounds wholly inside the search take the whole
			/// subtree, bounds that only overlap the search are searched further, and bounds apart
			/// from it are dropped.
			/// </summary>
			public IEnumerable<Geo<TObj, TPos>> FindWithin(I2DShape search, IShapeTester<I2DShape, TPos> posTester,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					// Every leaf under these bounds is taken through GetAllGeos with no test of
					// its position; that walk still filters by layer.
					if (boundsTester.SearchContainsPos(search, Bounds))
					{
						foreach (Geo<TObj, TPos> geo in GetAllGeos(layerMask))
						{
							yield return geo;
						}
					}
					else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
					{
						// A leaf whose padded bounds only overlap the search is kept only if the
						// search truly contains its position.
						if (IsLeaf)
						{
							if (posTester.SearchContainsPos(search, Geo.Position)) yield return Geo;
						}
						else
						{
							foreach (Geo<TObj, TPos> geo in Child1.FindWithin(search, posTester, boundsTester,
								layerMask))
							{
								yield return geo;
							}

							foreach (Geo<TObj, TPos> geo in Child2.FindWithin(search, posTester, boundsTester,
								layerMask))
							{
								yield return geo;
							}
						}
					}
				}
			}

			/// <summary>
			/// Key counterpart of FindWithin, with the same three cases.
			/// </summary>
			public IEnumerable<int> FindKeysWithin(I2DShape search, IShapeTester<I2DShape, TPos> posTester,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					if (boundsTester.SearchContainsPos(search, Bounds))
					{
						foreach (int key in GetAllKeys(layerMask))
						{
							yield return key;
						}
					}
					else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
					{
						if (IsLeaf)
						{
							if (posTester.SearchContainsPos(search, Geo.Position)) yield return Key;
						}
						else
						{
							foreach (int key in Child1.FindKeysWithin(search, posTester, boundsTester, layerMask))
							{
								yield return key;
							}

							foreach (int key in Child2.FindKeysWithin(search, posTester, boundsTester, layerMask))
							{
								yield return key;
							}
						}
					}
				}
			}

			/// <summary>
			/// Drops any node whose Bounds do not contain the search, then keeps leaves whose own
			/// position contains the search.
			/// </summary>
			public IEnumerable<Geo<TObj, TPos>> FindContains(I2DShape search, IShapeTester<I2DShape, TPos> posTester,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
				{
					if (IsLeaf)
					{
						if (posTester.PosContainsSearch(Geo.Position, search)) yield return Geo;
					}
					else
					{
						foreach (Geo<TObj, TPos> geo in Child1.FindContains(search, posTester, boundsTester, layerMask))
						{
							yield return geo;
						}

						foreach (Geo<TObj, TPos> geo in Child2.FindContains(search, posTester, boundsTester, layerMask))
						{
							yield return geo;
						}
					}
				}
			}

			/// <summary>
			/// Key counterpart of FindContains.
			/// </summary>
			public IEnumerable<int> FindKeysContains(I2DShape search, IShapeTester<I2DShape, TPos> posTester,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
				{
					if (IsLeaf)
					{
						if (posTester.PosContainsSearch(Geo.Position, search)) yield return Key;
					}
					else
					{
						foreach (int key in Child1.FindKeysContains(search, posTester, boundsTester, layerMask))
						{
							yield return key;
						}

						foreach (int key in Child2.FindKeysContains(search, posTester, boundsTester, layerMask))
						{
							yield return key;
						}
					}
				}
			}

			/// <summary>
			/// Same three cases as FindWithin, but a partially overlapped leaf is kept when the
			/// search intersects its position.
			/// </summary>
			public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(I2DShape search, IShapeTester<I2DShape, TPos> posTester,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					if (boundsTester.SearchContainsPos(search, Bounds))
					{
						foreach (Geo<TObj, TPos> geo in GetAllGeos(layerMask))
						{
							yield return geo;
						}
					}
					else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
					{
						if (IsLeaf)
						{
							if (posTester.SearchIntersectsWithPos(search, Geo.Position)) yield return Geo;
						}
						else
						{
							foreach (Geo<TObj, TPos> geo in Child1.FindIntersectsWith(search, posTester, boundsTester,
								layerMask))
							{
								yield return geo;
							}

							foreach (Geo<TObj, TPos> geo in Child2.FindIntersectsWith(search, posTester, boundsTester,
								layerMask))
							{
								yield return geo;
							}
						}
					}
				}
			}

			/// <summary>
			/// Key counterpart of FindIntersectsWith.
			/// </summary>
			public IEnumerable<int> FindKeysIntersectsWith(I2DShape search, IShapeTester<I2DShape, TPos> posTester,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					if (boundsTester.SearchContainsPos(search, Bounds))
					{
						foreach (int key in GetAllKeys(layerMask))
						{
							yield return key;
						}
					}
					else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
					{
						if (IsLeaf)
						{
							if (posTester.SearchIntersectsWithPos(search, Geo.Position)) yield return Key;
						}
						else
						{
							foreach (int key in Child1.FindKeysIntersectsWith(search, posTester, boundsTester,
								layerMask))
							{
								yield return key;
							}

							foreach (int key in Child2.FindKeysIntersectsWith(search, posTester, boundsTester,
								layerMask))
							{
								yield return key;
							}
						}
					}
				}
			}

			/// <summary>
			/// FindAt without the position tester: any leaf whose padded bounds contain the search
			/// is yielded, so results can include items whose own shape does not match.
			/// </summary>
			public IEnumerable<Geo<TObj, TPos>> FindAtApproximate(I2DShape search,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
				{
					if (IsLeaf) yield return Geo;
					else
					{
						foreach (Geo<TObj, TPos> geo in Child1.FindAtApproximate(search, boundsTester, layerMask))
						{
							yield return geo;
						}

						foreach (Geo<TObj, TPos> geo in Child2.FindAtApproximate(search, boundsTester, layerMask))
						{
							yield return geo;
						}
					}
				}
			}

			/// <summary>
			/// Key counterpart of FindAtApproximate.
			/// </summary>
			public IEnumerable<int> FindKeysAtApproximate(I2DShape search, IShapeTester<I2DShape, Rect> boundsTester,
				uint layerMask)
			{
				if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
				{
					if (IsLeaf) yield return Key;
					else
					{
						foreach (int key in Child1.FindKeysAtApproximate(search, boundsTester, layerMask))
						{
							yield return key;
						}

						foreach (int key in Child2.FindKeysAtApproximate(search, boundsTester, layerMask))
						{
							yield return key;
						}
					}
				}
			}

			/// <summary>
			/// Only leaves whose padded bounds lie wholly inside the search are returned, through
			/// the first branch; a leaf whose bounds merely overlap the search yields nothing.
			/// </summary>
			public IEnumerable<Geo<TObj, TPos>> FindWithinApproximate(I2DShape search,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					if (boundsTester.SearchContainsPos(search, Bounds))
					{
						foreach (Geo<TObj, TPos> geo in GetAllGeos(layerMask))
						{
							yield return geo;
						}
					}
					else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
					{
						// Only internal nodes recurse here; an overlapping leaf falls through with
						// no result.
						if (!IsLeaf)
						{
							foreach (Geo<TObj, TPos> geo in Child1.FindWithinApproximate(search, boundsTester,
								layerMask))
							{
								yield return geo;
							}

							foreach (Geo<TObj, TPos> geo in Child2.FindWithinApproximate(search, boundsTester,
								layerMask))
							{
								yield return geo;
							}
						}
					}
				}
			}

			/// <summary>
			/// Key counterpart of FindWithinApproximate.
			/// </summary>
			public IEnumerable<int> FindKeysWithinApproximate(I2DShape search, IShapeTester<I2DShape, Rect> boundsTester,
				uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					if (boundsTester.SearchContainsPos(search, Bounds))
					{
						foreach (int key in GetAllKeys(layerMask))
						{
							yield return key;
						}
					}
					else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
					{
						if (!IsLeaf)
						{
							foreach (int key in Child1.FindKeysWithinApproximate(search, boundsTester, layerMask))
							{
								yield return key;
							}

							foreach (int key in Child2.FindKeysWithinApproximate(search, boundsTester, layerMask))
							{
								yield return key;
							}
						}
					}
				}
			}

			/// <summary>
			/// Same tests as FindAtApproximate: a leaf is accepted when its padded bounds contain
			/// the search.
			/// </summary>
			public IEnumerable<Geo<TObj, TPos>> FindContainsApproximate(I2DShape search,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
				{
					if (IsLeaf) yield return Geo;
					else
					{
						foreach (Geo<TObj, TPos> geo in Child1.FindContainsApproximate(search, boundsTester, layerMask))
						{
							yield return geo;
						}

						foreach (Geo<TObj, TPos> geo in Child2.FindContainsApproximate(search, boundsTester, layerMask))
						{
							yield return geo;
						}
					}
				}
			}

			/// <summary>
			/// Key counterpart of FindContainsApproximate.
			/// </summary>
			public IEnumerable<int> FindKeysContainsApproximate(I2DShape search,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
				{
					if (IsLeaf) yield return Key;
					else
					{
						foreach (int key in Child1.FindKeysContainsApproximate(search, boundsTester, layerMask))
						{
							yield return key;
						}

						foreach (int key in Child2.FindKeysContainsApproximate(search, boundsTester, layerMask))
						{
							yield return key;
						}
					}
				}
			}

			/// <summary>
			/// Like FindIntersectsWith, but a leaf whose padded bounds overlap the search is
			/// accepted without testing its position.
			/// </summary>
			public IEnumerable<Geo<TObj, TPos>> FindIntersectsWithApproximate(I2DShape search,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					if (boundsTester.SearchContainsPos(search, Bounds))
					{
						foreach (Geo<TObj, TPos> geo in GetAllGeos(layerMask))
						{
							yield return geo;
						}
					}
					else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
					{
						if (IsLeaf) yield return Geo;
						else
						{
							foreach (Geo<TObj, TPos> geo in Child1.FindIntersectsWithApproximate(search, boundsTester,
								layerMask))
							{
								yield return geo;
							}

							foreach (Geo<TObj, TPos> geo in Child2.FindIntersectsWithApproximate(search, boundsTester,
								layerMask))
							{
								yield return geo;
							}
						}
					}
				}
			}

			/// <summary>
			/// Key counterpart of FindIntersectsWithApproximate.
			/// </summary>
			public IEnumerable<int> FindKeysIntersectsWithApproximate(I2DShape search,
				IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
			{
				if (MatchesLayerMask(layerMask))
				{
					if (boundsTester.SearchContainsPos(search, Bounds))
					{
						foreach (int key in GetAllKeys(layerMask))
						{
							yield return key;
						}
					}
					else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
					{
						if (IsLeaf) yield return Key;
						else
						{
							foreach (int key in Child1.FindKeysIntersectsWithApproximate(search, boundsTester,
								layerMask))
							{
								yield return key;
							}

							foreach (int key in Child2.FindKeysIntersectsWithApproximate(search, boundsTester,
								layerMask))
							{
								yield return key;
							}
						}
					}
				}
			}
		}

		#endregion
	}
}
