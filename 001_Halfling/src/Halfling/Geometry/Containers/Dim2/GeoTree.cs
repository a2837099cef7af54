/*
 * Stores Geo items, each an object with a position and a layer, in a balanced binary tree of
 * padded bounding rects, and gives every stored item an int key held in _leaves. Adds, moves and
 * removes go through the private leaf routines. Lookups by key use the dictionary, while lookups
 * by object or position search the tree. Each spatial query (At, Within, Contains, IntersectsWith,
 * each with an Approximate twin) comes as a lazy IEnumerable built by recursion in Node and as an
 * overload that fills a caller's collection using an explicit pooled stack; the Geo queries also
 * have a Has form that stops at the first hit. Layer masks default to uint.MaxValue and skip
 * subtrees with no matching layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Halfling.Collections;
using Halfling.Graphics;
using Halfling.Pooling;

namespace Halfling.Geometry.Containers.Dim2
{
	public partial class GeoTree<TObj, TPos> : CollectionBase<Geo<TObj, TPos>> where TPos : IBounded2DShape
	{
		/// <summary>
		/// Counts live leaves, so an item added twice counts twice.
		/// </summary>
		public override int Count => _leaves.Count;

		/// <summary>
		/// Goes through GetEnumerator, so order follows _leaves rather than the tree, and layers
		/// are ignored.
		/// </summary>
		public IEnumerable<TObj> Objects => this.Select(geo => geo.Object);

		public IEnumerable<TPos> Positions => this.Select(geo => geo.Position);

		public IEnumerable<int> Keys => _leaves.Keys;

		/// <summary>
		/// A key not in _leaves makes the dictionary indexer throw KeyNotFoundException.
		/// </summary>
		public Geo<TObj, TPos> this[int key] => _leaves[key].Geo;


		/// <summary>
		/// Uses the default testers, starts keys at int.MinValue so they count up from the lowest
		/// int, and prefills the pool with INIT_NODES nodes.
		/// </summary>
		public GeoTree()
		{
			_leaves = new Dictionary<int, Node>();
			_nextKey = int.MinValue;

			_recycledNodes = new Stack<Node>();

			_posTester = ShapeTester<IShape, TPos>.Default;
			_boundsTester = ShapeRectTester<I2DShape>.Default;

			AddRecycledNodes(INIT_NODES);
		}


		/// <summary>
		/// Rejects a null collection before building any state, then fills the tree from it through
		/// AddRange.
		/// </summary>
		public GeoTree(IEnumerable<Geo<TObj, TPos>> collection)
		{
			if (collection == null) throw new ArgumentNullException(nameof(collection));

			_leaves = new Dictionary<int, Node>();
			_nextKey = int.MinValue;
			_recycledNodes = new Stack<Node>();

			_posTester = ShapeTester<IShape, TPos>.Default;
			_boundsTester = ShapeRectTester<I2DShape>.Default;

			AddRecycledNodes(INIT_NODES);

			AddRange(collection);
		}


		/// <summary>
		/// The supplied tester drives exact leaf tests and the padding of leaf bounds; the bounds
		/// tester stays the default.
		/// </summary>
		public GeoTree(IShapeTester<I2DShape, TPos> positionTester)
		{
			_leaves = new Dictionary<int, Node>();
			_nextKey = int.MinValue;
			_recycledNodes = new Stack<Node>();

			if (positionTester == null) throw new ArgumentNullException(nameof(positionTester));
			_posTester = positionTester;

			_boundsTester = ShapeRectTester<I2DShape>.Default;

			AddRecycledNodes(INIT_NODES);
		}


		public GeoTree(IEnumerable<Geo<TObj, TPos>> collection, IShapeTester<I2DShape, TPos> positionTester)
		{
			if (collection == null) throw new ArgumentNullException(nameof(collection));

			_leaves = new Dictionary<int, Node>();
			_nextKey = int.MinValue;
			_recycledNodes = new Stack<Node>();

			if (positionTester == null) throw new ArgumentNullException(nameof(positionTester));
			_posTester = positionTester;

			_boundsTester = ShapeRectTester<I2DShape>.Default;

			AddRecycledNodes(INIT_NODES);

			AddRange(collection);
		}


		/// <summary>
		/// Both testers are supplied; a null for either throws ArgumentNullException.
		/// </summary>
		public GeoTree(IShapeTester<I2DShape, TPos> positionTester, IShapeTester<I2DShape, Rect> boundsTester)
		{
			_leaves = new Dictionary<int, Node>();
			_nextKey = int.MinValue;
			_recycledNodes = new Stack<Node>();

			if (positionTester == null) throw new ArgumentNullException(nameof(positionTester));
			_posTester = positionTester;

			if (boundsTester == null) throw new ArgumentNullException(nameof(boundsTester));
			_boundsTester = boundsTester;

			AddRecycledNodes(INIT_NODES);
		}


		public GeoTree(IEnumerable<Geo<TObj, TPos>> collection, IShapeTester<I2DShape, TPos> positionTester,
			IShapeTester<I2DShape, Rect> boundsTester)
		{
			if (collection == null) throw new ArgumentNullException(nameof(collection));

			_leaves = new Dictionary<int, Node>();
			_nextKey = int.MinValue;
			_recycledNodes = new Stack<Node>();

			if (positionTester == null) throw new ArgumentNullException(nameof(positionTester));
			_posTester = positionTester;

			if (boundsTester == null) throw new ArgumentNullException(nameof(boundsTester));
			_boundsTester = boundsTester;

			AddRecycledNodes(INIT_NODES);

			AddRange(collection);
		}


		/// <summary>
		/// Same as AddGetKey with the key discarded.
		/// </summary>
		public override void Add(Geo<TObj, TPos> geo)
		{
			AddGetKey(geo);
		}

		public void Add(TObj obj, TPos pos, int layer = 0)
		{
			AddGetKey(new Geo<TObj, TPos>(obj, pos, layer));
		}

		/// <summary>
		/// The key exists in _leaves before AddLeaf inserts the node; nothing checks for an equal
		/// Geo already stored, so adding the same item twice gives two keys.
		/// </summary>
		public int AddGetKey(Geo<TObj, TPos> geo)
		{
			Node node = AllocateNode(geo, out int key);
			AddLeaf(node);

			return key;
		}

		public int AddGetKey(TObj obj, TPos pos, int layer = 0)
		{
			return AddGetKey(new Geo<TObj, TPos>(obj, pos, layer));
		}


		/// <summary>
		/// The dictionary finds the leaf with no tree search; an unknown key returns false and
		/// changes nothing.
		/// </summary>
		public bool Move(int key, TPos newPos, int? newLayer = null)
		{
			if (_leaves.TryGetValue(key, out Node leaf))
			{
				MoveLeaf(leaf, newPos, newLayer);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Finds the leaf by object, position and the Geo's one layer bit; only the first match is
		/// moved.
		/// </summary>
		public bool Move(Geo<TObj, TPos> geo, TPos newPos, int? newLayer = null)
		{
			Node leaf = GetLeaf(geo);
			if (leaf != null)
			{
				MoveLeaf(leaf, newPos, newLayer);
				return true;
			}

			return false;
		}

		/// <summary>
		/// curPos lets the search prune by bounds, and layerMask limits which layers may match.
		/// </summary>
		public bool Move(TObj obj, TPos curPos, TPos newPos, int? newLayer = null, uint layerMask = uint.MaxValue)
		{
			Node leaf = GetLeaf(obj, curPos, layerMask);
			if (leaf != null)
			{
				MoveLeaf(leaf, newPos, newLayer);
				return true;
			}

			return false;
		}

		/// <summary>
		/// With no current position the search can prune only by layer, so it may visit every
		/// matching leaf.
		/// </summary>
		public bool Move(TObj obj, TPos newPos, int? newLayer = null, uint layerMask = uint.MaxValue)
		{
			Node leaf = GetLeaf(obj, layerMask);
			if (leaf != null)
			{
				MoveLeaf(leaf, newPos, newLayer);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Moves the first leaf whose position equals curPos, whatever its object.
		/// </summary>
		public bool Move(TPos curPos, TPos newPos, int? newLayer = null, uint layerMask = uint.MaxValue)
		{
			Node leaf = GetLeaf(curPos, layerMask);
			if (leaf != null)
			{
				MoveLeaf(leaf, newPos, newLayer);
				return true;
			}

			return false;
		}


		/// <summary>
		/// RemoveLeaf must run first, while the leaf's Parent link is intact; RecycleNode then
		/// clears the node and drops its key.
		/// </summary>
		public bool Remove(int key)
		{
			if (_leaves.TryGetValue(key, out Node leaf))
			{
				RemoveLeaf(leaf);
				RecycleNode(leaf);

				return true;
			}

			return false;
		}

		public override bool Remove(Geo<TObj, TPos> geo)
		{
			Node leaf = GetLeaf(geo);
			if (leaf != null)
			{
				RemoveLeaf(leaf);
				RecycleNode(leaf);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes only the first matching leaf; other duplicates stay.
		/// </summary>
		public bool Remove(TObj obj, TPos pos, uint layerMask = uint.MaxValue)
		{
			Node leaf = GetLeaf(obj, pos, layerMask);
			if (leaf != null)
			{
				RemoveLeaf(leaf);
				RecycleNode(leaf);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes the first leaf holding obj on a matching layer, wherever it is.
		/// </summary>
		public bool RemoveObject(TObj obj, uint layerMask = uint.MaxValue)
		{
			Node leaf = GetLeaf(obj, layerMask);
			if (leaf != null)
			{
				RemoveLeaf(leaf);
				RecycleNode(leaf);

				return true;
			}

			return false;
		}

		public bool RemovePosition(TPos pos, uint layerMask = uint.MaxValue)
		{
			Node leaf = GetLeaf(pos, layerMask);
			if (leaf != null)
			{
				RemoveLeaf(leaf);
				RecycleNode(leaf);

				return true;
			}

			return false;
		}


		public override void Clear()
		{
			// An empty tree returns at once, leaving _leaves as it is.
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				// since we're clearing all, just recycle all of them front to back.
				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					// Children are pushed before RecycleNode clears the node's links, which would
					// otherwise lose them.
					if (!node.IsLeaf)
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}

					RecycleNode(node);
				}
			}

			_root = null;

			_leaves.Clear();
		}


		public bool Contains(int key)
		{
			return _leaves.ContainsKey(key);
		}

		/// <summary>
		/// Searches the tree by object, position and layer; it does not compare against stored Geo
		/// references.
		/// </summary>
		public override bool Contains(Geo<TObj, TPos> geo)
		{
			return GetLeaf(geo) != null;
		}

		public bool Contains(TObj obj, TPos pos, uint layerMask = uint.MaxValue)
		{
			return GetLeaf(obj, pos, layerMask) != null;
		}

		public bool ContainsObject(TObj obj, uint layerMask = uint.MaxValue)
		{
			return GetLeaf(obj, layerMask) != null;
		}

		public bool ContainsPosition(TPos pos, uint layerMask = uint.MaxValue)
		{
			return GetLeaf(pos, layerMask) != null;
		}


		/// <summary>
		/// A missing key gives default and false.
		/// </summary>
		public bool TryGet(int key, out Geo<TObj, TPos> geo)
		{
			if (_leaves.TryGetValue(key, out Node leaf))
			{
				geo = leaf.Geo;
				return true;
			}

			geo = default;
			return false;
		}

		public bool TryGet(int key, out TObj obj)
		{
			if (_leaves.TryGetValue(key, out Node leaf))
			{
				obj = leaf.Geo.Object;
				return true;
			}

			obj = default;
			return false;
		}

		public bool TryGet(int key, out TPos pos)
		{
			if (_leaves.TryGetValue(key, out Node leaf))
			{
				pos = leaf.Geo.Position;
				return true;
			}

			pos = default;
			return false;
		}


		/// <summary>
		/// Throws InvalidOperationException when no leaf matches; the TryGetKey forms report that
		/// through their return value instead.
		/// </summary>
		public int GetKey(Geo<TObj, TPos> geo)
		{
			Node node = GetLeaf(geo);
			if (node != null) return node.Key;

			throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
		}

		public int GetKey(TObj obj, TPos pos, uint layerMask = uint.MaxValue)
		{
			Node node = GetLeaf(obj, pos, layerMask);
			if (node != null) return node.Key;

			throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
		}

		public int GetKey(TObj obj, uint layerMask = uint.MaxValue)
		{
			Node node = GetLeaf(obj, layerMask);
			if (node != null) return node.Key;

			throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
		}

		public int GetKey(TPos pos, uint layerMask = uint.MaxValue)
		{
			Node node = GetLeaf(pos, layerMask);
			if (node != null) return node.Key;

			throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
		}

		/// <summary>
		/// On failure key is 0, which can also be a valid key, so only the return value tells the
		/// cases apart.
		/// </summary>
		public bool TryGetKey(Geo<TObj, TPos> geo, out int key)
		{
			Node node = GetLeaf(geo);
			if (node != null)
			{
				key = node.Key;
				return true;
			}

			key = 0;
			return false;
		}

		public bool TryGetKey(TObj obj, TPos pos, out int key, uint layerMask = uint.MaxValue)
		{
			Node node = GetLeaf(obj, pos, layerMask);
			if (node != null)
			{
				key = node.Key;
				return true;
			}

			key = 0;
			return false;
		}

		public bool TryGetKey(TObj obj, out int key, uint layerMask = uint.MaxValue)
		{
			Node node = GetLeaf(obj, layerMask);
			if (node != null)
			{
				key = node.Key;
				return true;
			}

			key = 0;
			return false;
		}

		public bool TryGetKey(TPos pos, out int key, uint layerMask = uint.MaxValue)
		{
			Node node = GetLeaf(pos, layerMask);
			if (node != null)
			{
				key = node.Key;
				return true;
			}

			key = 0;
			return false;
		}


		/// <summary>
		/// Yields every item regardless of layer, in _leaves order.
		/// </summary>
		public override IEnumerator<Geo<TObj, TPos>> GetEnumerator()
		{
			return _leaves.Values.Select(leaf => leaf.Geo).GetEnumerator();
		}


		/// <summary>
		/// Returns the lazy recursive walk, or an empty sequence for an empty tree.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> GetGeos(uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.GetAllGeos(layerMask);

			return Enumerable.Empty<Geo<TObj, TPos>>();
		}

		/// <summary>
		/// Appends to whatever geos already holds. Child1 is pushed before Child2, so Child2's
		/// subtree is emitted first, the reverse of the lazy form's order.
		/// </summary>
		public void GetGeos(ICollection<Geo<TObj, TPos>> geos, uint layerMask = uint.MaxValue)
		{
			if (geos == null) throw new ArgumentNullException(nameof(geos));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (node.IsLeaf)
					{
						geos.Add(node.Geo);
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}


		/// <summary>
		/// Lazy objects of leaves on matching layers.
		/// </summary>
		public IEnumerable<TObj> GetObjects(uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.GetAllObjects(layerMask);

			return Enumerable.Empty<TObj>();
		}

		/// <summary>
		/// Stack walk like GetGeos(ICollection), adding each matching leaf's object.
		/// </summary>
		public void GetObjects(ICollection<TObj> objects, uint layerMask = uint.MaxValue)
		{
			if (objects == null) throw new ArgumentNullException(nameof(objects));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (node.IsLeaf)
					{
						objects.Add(node.Geo.Object);
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}


		/// <summary>
		/// Lazy positions of leaves on matching layers.
		/// </summary>
		public IEnumerable<TPos> GetPositions(uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.GetAllPositions(layerMask);

			return Enumerable.Empty<TPos>();
		}

		/// <summary>
		/// Stack walk like GetGeos(ICollection), adding each matching leaf's position.
		/// </summary>
		public void GetPositions(ICollection<TPos> positions, uint layerMask = uint.MaxValue)
		{
			if (positions == null) throw new ArgumentNullException(nameof(positions));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (node.IsLeaf)
					{
						positions.Add(node.Geo.Position);
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}


		/// <summary>
		/// Lazy keys of leaves on matching layers; unlike Keys, this walks the tree and honours the
		/// mask.
		/// </summary>
		public IEnumerable<int> GetKeys(uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.GetAllKeys(layerMask);

			return Enumerable.Empty<int>();
		}

		/// <summary>
		/// Stack walk like GetGeos(ICollection), adding each matching leaf's key.
		/// </summary>
		public void GetKeys(ICollection<int> keys, uint layerMask = uint.MaxValue)
		{
			if (keys == null) throw new ArgumentNullException(nameof(keys));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (node.IsLeaf)
					{
						keys.Add(node.Key);
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}


		/// <summary>
		/// Returns "EMPTY" for an empty tree, otherwise the indented dump built by
		/// Node.GetDebugText.
		/// </summary>
		public string GetDebugText()
		{
			if (_root == null) return "EMPTY";

			StringBuilder sb = new StringBuilder();
			_root.GetDebugText(sb, 0);

			return sb.ToString();
		}

		/// <summary>
		/// Draws the four edges of every node's bounds, leaves included; outlines containing
		/// mouseLoc are opaque white and the rest white at alpha 0.25.
		/// </summary>
		public void DrawDebug(Vector2D mouseLoc)
		{
			if (_root == null) return;

			App.Graphics.SetToMaterial(null);

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (node.Child1 != null) stack.Push(node.Child1);
					if (node.Child2 != null) stack.Push(node.Child2);

					Rect bounds = node.Bounds;
					Graphics.Color c = bounds.Contains(mouseLoc) ? Graphics.Color.White : new Graphics.Color(1, 1, 1, 0.25f);

					App.Graphics.Draw(new Graphics.Seg(bounds.LeftEdge, c));
					App.Graphics.Draw(new Graphics.Seg(bounds.TopEdge, c));
					App.Graphics.Draw(new Graphics.Seg(bounds.RightEdge, c));
					App.Graphics.Draw(new Graphics.Seg(bounds.BottomEdge, c));
				}
			}
		}


		/// <summary>
		/// Lazy form; see Node.FindAt.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindAt(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindAt(search, _posTester, _boundsTester, layerMask);

			return Enumerable.Empty<Geo<TObj, TPos>>();
		}

		/// <summary>
		/// Skips nodes by layer and by bounds that do not contain the search; at a leaf the
		/// position tester must report the search equal to the position.
		/// </summary>
		public void FindAt(I2DShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;
					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf)
					{
						if (_posTester.SearchEqualsPos(search, node.Geo.Position)) found.Add(node.Geo);
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}

		/// <summary>
		/// Same walk as the collection form of FindAt, returning true at the first equal leaf and
		/// false once the stack empties.
		/// </summary>
		public bool HasAt(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root == null) return false;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;
					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf)
					{
						if (_posTester.SearchEqualsPos(search, node.Geo.Position)) return true;
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Lazy key form; see Node.FindKeysAt.
		/// </summary>
		public IEnumerable<int> FindKeysAt(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindKeysAt(search, _posTester, _boundsTester, layerMask);

			return Enumerable.Empty<int>();
		}

		/// <summary>
		/// Same walk as the collection form of FindAt, adding keys.
		/// </summary>
		public void FindKeysAt(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;
					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf)
					{
						if (_posTester.SearchEqualsPos(search, node.Geo.Position)) found.Add(node.Key);
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}


		/// <summary>
		/// Lazy form; see Node.FindWithin.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindWithin(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindWithin(search, _posTester, _boundsTester, layerMask);

			return Enumerable.Empty<Geo<TObj, TPos>>();
		}

		/// <summary>
		/// Picks one of three cases per popped node: bounds inside the search take the whole
		/// subtree, overlapping bounds go deeper, and bounds apart from the search are dropped.
		/// </summary>
		public void FindWithin(I2DShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						// Example: with one unrelated node X pending, the count is 1; pushing the
						// contained node makes it 2, and the inner loop drains that subtree until
						// the count falls back to 1, leaving X for the outer loop.
						int preCount = stack.Count;

						// iterate everything inside and add
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							// Layers are still filtered inside a fully contained subtree.
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) found.Add(node.Geo);
							else
							{
								stack.Push(node.Child1);
								stack.Push(node.Child2);
							}
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						// A leaf whose padded bounds only overlap the search is added only if the
						// search contains its position.
						if (node.IsLeaf)
						{
							if (_posTester.SearchContainsPos(search, node.Geo.Position)) found.Add(node.Geo);
						}
						else
						{
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
				}
			}
		}

		/// <summary>
		/// True at the first layer-matching leaf inside a fully contained subtree, or at an
		/// overlapped leaf whose position the search contains.
		/// </summary>
		public bool HasWithin(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root == null) return false;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						int preCount = stack.Count;

						// iterate everything inside
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) return true;
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						if (node.IsLeaf)
						{
							if (_posTester.SearchContainsPos(search, node.Geo.Position)) return true;
						}
						else
						{
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Lazy key form; see Node.FindKeysWithin.
		/// </summary>
		public IEnumerable<int> FindKeysWithin(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindKeysWithin(search, _posTester, _boundsTester, layerMask);

			return Enumerable.Empty<int>();
		}

		/// <summary>
		/// Same walk as the collection form of FindWithin, adding keys.
		/// </summary>
		public void FindKeysWithin(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						int preCount = stack.Count;

						// iterate everything inside and add
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) found.Add(node.Key);
							else
							{
								stack.Push(node.Child1);
								stack.Push(node.Child2);
							}
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						if (node.IsLeaf)
						{
							if (_posTester.SearchContainsPos(search, node.Geo.Position)) found.Add(node.Key);
						}
						else
						{
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
				}
			}
		}


		/// <summary>
		/// Lazy form; see Node.FindContains.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindContains(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindContains(search, _posTester, _boundsTester, layerMask);

			return Enumerable.Empty<Geo<TObj, TPos>>();
		}

		/// <summary>
		/// Skips nodes whose bounds do not contain the search; a leaf is added when its position
		/// contains the search.
		/// </summary>
		public void FindContains(I2DShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf)
					{
						if (_posTester.PosContainsSearch(node.Geo.Position, search)) found.Add(node.Geo);
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}

		/// <summary>
		/// Same walk as the collection form of FindContains, returning true at the first match.
		/// </summary>
		public bool HasContains(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root == null) return false;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf)
					{
						if (_posTester.PosContainsSearch(node.Geo.Position, search)) return true;
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Lazy key form; see Node.FindKeysContains.
		/// </summary>
		public IEnumerable<int> FindKeysContains(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindKeysContains(search, _posTester, _boundsTester, layerMask);

			return Enumerable.Empty<int>();
		}

		/// <summary>
		/// Same walk as the collection form of FindContains, adding keys.
		/// </summary>
		public void FindKeysContains(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf)
					{
						if (_posTester.PosContainsSearch(node.Geo.Position, search)) found.Add(node.Key);
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}


		/// <summary>
		/// Lazy form; see Node.FindIntersectsWith.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindIntersectsWith(search, _posTester, _boundsTester, layerMask);

			return Enumerable.Empty<Geo<TObj, TPos>>();
		}

		/// <summary>
		/// Same three cases as FindWithin, but an overlapped leaf is added when the search
		/// intersects its position.
		/// </summary>
		public void FindIntersectsWith(I2DShape search, ICollection<Geo<TObj, TPos>> found,
			uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						int preCount = stack.Count;

						// iterate everything inside and add
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) found.Add(node.Geo);
							else
							{
								stack.Push(node.Child1);
								stack.Push(node.Child2);
							}
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						if (node.IsLeaf)
						{
							if (_posTester.SearchIntersectsWithPos(search, node.Geo.Position)) found.Add(node.Geo);
						}
						else
						{
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
				}
			}
		}

		/// <summary>
		/// True at the first layer-matching leaf in a contained subtree, or an overlapped leaf the
		/// search intersects.
		/// </summary>
		public bool HasIntersectsWith(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root == null) return false;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						int preCount = stack.Count;

						// iterate everything inside
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) return true;
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						if (node.IsLeaf)
						{
							if (_posTester.SearchIntersectsWithPos(search, node.Geo.Position)) return true;
						}
						else
						{
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Lazy key form; see Node.FindKeysIntersectsWith.
		/// </summary>
		public IEnumerable<int> FindKeysIntersectsWith(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindKeysIntersectsWith(search, _posTester, _boundsTester, layerMask);

			return Enumerable.Empty<int>();
		}

		/// <summary>
		/// Same walk as the collection form of FindIntersectsWith, adding keys.
		/// </summary>
		public void FindKeysIntersectsWith(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						int preCount = stack.Count;

						// iterate everything inside and add
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) found.Add(node.Key);
							else
							{
								stack.Push(node.Child1);
								stack.Push(node.Child2);
							}
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						if (node.IsLeaf)
						{
							if (_posTester.SearchIntersectsWithPos(search, node.Geo.Position)) found.Add(node.Key);
						}
						else
						{
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
				}
			}
		}



		/// <summary>
		/// Lazy form; no position is ever tested.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindAtApproximate(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindAtApproximate(search, _boundsTester, layerMask);

			return Enumerable.Empty<Geo<TObj, TPos>>();
		}

		/// <summary>
		/// Like FindAt, but a leaf is added when its padded bounds contain the search, with no
		/// position test.
		/// </summary>
		public void FindAtApproximate(I2DShape search, ICollection<Geo<TObj, TPos>> found,
			uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;
					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf)
					{
						found.Add(node.Geo);
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}

		/// <summary>
		/// True at the first layer-matching leaf whose padded bounds contain the search.
		/// </summary>
		public bool HasAtApproximate(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root == null) return false;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;
					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf)
					{
						return true;
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Lazy key form of FindAtApproximate.
		/// </summary>
		public IEnumerable<int> FindKeysAtApproximate(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindKeysAtApproximate(search, _boundsTester, layerMask);

			return Enumerable.Empty<int>();
		}

		/// <summary>
		/// Same walk as the collection form of FindAtApproximate, adding keys.
		/// </summary>
		public void FindKeysAtApproximate(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;
					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf)
					{
						found.Add(node.Key);
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}


		/// <summary>
		/// Lazy form; see Node.FindWithinApproximate.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindWithinApproximate(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindWithinApproximate(search, _boundsTester, layerMask);

			return Enumerable.Empty<Geo<TObj, TPos>>();
		}

		/// <summary>
		/// Only leaves reached through a node whose bounds lie inside the search are added; a leaf
		/// whose padded bounds merely overlap the search is dropped.
		/// </summary>
		public void FindWithinApproximate(I2DShape search, ICollection<Geo<TObj, TPos>> found,
			uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						int preCount = stack.Count;

						// iterate everything inside and add
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) found.Add(node.Geo);
							else
							{
								stack.Push(node.Child1);
								stack.Push(node.Child2);
							}
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						// An overlapped leaf adds nothing; only internal nodes go deeper.
						if (!node.IsLeaf)
						{
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
				}
			}
		}

		/// <summary>
		/// True at the first layer-matching leaf inside a fully contained node; overlapped leaves
		/// never count.
		/// </summary>
		public bool HasWithinApproximate(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root == null) return false;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						int preCount = stack.Count;

						// iterate everything inside
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) return true;
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						if (!node.IsLeaf)
						{
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Lazy key form of FindWithinApproximate.
		/// </summary>
		public IEnumerable<int> FindKeysWithinApproximate(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindKeysWithinApproximate(search, _boundsTester, layerMask);

			return Enumerable.Empty<int>();
		}

		/// <summary>
		/// Same walk as the collection form of FindWithinApproximate, adding keys.
		/// </summary>
		public void FindKeysWithinApproximate(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						int preCount = stack.Count;

						// iterate everything inside and add
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) found.Add(node.Key);
							else
							{
								stack.Push(node.Child1);
								stack.Push(node.Child2);
							}
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						if (!node.IsLeaf)
						{
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
				}
			}
		}


		/// <summary>
		/// Lazy form; uses the same tests as FindAtApproximate.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindContainsApproximate(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindContainsApproximate(search, _boundsTester, layerMask);

			return Enumerable.Empty<Geo<TObj, TPos>>();
		}

		/// <summary>
		/// A leaf is added when its padded bounds contain the search, with no position test.
		/// </summary>
		public void FindContainsApproximate(I2DShape search, ICollection<Geo<TObj, TPos>> found,
			uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;
					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf) found.Add(node.Geo);
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}

		/// <summary>
		/// True at the first layer-matching leaf whose padded bounds contain the search.
		/// </summary>
		public bool HasContainsApproximate(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root == null) return false;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;
					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf) return true;
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Lazy key form of FindContainsApproximate.
		/// </summary>
		public IEnumerable<int> FindKeysContainsApproximate(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindKeysContainsApproximate(search, _boundsTester, layerMask);

			return Enumerable.Empty<int>();
		}

		/// <summary>
		/// Same walk as the collection form of FindContainsApproximate, adding keys.
		/// </summary>
		public void FindKeysContainsApproximate(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();

					if (!node.MatchesLayerMask(layerMask)) continue;
					if (!_boundsTester.PosContainsSearch(node.Bounds, search)) continue;

					if (node.IsLeaf) found.Add(node.Key);
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
		}


		/// <summary>
		/// Lazy form; see Node.FindIntersectsWithApproximate.
		/// </summary>
		public IEnumerable<Geo<TObj, TPos>> FindIntersectsWithApproximate(I2DShape search,
			uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindIntersectsWithApproximate(search, _boundsTester, layerMask);

			return Enumerable.Empty<Geo<TObj, TPos>>();
		}

		/// <summary>
		/// Same three cases as FindIntersectsWith, but an overlapped leaf is added from its bounds
		/// alone.
		/// </summary>
		public void FindIntersectsWithApproximate(I2DShape search, ICollection<Geo<TObj, TPos>> found,
			uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						int preCount = stack.Count;

						// iterate everything inside and add
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) found.Add(node.Geo);
							else
							{
								stack.Push(node.Child1);
								stack.Push(node.Child2);
							}
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						if (node.IsLeaf) found.Add(node.Geo);
						else
						{
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
				}
			}
		}

		/// <summary>
		/// True at the first layer-matching leaf whose padded bounds touch the search.
		/// </summary>
		public bool HasIntersectsWithApproximate(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root == null) return false;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						int preCount = stack.Count;

						// iterate everything inside
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) return true;
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						// The return ends the leaf case, so only internal nodes reach the pushes
						// below.
						if (node.IsLeaf) return true;

						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Lazy key form of FindIntersectsWithApproximate.
		/// </summary>
		public IEnumerable<int> FindKeysIntersectsWithApproximate(I2DShape search, uint layerMask = uint.MaxValue)
		{
			if (_root != null) return _root.FindKeysIntersectsWithApproximate(search, _boundsTester, layerMask);

			return Enumerable.Empty<int>();
		}

		/// <summary>
		/// Same walk as the collection form of FindIntersectsWithApproximate, adding keys.
		/// </summary>
		public void FindKeysIntersectsWithApproximate(I2DShape search, ICollection<int> found,
			uint layerMask = uint.MaxValue)
		{
			if (found == null) throw new ArgumentNullException(nameof(found));
			if (_root == null) return;

			using (TempStack<Node> stack = TempStack<Node>.Alloc())
			{
				stack.Push(_root);

				while (stack.Count > 0)
				{
					Node node = stack.Pop();
					if (!node.MatchesLayerMask(layerMask)) continue;

					if (_boundsTester.SearchContainsPos(search, node.Bounds))
					{
						int preCount = stack.Count;

						// iterate everything inside and add
						stack.Push(node);
						while (stack.Count > preCount)
						{
							node = stack.Pop();
							if (!node.MatchesLayerMask(layerMask)) continue;

							if (node.IsLeaf) found.Add(node.Key);
							else
							{
								stack.Push(node.Child1);
								stack.Push(node.Child2);
							}
						}
					}
					else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
					{
						if (node.IsLeaf) found.Add(node.Key);
						else
						{
							stack.Push(node.Child1);
							stack.Push(node.Child2);
						}
					}
				}
			}
		}
	}
}
