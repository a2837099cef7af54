/*
 * Stores objects with 2D positions in a binary bounding-box tree, where each internal node holds
 * the union of its children's bounds, so shape queries can skip whole subtrees. Each stored Geo
 * lives in a leaf Node that is reachable both from the tree and from an int key in _leaves. Adding
 * a Geo descends the tree by a perimeter cost; adds, removals and moves then walk back up to
 * rebalance and to recompute bounds, heights and layer masks. Every query has two forms: a lazy
 * recursive iterator on Node, and an eager loop that fills a caller's collection using a
 * per-thread stack, which it empties before it returns. Removed nodes are cleared and pushed onto
 * a pool that later allocations draw from.
 */
namespace Halfling.Geometry.Containers.Dim2
{
    using Collections;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A dynamic tree of Geo values. Structure and membership are kept in two places that must
    /// agree: the node links starting at _root, and the key map _leaves. Public methods update both
    /// through AllocateNode, AddLeaf, RemoveLeaf and RecycleNode, so new mutating code should go
    /// through those helpers rather than touching nodes directly.
    /// </summary>
    public class GeoTree<TObj, TPos> : CollectionBase<Geo<TObj, TPos>>, IContainer<TObj, TPos> where TPos : IBounded2DShape
    {
        /// <summary>
        /// Sets how many spare nodes a constructor puts in the pool. It also sets how many are
        /// created at once when the pool runs dry: 31 are pooled plus 1 returned, so the total is
        /// 32.
        /// </summary>
        const int INIT_NODES = 32;
        /// <summary>
        /// Inflates each leaf's bounding rect by this fraction of its smaller side. A small move
        /// then stays inside the old bounds and needs no reinsertion. For example, a 10 by 4 rect
        /// gets Inflate(2, 2).
        /// </summary>
        const float LEAF_BOUNDS_INCREASE_FACTOR = 0.5f;

        /// <summary>
        /// Maps each key to its leaf node. It is the source of Count, Keys and enumeration order,
        /// and a key leaves it only when RecycleNode is called on that leaf.
        /// </summary>
        readonly Dictionary<int, Node> _leaves = new Dictionary<int, Node>();
        /// <summary>
        /// Tests search shapes against stored positions, and supplies each position's bounding
        /// rect, from which leaf bounds are built.
        /// </summary>
        readonly IShapeTester<IShape, TPos> _posTester;
        /// <summary>
        /// Tests search shapes against node Bounds rectangles. Every query uses it to prune
        /// subtrees before any position test.
        /// </summary>
        readonly IShapeTester<IShape, Rect> _boundsTester;
        /// <summary>
        /// Top of the tree. It is null when the tree is empty, is a leaf when the tree holds one
        /// Geo, and is otherwise an internal node.
        /// </summary>
        Node _root;

        /// <summary>
        /// The next key to try. It starts at int.MinValue and only increases. Keys already in use
        /// are skipped, so a key stays unique while its leaf is stored.
        /// </summary>
        int _nextKey = int.MinValue;
        /// <summary>
        /// Pool of cleared nodes. Both leaf and internal nodes come from here and return here, so
        /// steady add and remove work creates no new nodes.
        /// </summary>
        readonly Stack<Node> _recycledNodes = new Stack<Node>();

        /// <summary>
        /// Uses the default position and bounds testers, and pre-fills the node pool.
        /// </summary>
        public GeoTree()
        {
            _posTester = ShapeTester<IShape, TPos>.Default;
            _boundsTester = ShapeTester<IShape, Rect>.Default;

            AddRecycledNodes(INIT_NODES);
        }
        /// <summary>
        /// The testers and the pool are set before AddRange runs, because each add allocates a node
        /// that builds its bounds with _posTester.
        /// </summary>
        public GeoTree(IEnumerable<Geo<TObj, TPos>> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            _posTester = ShapeTester<IShape, TPos>.Default;
            _boundsTester = ShapeTester<IShape, Rect>.Default;

            AddRecycledNodes(INIT_NODES);
            AddRange(collection);
        }
        /// <summary>
        /// Uses a caller-supplied position tester and the default tester for node bounds.
        /// </summary>
        public GeoTree(IShapeTester<IShape, TPos> positionTester)
        {
            if (positionTester == null)
                throw new ArgumentNullException(nameof(positionTester));

            _posTester = positionTester;
            _boundsTester = ShapeTester<IShape, Rect>.Default;

            AddRecycledNodes(INIT_NODES);
        }
        public GeoTree(
            IEnumerable<Geo<TObj, TPos>> collection,
            IShapeTester<IShape, TPos> positionTester
        )
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            if (positionTester == null)
                throw new ArgumentNullException(nameof(positionTester));

            _posTester = positionTester;
            _boundsTester = ShapeTester<IShape, Rect>.Default;

            AddRecycledNodes(INIT_NODES);
            AddRange(collection);
        }
        /// <summary>
        /// Both testers come from the caller. Only positionTester is checked for null here.
        /// </summary>
        public GeoTree(
            IShapeTester<IShape, TPos> positionTester,
            IShapeTester<IShape, Rect> boundsTester
        )
        {
            if (positionTester == null)
                throw new ArgumentNullException(nameof(positionTester));

            _posTester = positionTester;
            _boundsTester = boundsTester;

            AddRecycledNodes(INIT_NODES);
        }
        public GeoTree(
            IEnumerable<Geo<TObj, TPos>> collection,
            IShapeTester<IShape, TPos> positionTester,
            IShapeTester<IShape, Rect> boundsTester
        )
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            if (positionTester == null)
                throw new ArgumentNullException(nameof(positionTester));

            _posTester = positionTester;
            _boundsTester = boundsTester;

            AddRecycledNodes(INIT_NODES);
            AddRange(collection);
        }

        /// <summary>
        /// Counts leaves, that is, stored Geos, by reading the key map rather than walking the
        /// tree.
        /// </summary>
        public override int Count => _leaves.Count;
        /// <summary>
        /// Objects and Positions enumerate through GetEnumerator, so they follow the key map's
        /// order, not the tree's order.
        /// </summary>
        public IEnumerable<TObj> Objects => from geo in this select geo.Object;
        public IEnumerable<TPos> Positions => from geo in this select geo.Position;

        /// <summary>
        /// Lists every stored key, with no layer filter.
        /// </summary>
        public IEnumerable<int> Keys => _leaves.Keys;
        /// <summary>
        /// Looks the key up in the Dictionary directly, so an unknown key throws
        /// KeyNotFoundException instead of returning a default.
        /// </summary>
        public Geo<TObj, TPos> this[int key] => _leaves[key].Geo;

        /// <summary>
        /// Discards the generated key. Keep it with AddGetKey if the item will later be moved or
        /// removed by key.
        /// </summary>
        public override void Add(Geo<TObj, TPos> geo) => AddGetKey(geo);
        public void Add(TObj obj, TPos pos, int layer = 0) => AddGetKey(new Geo<TObj, TPos>(obj, pos, layer));
        /// <summary>
        /// A leaf is allocated and registered in _leaves first, then linked into the tree. The
        /// returned key stays valid until that leaf is removed, including across moves.
        /// </summary>
        public int AddGetKey(Geo<TObj, TPos> geo)
        {
            int key;
            var node = AllocateNode(geo, out key);
            AddLeaf(node);
            return key;
        }
        public int AddGetKey(TObj obj, TPos pos, int layer = 0) => AddGetKey(new Geo<TObj, TPos>(obj, pos, layer));

        /// <summary>
        /// Moving by key needs no search, so it is the cheapest overload. It returns false for an
        /// unknown key.
        /// </summary>
        public bool Move(int key, TPos newPos, int? newLayer = null)
        {
            Node node;
            if (_leaves.TryGetValue(key, out node))
            {
                MoveLeaf(node, newPos, newLayer);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Finds the leaf by the Geo's object, position and layer, then moves it. The first
        /// matching leaf found is the one moved.
        /// </summary>
        public bool Move(Geo<TObj, TPos> geo, TPos newPos, int? newLayer = null)
        {
            Node node = GetLeaf(geo);
            if (node != null)
            {
                MoveLeaf(node, newPos, newLayer);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Finds the leaf by object and current position within the layers of layerMask; the search
        /// can prune by position. Only the first match is moved.
        /// </summary>
        public bool Move(TObj obj, TPos curPos, TPos newPos, int? newLayer = null, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(obj, curPos, layerMask);
            if (node != null)
            {
                MoveLeaf(node, newPos, newLayer);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Has no position to prune with, so it may visit every node whose layers match before
        /// finding the object.
        /// </summary>
        public bool Move(TObj obj, TPos newPos, int? newLayer = null, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(obj, layerMask);
            if (node != null)
            {
                MoveLeaf(node, newPos, newLayer);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Moves the first leaf found whose position equals curPos, whatever object it holds.
        /// </summary>
        public bool Move(TPos curPos, TPos newPos, int? newLayer = null, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(curPos, layerMask);
            if (node != null)
            {
                MoveLeaf(node, newPos, newLayer);
                return true;
            }
            return false;
        }

        /// <summary>
        /// RemoveLeaf unlinks the node while its Parent is still set. RecycleNode then drops the
        /// key and clears the node. Reversing the two steps would lose the parent link before
        /// unlinking.
        /// </summary>
        public bool Remove(int key)
        {
            Node node;
            if (_leaves.TryGetValue(key, out node))
            {
                RemoveLeaf(node);
                RecycleNode(node);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Matches on object, position and the single layer of the Geo. Only one leaf is removed
        /// even if several are equal.
        /// </summary>
        public override bool Remove(Geo<TObj, TPos> geo)
        {
            Node node = GetLeaf(geo);
            if (node != null)
            {
                RemoveLeaf(node);
                RecycleNode(node);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Removes at most one leaf: the first that holds this object at this position in a layer
        /// of layerMask.
        /// </summary>
        public bool Remove(TObj obj, TPos pos, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(obj, pos, layerMask);
            if (node != null)
            {
                RemoveLeaf(node);
                RecycleNode(node);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Removes only the first leaf found that holds the object. Call it repeatedly to remove
        /// every copy.
        /// </summary>
        public bool RemoveObject(TObj obj, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(obj, layerMask);
            if (node != null)
            {
                RemoveLeaf(node);
                RecycleNode(node);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Removes the first leaf found at this position, whatever object it holds.
        /// </summary>
        public bool RemovePosition(TPos pos, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(pos, layerMask);
            if (node != null)
            {
                RemoveLeaf(node);
                RecycleNode(node);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Walks the whole tree and returns every node to the pool, so later adds reuse them. An
        /// empty tree returns at once.
        /// </summary>
        public override void Clear()
        {
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (!node.IsLeaf)
                {
                    // The children are pushed before RecycleNode runs, because RecycleNode nulls
                    // Child1 and Child2.
                    stack.Push(node.Child1);
                    stack.Push(node.Child2);
                }
                RecycleNode(node);
            }

            // RecycleNode has already dropped each leaf's key. Clearing the map again leaves it
            // empty even if the map and the tree had drifted apart.
            _root = null;
            _leaves.Clear();
        }

        /// <summary>
        /// The key overload is a Dictionary lookup. The others search the tree the same way the
        /// matching Remove and Move overloads do.
        /// </summary>
        public bool Contains(int key) => _leaves.ContainsKey(key);
        public override bool Contains(Geo<TObj, TPos> geo) => GetLeaf(geo) != null;
        public bool Contains(TObj obj, TPos pos, uint layerMask = uint.MaxValue) => GetLeaf(obj, pos, layerMask) != null;
        public bool ContainsObject(TObj obj, uint layerMask = uint.MaxValue) => GetLeaf(obj, layerMask) != null;
        public bool ContainsPosition(TPos pos, uint layerMask = uint.MaxValue) => GetLeaf(pos, layerMask) != null;

        /// <summary>
        /// Three overloads that differ only in the out type. The caller's variable type picks the
        /// overload, and each sets the out value to default when the key is absent.
        /// </summary>
        public bool TryGet(int key, out Geo<TObj, TPos> geo)
        {
            Node node;
            if (_leaves.TryGetValue(key, out node))
            {
                geo = node.Geo;
                return true;
            }
            geo = default(Geo<TObj, TPos>);
            return false;
        }
        /// <summary>
        /// Gives only the stored object of the keyed leaf.
        /// </summary>
        public bool TryGet(int key, out TObj obj)
        {
            Node node;
            if (_leaves.TryGetValue(key, out node))
            {
                obj = node.Geo.Object;
                return true;
            }
            obj = default(TObj);
            return false;
        }
        /// <summary>
        /// Gives only the stored position of the keyed leaf.
        /// </summary>
        public bool TryGet(int key, out TPos pos)
        {
            Node node;
            if (_leaves.TryGetValue(key, out node))
            {
                pos = node.Geo.Position;
                return true;
            }
            pos = default(TPos);
            return false;
        }

        /// <summary>
        /// Throws InvalidOperationException when nothing matches. Use TryGetKey to avoid the
        /// exception.
        /// </summary>
        public int GetKey(Geo<TObj, TPos> geo)
        {
            Node node = GetLeaf(geo);
            if (node != null)
                return node.Key;

            throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
        }
        /// <summary>
        /// Uses the same object, position and layer lookup as Move and Remove, and returns the
        /// first match's key.
        /// </summary>
        public int GetKey(TObj obj, TPos pos, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(obj, pos, layerMask);
            if (node != null)
                return node.Key;

            throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
        }
        /// <summary>
        /// Scans by object alone, with no spatial pruning.
        /// </summary>
        public int GetKey(TObj obj, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(obj, layerMask);
            if (node != null)
                return node.Key;

            throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
        }
        /// <summary>
        /// Returns the key of the first leaf found at this position.
        /// </summary>
        public int GetKey(TPos pos, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(pos, layerMask);
            if (node != null)
                return node.Key;

            throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
        }
        /// <summary>
        /// On failure the key is 0, which can also be a real key, so callers must check the bool
        /// result.
        /// </summary>
        public bool TryGetKey(Geo<TObj, TPos> geo, out int key)
        {
            Node node = GetLeaf(geo);
            if (node != null)
            {
                key = node.Key;
                return true;
            }
            key = default(int);
            return false;
        }
        /// <summary>
        /// Same lookup as GetKey with object and position, but reports failure through the return
        /// value.
        /// </summary>
        public bool TryGetKey(TObj obj, TPos pos, out int key, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(obj, pos, layerMask);
            if (node != null)
            {
                key = node.Key;
                return true;
            }
            key = default(int);
            return false;
        }
        /// <summary>
        /// Same object-only scan as GetKey(obj), reporting failure through the return value.
        /// </summary>
        public bool TryGetKey(TObj obj, out int key, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(obj, layerMask);
            if (node != null)
            {
                key = node.Key;
                return true;
            }
            key = default(int);
            return false;
        }
        /// <summary>
        /// Same position lookup as GetKey(pos), reporting failure through the return value.
        /// </summary>
        public bool TryGetKey(TPos pos, out int key, uint layerMask = uint.MaxValue)
        {
            Node node = GetLeaf(pos, layerMask);
            if (node != null)
            {
                key = node.Key;
                return true;
            }
            key = default(int);
            return false;
        }

        /// <summary>
        /// Yields in key-map order with no layer filter. The Get* and Find* methods follow tree
        /// order instead.
        /// </summary>
        public override IEnumerator<Geo<TObj, TPos>> GetEnumerator() => (from leaf in _leaves.Values select leaf.Geo).GetEnumerator();
        /// <summary>
        /// Returns a lazy recursive iterator. Nothing is visited until it is enumerated, and it
        /// then reads the nodes as they are at that moment.
        /// </summary>
        public IEnumerable<Geo<TObj, TPos>> GetGeos(uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.GetAllGeos(layerMask);
            
            return EmptyEnumerable<Geo<TObj, TPos>>.Instance;
        }
        /// <summary>
        /// Yields the same items as the lazy form but in a different order. Child2 is pushed last
        /// and so popped first, while the iterator visits Child1 first.
        /// </summary>
        public void GetGeos(ICollection<Geo<TObj, TPos>> geos, uint layerMask = uint.MaxValue)
        {
            if (geos == null)
                throw new ArgumentNullException(nameof(geos));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                // An internal node's mask is the OR of its children's masks. When it shares no bit
                // with layerMask, no leaf below can match, so the whole subtree is skipped.
                if (node.MatchesLayerMask(layerMask))
                {
                    if (node.IsLeaf)
                        geos.Add(node.Geo);
                    else
                    {
                        stack.Push(node.Child1);
                        stack.Push(node.Child2);
                    }
                }
            }
        }
        /// <summary>
        /// Lazy counterpart of the collection overload below; yields objects of leaves whose layer
        /// is in layerMask.
        /// </summary>
        public IEnumerable<TObj> GetObjects(uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.GetAllObjects(layerMask);

            return EmptyEnumerable<TObj>.Instance;
        }
        /// <summary>
        /// Appends objects to the caller's collection without clearing it first.
        /// </summary>
        public void GetObjects(ICollection<TObj> objects, uint layerMask = uint.MaxValue)
        {
            if (objects == null)
                throw new ArgumentNullException(nameof(objects));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    if (node.IsLeaf)
                        objects.Add(node.Geo.Object);
                    else
                    {
                        stack.Push(node.Child1);
                        stack.Push(node.Child2);
                    }
                }
            }
        }
        /// <summary>
        /// Lazy; yields the positions of leaves whose layer is in layerMask.
        /// </summary>
        public IEnumerable<TPos> GetPositions(uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.GetAllPositions(layerMask);

            return EmptyEnumerable<TPos>.Instance;
        }
        /// <summary>
        /// Appends to positions without clearing it, visiting Child2 subtrees before Child1.
        /// </summary>
        public void GetPositions(ICollection<TPos> positions, uint layerMask = uint.MaxValue)
        {
            if (positions == null)
                throw new ArgumentNullException(nameof(positions));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    if (node.IsLeaf)
                        positions.Add(node.Geo.Position);
                    else
                    {
                        stack.Push(node.Child1);
                        stack.Push(node.Child2);
                    }
                }
            }
        }
        /// <summary>
        /// Lazy; yields keys in tree order, filtered by layer.
        /// </summary>
        public IEnumerable<int> GetKeys(uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.GetAllKeys(layerMask);

            return EmptyEnumerable<int>.Instance;
        }
        /// <summary>
        /// Appends keys in stack order. The collection is not cleared first, so repeated calls
        /// accumulate results.
        /// </summary>
        public void GetKeys(ICollection<int> keys, uint layerMask = uint.MaxValue)
        {
            if (keys == null)
                throw new ArgumentNullException(nameof(keys));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    if (node.IsLeaf)
                        keys.Add(node.Key);
                    else
                    {
                        stack.Push(node.Child1);
                        stack.Push(node.Child2);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy form. It finds leaves whose position equals the search, according to the position
        /// tester.
        /// </summary>
        public IEnumerable<Geo<TObj, TPos>> FindAt(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindAt(search, _posTester, _boundsTester, layerMask);

            return EmptyEnumerable<Geo<TObj, TPos>>.Instance;
        }
        /// <summary>
        /// Appends the Geos whose position equals the search. A node is entered only when its
        /// bounds contain the search, because an equal position must lie inside its leaf's bounds.
        /// </summary>
        public void FindAt(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                // The layer check is done before the bounds check, so subtrees in other layers
                // cost no geometry test.
                if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                {
                    if (node.IsLeaf)
                    {
                        // Bounds only narrow the candidates. The exact match is decided here on
                        // the stored position.
                        if (_posTester.SearchEqualsPos(search, node.Geo.Position))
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
        /// Lazy form of the keyed FindAt.
        /// </summary>
        public IEnumerable<int> FindKeysAt(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindKeysAt(search, _posTester, _boundsTester, layerMask);

            return EmptyEnumerable<int>.Instance;
        }
        /// <summary>
        /// Same walk as FindAt, but it appends keys.
        /// </summary>
        public void FindKeysAt(IShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                {
                    if (node.IsLeaf)
                    {
                        if (_posTester.SearchEqualsPos(search, node.Geo.Position))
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
        /// Lazy form. It finds leaves whose position lies fully inside the search shape.
        /// </summary>
        public IEnumerable<Geo<TObj, TPos>> FindWithin(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindWithin(search, _posTester, _boundsTester, layerMask);

            return EmptyEnumerable<Geo<TObj, TPos>>.Instance;
        }
        /// <summary>
        /// Appends Geos whose positions lie inside the search. There are three cases per node:
        /// bounds fully inside the search take everything below, bounds partly overlapping are
        /// explored further, and bounds outside are dropped.
        /// </summary>
        public void FindWithin(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    // When the search contains a node's bounds, every leaf below that matches the
                    // layer is taken without a per-leaf test. This relies on each node's bounds
                    // enclosing everything below it.
                    if (_boundsTester.SearchContainsPos(search, node.Bounds))
                    {
                        // ct records the stack depth before the subtree is pushed. The inner loop
                        // stops when the depth falls back to ct, so it handles only this subtree
                        // and leaves the outer loop's pending nodes alone.
                        int ct = stack.Count;
                        stack.Push(node); // push back the node so it's included in the subQuery
                        while (stack.Count > ct)
                        {
                            node = stack.Pop();
                            if (node.MatchesLayerMask(layerMask))
                            {
                                if (node.IsLeaf)
                                    found.Add(node.Geo);
                                else
                                {
                                    stack.Push(node.Child1);
                                    stack.Push(node.Child2);
                                }
                            }
                        }
                    }
                    else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                    {
                        if (node.IsLeaf)
                        {
                            if (_posTester.SearchContainsPos(search, node.Geo.Position))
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
        }
        /// <summary>
        /// Lazy form of FindWithin that yields keys.
        /// </summary>
        public IEnumerable<int> FindKeysWithin(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindKeysWithin(search, _posTester, _boundsTester, layerMask);

            return EmptyEnumerable<int>.Instance;
        }
        /// <summary>
        /// Same three-way walk as FindWithin, appending keys.
        /// </summary>
        public void FindKeysWithin(IShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    if (_boundsTester.SearchContainsPos(search, node.Bounds))
                    {
                        int ct = stack.Count;
                        stack.Push(node); // push back the node so it's included in the subQuery
                        while (stack.Count > ct)
                        {
                            node = stack.Pop();
                            if (node.MatchesLayerMask(layerMask))
                            {
                                if (node.IsLeaf)
                                    found.Add(node.Key);
                                else
                                {
                                    stack.Push(node.Child1);
                                    stack.Push(node.Child2);
                                }
                            }
                        }
                    }
                    else if(_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                    {
                        if (node.IsLeaf)
                        {
                            if (_posTester.SearchContainsPos(search, node.Geo.Position))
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
        }

        /// <summary>
        /// Lazy form. It finds leaves whose position contains the whole search shape.
        /// </summary>
        public IEnumerable<Geo<TObj, TPos>> FindContains(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindContains(search, _posTester, _boundsTester, layerMask);

            return EmptyEnumerable<Geo<TObj, TPos>>.Instance;
        }
        /// <summary>
        /// Appends Geos whose position contains the search. Only nodes whose bounds contain the
        /// search can lead to one, so all other subtrees are pruned.
        /// </summary>
        public void FindContains(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;
            
            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                {
                    if (node.IsLeaf)
                    {
                        // The position tester decides containment exactly, with the position as
                        // the container and the search as the contents.
                        if (_posTester.PosContainsSearch(node.Geo.Position, search))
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
        /// Lazy form of FindContains that yields keys.
        /// </summary>
        public IEnumerable<int> FindKeysContains(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindKeysContains(search, _posTester, _boundsTester, layerMask);

            return EmptyEnumerable<int>.Instance;
        }
        /// <summary>
        /// Same walk as FindContains, appending keys.
        /// </summary>
        public void FindKeysContains(IShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;
            
            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                {
                    if (node.IsLeaf)
                    {
                        if (_posTester.PosContainsSearch(node.Geo.Position, search))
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
        /// Lazy form. It finds leaves whose position overlaps the search shape at all.
        /// </summary>
        public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindIntersectsWith(search, _posTester, _boundsTester, layerMask);

            return EmptyEnumerable<Geo<TObj, TPos>>.Instance;
        }
        /// <summary>
        /// Appends Geos whose position intersects the search. It has the same shortcut for subtrees
        /// fully inside the search as FindWithin, and differs only in the leaf test.
        /// </summary>
        public void FindIntersectsWith(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;
            
            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    // A subtree inside the search is taken whole, since anything inside the search
                    // also overlaps it.
                    if (_boundsTester.SearchContainsPos(search, node.Bounds))
                    {
                        int ct = stack.Count;
                        stack.Push(node); // push back the node so it's included in the subQuery
                        while (stack.Count > ct) {
                            node = stack.Pop();
                            if (node.MatchesLayerMask(layerMask))
                            {
                                if (node.IsLeaf)
                                    found.Add(node.Geo);
                                else
                                {
                                    stack.Push(node.Child1);
                                    stack.Push(node.Child2);
                                }
                            }
                        }
                    }
                    else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                    {
                        if (node.IsLeaf)
                        {
                            // An overlapping leaf box does not prove that the position itself
                            // overlaps, so the exact test decides.
                            if (_posTester.SearchIntersectsWithPos(search, node.Geo.Position))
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
        }
        /// <summary>
        /// Lazy form of FindIntersectsWith that yields keys.
        /// </summary>
        public IEnumerable<int> FindKeysIntersectsWith(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindKeysIntersectsWith(search, _posTester, _boundsTester, layerMask);

            return EmptyEnumerable<int>.Instance;
        }
        /// <summary>
        /// Same walk as FindIntersectsWith, appending keys.
        /// </summary>
        public void FindKeysIntersectsWith(IShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    if (_boundsTester.SearchContainsPos(search, node.Bounds))
                    {
                        int ct = stack.Count;
                        stack.Push(node); // push back the node so it's included in the subQuery
                        while (stack.Count > ct)
                        {
                            node = stack.Pop();
                            if (node.MatchesLayerMask(layerMask))
                            {
                                if (node.IsLeaf)
                                    found.Add(node.Key);
                                else
                                {
                                    stack.Push(node.Child1);
                                    stack.Push(node.Child2);
                                }
                            }
                        }
                    }
                    else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                    {
                        if (node.IsLeaf)
                        {
                            if (_posTester.SearchIntersectsWithPos(search, node.Geo.Position))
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
        }

        /// <summary>
        /// Approximate forms judge leaves only by their inflated bounds and never test the stored
        /// position. They can return items that the exact forms would reject.
        /// </summary>
        public IEnumerable<Geo<TObj, TPos>> FindAtApproximate(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindAtApproximate(search, _boundsTester, layerMask);

            return EmptyEnumerable<Geo<TObj, TPos>>.Instance;
        }
        /// <summary>
        /// Appends every leaf whose inflated bounds contain the search, with no equality test on
        /// the position.
        /// </summary>
        public void FindAtApproximate(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                {
                    // There is no SearchEqualsPos check, so a leaf near the search point qualifies
                    // as long as its bounds cover the search.
                    if (node.IsLeaf)
                        found.Add(node.Geo);
                    else
                    {
                        stack.Push(node.Child1);
                        stack.Push(node.Child2);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy; yields the keys of leaves whose bounds contain the search.
        /// </summary>
        public IEnumerable<int> FindKeysAtApproximate(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindKeysAtApproximate(search, _boundsTester, layerMask);

            return EmptyEnumerable<int>.Instance;
        }
        /// <summary>
        /// Keyed form of FindAtApproximate.
        /// </summary>
        public void FindKeysAtApproximate(IShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                {
                    if (node.IsLeaf)
                        found.Add(node.Key);
                    else
                    {
                        stack.Push(node.Child1);
                        stack.Push(node.Child2);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy approximate within query.
        /// </summary>
        public IEnumerable<Geo<TObj, TPos>> FindWithinApproximate(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindWithinApproximate(search, _boundsTester, layerMask);

            return EmptyEnumerable<Geo<TObj, TPos>>.Instance;
        }
        /// <summary>
        /// Takes leaves only when the search contains their inflated bounds. A leaf whose bounds
        /// merely straddle the search edge is dropped, even if its position lies inside.
        /// </summary>
        public void FindWithinApproximate(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    if (_boundsTester.SearchContainsPos(search, node.Bounds))
                    {
                        int ct = stack.Count;
                        stack.Push(node); // push back the node so it's included in the subQuery
                        while (stack.Count > ct)
                        {
                            node = stack.Pop();
                            if (node.MatchesLayerMask(layerMask))
                            {
                                if (node.IsLeaf)
                                    found.Add(node.Geo);
                                else
                                {
                                    stack.Push(node.Child1);
                                    stack.Push(node.Child2);
                                }
                            }
                        }
                    }
                    else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds) && node.IsLeaf == false)
                    {
                        stack.Push(node.Child1);
                        stack.Push(node.Child2);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy keyed form of FindWithinApproximate.
        /// </summary>
        public IEnumerable<int> FindKeysWithinApproximate(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindKeysWithinApproximate(search, _boundsTester, layerMask);

            return EmptyEnumerable<int>.Instance;
        }
        /// <summary>
        /// Same walk as FindWithinApproximate, appending keys.
        /// </summary>
        public void FindKeysWithinApproximate(IShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    if (_boundsTester.SearchContainsPos(search, node.Bounds))
                    {
                        int ct = stack.Count;
                        stack.Push(node); // push back the node so it's included in the subQuery
                        while (stack.Count > ct)
                        {
                            node = stack.Pop();
                            if (node.MatchesLayerMask(layerMask))
                            {
                                if (node.IsLeaf)
                                    found.Add(node.Key);
                                else
                                {
                                    stack.Push(node.Child1);
                                    stack.Push(node.Child2);
                                }
                            }
                        }
                    }
                    else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds) && node.IsLeaf == false)
                    {
                        stack.Push(node.Child1);
                        stack.Push(node.Child2);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same bounds-contain-search test as FindAtApproximate, so both return the
        /// same leaves.
        /// </summary>
        public IEnumerable<Geo<TObj, TPos>> FindContainsApproximate(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindContainsApproximate(search, _boundsTester, layerMask);

            return EmptyEnumerable<Geo<TObj, TPos>>.Instance;
        }
        /// <summary>
        /// Appends leaves whose inflated bounds contain the search, without testing the position.
        /// </summary>
        public void FindContainsApproximate(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                {
                    if (node.IsLeaf)
                        found.Add(node.Geo);
                    else
                    {
                        stack.Push(node.Child1);
                        stack.Push(node.Child2);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy keyed form of FindContainsApproximate.
        /// </summary>
        public IEnumerable<int> FindKeysContainsApproximate(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindKeysContainsApproximate(search, _boundsTester, layerMask);

            return EmptyEnumerable<int>.Instance;
        }
        /// <summary>
        /// Keyed form of FindContainsApproximate.
        /// </summary>
        public void FindKeysContainsApproximate(IShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                {
                    if (node.IsLeaf)
                        found.Add(node.Key);
                    else
                    {
                        stack.Push(node.Child1);
                        stack.Push(node.Child2);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy approximate intersect query.
        /// </summary>
        public IEnumerable<Geo<TObj, TPos>> FindIntersectsWithApproximate(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindIntersectsWithApproximate(search, _boundsTester, layerMask);

            return EmptyEnumerable<Geo<TObj, TPos>>.Instance;
        }
        /// <summary>
        /// Appends leaves whose inflated bounds touch the search at all, so it returns at least
        /// every exact intersect match plus near misses.
        /// </summary>
        public void FindIntersectsWithApproximate(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    if (_boundsTester.SearchContainsPos(search, node.Bounds))
                    {
                        int ct = stack.Count;
                        stack.Push(node); // push back the node so it's included in the subQuery
                        while (stack.Count > ct)
                        {
                            node = stack.Pop();
                            if (node.MatchesLayerMask(layerMask))
                            {
                                if (node.IsLeaf)
                                    found.Add(node.Geo);
                                else
                                {
                                    stack.Push(node.Child1);
                                    stack.Push(node.Child2);
                                }
                            }
                        }
                    }
                    else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                    {
                        // A leaf is accepted on overlap of its bounds alone, with no position
                        // test.
                        if (node.IsLeaf)
                            found.Add(node.Geo);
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
        /// Lazy keyed form of FindIntersectsWithApproximate.
        /// </summary>
        public IEnumerable<int> FindKeysIntersectsWithApproximate(IShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
                return _root.FindKeysIntersectsWithApproximate(search, _boundsTester, layerMask);

            return EmptyEnumerable<int>.Instance;
        }
        /// <summary>
        /// Same walk as FindIntersectsWithApproximate, appending keys.
        /// </summary>
        public void FindKeysIntersectsWithApproximate(IShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            if (_root == null)
                return;

            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    if (_boundsTester.SearchContainsPos(search, node.Bounds))
                    {
                        int ct = stack.Count;
                        stack.Push(node); // push back the node so it's included in the subQuery
                        while (stack.Count > ct)
                        {
                            node = stack.Pop();
                            if (node.MatchesLayerMask(layerMask))
                            {
                                if (node.IsLeaf)
                                    found.Add(node.Key);
                                else
                                {
                                    stack.Push(node.Child1);
                                    stack.Push(node.Child2);
                                }
                            }
                        }
                    }
                    else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                    {
                        if (node.IsLeaf)
                            found.Add(node.Key);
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
        /// Links an allocated leaf into the tree. It descends to the node where pairing the leaf
        /// costs least, places a new internal parent over that node and the leaf, then walks up to
        /// rebalance and refresh the ancestors.
        /// </summary>
        void AddLeaf(Node leaf)
        {
            // In an empty tree the leaf becomes the root and needs no parent.
            if (_root == null)
            {
                _root = leaf;
                return;
            }

            Rect leafBounds = leaf.Bounds;

            // Descends from the root, and each step picks the child whose bounds would grow least.
            // A leaf is never descended into, so the loop always ends.
            Node curNode = _root;
            while (curNode.IsLeaf == false)
            {
                Node child1 = curNode.Child1;
                Node child2 = curNode.Child2;

                Rect curNodeBounds = curNode.Bounds;
                float curNodePerimeter = curNodeBounds.Perimeter;
                Rect combinedAABB = curNodeBounds.Union(leafBounds);
                float combinedPerimeter = combinedAABB.Perimeter;
                // The cost of stopping here: a new parent holding curNode and the leaf, whose
                // perimeter is the combined perimeter.
                float cost = 2f * combinedPerimeter;
                // The perimeter growth that every ancestor must absorb if the leaf goes below this
                // node. It is added to both child costs. For example, node perimeter 20 and
                // combined perimeter 24 give cost 48 and inheritance cost 8.
                float inheritanceCost = 2f * (combinedPerimeter - curNodePerimeter);

                float cost1;

                Rect child1Bounds = child1.Bounds;
                Rect unionedBounds1 = leafBounds.Union(child1Bounds);
                // Pairing with a leaf child creates a new node, so the full union perimeter
                // counts. For a union perimeter of 14 in the example, cost1 is 14 + 8 = 22.
                if (child1.IsLeaf)
                {
                    float unionedPerimeter1 = unionedBounds1.Perimeter;
                    
                    cost1 = unionedPerimeter1 + inheritanceCost;
                }
                else
                {
                    // Descending into an internal child only enlarges it, so only its perimeter
                    // growth counts. Growth from 12 to 16 in the example gives cost2 = 4 + 8 = 12.
                    float oldPerimeter1 = child1Bounds.Perimeter;
                    float newPerimeter1 = unionedBounds1.Perimeter;
                    cost1 = (newPerimeter1 - oldPerimeter1) + inheritanceCost;
                }

                Rect child2Bounds = child2.Bounds;
                Rect unionedBounds2 = leafBounds.Union(child2Bounds);

                float cost2;
                if (child2.IsLeaf)
                {
                    float unionedPerimeter2 = unionedBounds2.Perimeter;
                    
                    cost2 = unionedPerimeter2 + inheritanceCost;
                }
                else
                {
                    float oldPerimeter2 = child2Bounds.Perimeter;
                    float newPerimeter2 = unionedBounds2.Perimeter;
                    cost2 = newPerimeter2 - oldPerimeter2 + inheritanceCost;
                }

                // Stops here only when stopping is strictly cheaper than both children. With 48
                // against 22 and 12 in the example, the search continues.
                if (cost < cost1 && cost < cost2)
                {
                    break;
                }

                // Descends to the cheaper child, and a tie goes to Child2. In the example 12 < 22,
                // so Child2 is chosen.
                if (cost1 < cost2)
                {
                    curNode = child1;
                }
                else
                {
                    curNode = child2;
                }
            }
            
            // The new parent takes curNode's place. Its Parent must be set here, because Node.Set
            // links only the children upward.
            var oldParent = curNode.Parent;
            var newParent = AllocateNode(curNode, leaf);
            newParent.Parent = oldParent;
            if (oldParent != null)
            {
                // Compares by reference to find which slot of the old parent held curNode.
                if ((object)oldParent.Child1 == (object)curNode)
                {
                    oldParent.Child1 = newParent;
                }
                else
                {
                    oldParent.Child2 = newParent;
                }
            }
            else
            {
                _root = newParent;
            }

            // leaf.Parent is the new parent. Fixing up from there recomputes its ancestors, which
            // are now stale.
            WalkUpAndFix(leaf.Parent);
        }
        /// <summary>
        /// Updates the stored Geo in place. The node is relinked only when its layer changes or the
        /// new position leaves its inflated bounds. The key survives either way, because the leaf
        /// never leaves _leaves.
        /// </summary>
        void MoveLeaf(Node leaf, TPos newPos, int? newLayer)
        {
            leaf.Geo.Position = newPos;

            if (newLayer != null)
                leaf.Geo.Layer = newLayer.GetValueOrDefault();

            // The shift is lifted over int?, so a null newLayer gives null and ?? keeps the
            // current mask. A new layer of 2 gives mask 4.
            uint newLayerMask = (uint)1 << newLayer ?? leaf.LayerMask;
            // A layer change forces reinsertion even without movement, because ancestor masks must
            // gain or lose that bit. A move that stays within the current bounds changes nothing
            // in the tree.
            if (leaf.LayerMask != newLayerMask || !leaf.Bounds.Contains(newPos))
            {
                // RemoveLeaf only unlinks the node and does not recycle it, so the same Node and
                // key are reused. Its bounds are rebuilt from the new position before AddLeaf
                // picks a new place.
                RemoveLeaf(leaf);
                leaf.Bounds = GetLeafBounds(newPos, _posTester);
                leaf.LayerMask = newLayerMask;
                AddLeaf(leaf);
            }
        }
        /// <summary>
        /// Unlinks a leaf from the tree without touching _leaves or recycling the leaf. The leaf's
        /// internal parent is discarded and its sibling takes the parent's place.
        /// </summary>
        void RemoveLeaf(Node leaf)
        {
            // A lone root leaf leaves an empty tree behind.
            if ((object)leaf == (object)_root)
            {
                _root = null;
                return;
            }
            
            Node parent = leaf.Parent;
            Node grandParent = parent.Parent;
            Node sibling;
            if ((object)parent.Child1 == (object)leaf)
            {
                sibling = parent.Child2;
            }
            else
            {
                sibling = parent.Child1;
            }

            // The sibling moves up into the grandparent's slot, so the tree stays binary, with two
            // children for every internal node.
            if (grandParent != null)
            {
                if ((object)grandParent.Child1 == (object)parent)
                {
                    grandParent.Child1 = sibling;
                }
                else
                {
                    grandParent.Child2 = sibling;
                }
                sibling.Parent = grandParent;
                // The parent is internal, so recycling it does not touch _leaves.
                RecycleNode(parent);

                // Everything from the grandparent up lost a descendant, so bounds, masks and
                // heights are recomputed there.
                WalkUpAndFix(grandParent);
            }
            else
            {
                // Without a grandparent, the sibling becomes the root, and its parent link is
                // cleared.
                _root = sibling;
                sibling.Parent = null;
                RecycleNode(parent);
            }
        }
        /// <summary>
        /// Climbs from an internal node to the root. At each level it rebalances, then rebuilds
        /// height, bounds and layer mask from the two children. The node given must be internal,
        /// since its children are read.
        /// </summary>
        void WalkUpAndFix(Node node)
        {
            while (node != null)
            {
                // Balance may rotate a child into this position. Its result is the node now at
                // this level, and that node's parent is where the climb continues.
                node = Balance(node);

                Node child1 = node.Child1;
                Node child2 = node.Child2;
                
                node.Height = Math.Max(child1.Height, child2.Height) + 1;
                node.Bounds = child1.Bounds.Union(child2.Bounds);
                node.LayerMask = child1.LayerMask | child2.LayerMask;

                node = node.Parent;
            }
        }
        /// <summary>
        /// Rotates a's taller child up when the two children's heights differ by more than one, and
        /// returns the node that now heads the subtree. Leaves and nodes below height 2 are
        /// returned as they are.
        /// </summary>
        Node Balance(Node a)
        {
            if (a.IsLeaf || a.Height < 2)
            {
                return a;
            }
            
            Node b = a.Child1;
            Node c = a.Child2;
            
            // Positive means c is taller and negative means b is taller. For example, b at height
            // 0 and c at height 2 give 2, which triggers the first rotation.
            int balance = c.Height - b.Height;
            if (balance > 1)
            {
                Node f = c.Child1;
                Node g = c.Child2;
                
                // c takes a's place, and a becomes c's first child. c's old parent link, or _root,
                // is redirected to c.
                c.Child1 = a;
                c.Parent = a.Parent;
                a.Parent = c;
                if (c.Parent != null)
                {
                    if ((object)c.Parent.Child1 == (object)a)
                    {
                        c.Parent.Child1 = c;
                    }
                    else
                    {
                        c.Parent.Child2 = c;
                    }
                }
                else
                {
                    _root = c;
                }
                
                // The taller grandchild stays under c and the shorter one moves under a. In the
                // example, f at height 1 stays and g at height 0 moves: a = (b, g) has height 1,
                // and c = (a, f) has height 2.
                if (f.Height > g.Height)
                {
                    c.Child2 = f;
                    a.Child2 = g;
                    g.Parent = a;
                    // a is refreshed before c because c's bounds, height and mask are built from
                    // a's.
                    a.Bounds = b.Bounds.Union(g.Bounds);
                    c.Bounds = a.Bounds.Union(f.Bounds);
                    a.Height = 1 + Math.Max(b.Height, g.Height);
                    c.Height = 1 + Math.Max(a.Height, f.Height);
                    a.LayerMask = b.LayerMask | g.LayerMask;
                    c.LayerMask = a.LayerMask | f.LayerMask;
                }
                else
                {
                    // Here g is at least as tall as f, so g stays under c and f moves into a's
                    // second slot.
                    c.Child2 = g;
                    a.Child2 = f;
                    f.Parent = a;
                    a.Bounds = b.Bounds.Union(f.Bounds);
                    c.Bounds = a.Bounds.Union(g.Bounds);
                    a.Height = 1 + Math.Max(b.Height, f.Height);
                    c.Height = 1 + Math.Max(a.Height, g.Height);
                    a.LayerMask = b.LayerMask | f.LayerMask;
                    c.LayerMask = a.LayerMask | g.LayerMask;
                }

                return c;
            }
            
            // Mirror case: b is taller, so b is rotated up in a's place.
            if (balance < -1)
            {
                Node f = b.Child1;
                Node g = b.Child2;

                // b takes a's place with a as its first child. The grandchild that leaves b fills
                // a's first slot, which b used to occupy.
                b.Child1 = a;
                b.Parent = a.Parent;
                a.Parent = b;
                if (b.Parent != null)
                {
                    if ((object)b.Parent.Child1 == (object)a)
                    {
                        b.Parent.Child1 = b;
                    }
                    else
                    {
                        b.Parent.Child2 = b;
                    }
                }
                else
                {
                    _root = b;
                }

                // As in the first rotation, the taller grandchild stays under b and the shorter
                // one moves to a.
                if (f.Height > g.Height)
                {
                    b.Child2 = f;
                    a.Child1 = g;
                    g.Parent = a;
                    // a is rebuilt from c and the moved grandchild before b, because b's values
                    // depend on a's.
                    a.Bounds = c.Bounds.Union(g.Bounds);
                    b.Bounds = a.Bounds.Union(f.Bounds);
                    a.Height = 1 + Math.Max(c.Height, g.Height);
                    b.Height = 1 + Math.Max(a.Height, f.Height);
                    a.LayerMask = c.LayerMask | g.LayerMask;
                    b.LayerMask = a.LayerMask | f.LayerMask;
                }
                else
                {
                    b.Child2 = g;
                    a.Child1 = f;
                    f.Parent = a;
                    a.Bounds = c.Bounds.Union(f.Bounds);
                    b.Bounds = a.Bounds.Union(g.Bounds);
                    a.Height = 1 + Math.Max(c.Height, f.Height);
                    b.Height = 1 + Math.Max(a.Height, g.Height);
                    a.LayerMask = c.LayerMask | f.LayerMask;
                    b.LayerMask = a.LayerMask | g.LayerMask;
                }

                return b;
            }
            return a;
        }

        /// <summary>
        /// The layer becomes a single-bit mask, so only leaves on exactly that layer match.
        /// </summary>
        Node GetLeaf(Geo<TObj, TPos> geo) => GetLeaf(geo.Object, geo.Position, (1u << geo.Layer));
        /// <summary>
        /// Depth-first search for a leaf equal in both object and position. Subtrees whose bounds
        /// do not contain the position's bounding rect are skipped. It returns the first match, or
        /// null.
        /// </summary>
        Node GetLeaf(TObj obj, TPos pos, uint layerMask)
        {
            if (_root == null)
                return null;

            Rect boundingRect = _posTester.GetPosBoundingRect(pos);
            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                // The bounds test lets the search skip most of the tree. A subtree is entered only
                // if its bounds contain the position's rect.
                if (node.MatchesLayerMask(layerMask) && node.Bounds.Contains(boundingRect))
                {
                    if (node.IsLeaf)
                    {
                        // Clearing on early return matters because the stack is shared per thread.
                        // Leftover nodes would be popped by the next query on that thread.
                        if (node.Geo.Object.Equals(obj) && node.Geo.Position.Equals(pos))
                        {
                            stack.Clear(); // clear any other nodes in the stack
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
        /// Object-only lookup with no geometric pruning, filtered only by layer. It compares with
        /// Equals on the stored object.
        /// </summary>
        Node GetLeaf(TObj obj, uint layerMask)
        {
            if (_root == null)
                return null;
            
            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask))
                {
                    if (node.IsLeaf)
                    {
                        if (node.Geo.Object.Equals(obj))
                        {
                            stack.Clear(); // clear any other nodes in the stack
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
        /// Same pruned walk as the object-and-position lookup, matching on position alone.
        /// </summary>
        Node GetLeaf(TPos pos, uint layerMask)
        {
            if (_root == null)
                return null;

            Rect boundingRect = _posTester.GetPosBoundingRect(pos);
            Stack<Node> stack = GetStack();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.MatchesLayerMask(layerMask) && node.Bounds.Contains(boundingRect))
                {
                    if (node.IsLeaf)
                    {
                        if (node.Geo.Position.Equals(pos))
                        {
                            stack.Clear(); // clear any other nodes in the stack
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
        /// Takes a pooled node, or refills the pool when it is empty. It then picks an unused key
        /// and registers the node as a leaf in _leaves before the node is linked into the tree.
        /// </summary>
        Node AllocateNode(Geo<TObj, TPos> geo, out int key)
        {
            Node node;
            if (_recycledNodes.Count > 0)
                node = _recycledNodes.Pop();
            else
            {
                AddRecycledNodes(INIT_NODES - 1);// -1 because the call below allocates 1 node
                node = new Node();
            }

            // Skips keys that are still in use. In the default unchecked context, incrementing
            // past int.MaxValue wraps to int.MinValue, and this loop then steps over keys that are
            // still held.
            do
            {
                key = _nextKey++;
            } while (_leaves.ContainsKey(key));

            // Set fills in the Geo, the key, the inflated bounds, the layer bit and height 0.
            node.Set(geo, key, _posTester);
            _leaves.Add(key, node);

            return node;
        }
        /// <summary>
        /// Builds an internal node over two existing nodes and sets their Parent to it. The node's
        /// own Parent is left for the caller to set.
        /// </summary>
        Node AllocateNode(Node child1, Node child2)
        {
            Node node;
            if (_recycledNodes.Count > 0)
                node = _recycledNodes.Pop();
            else
            {
                AddRecycledNodes(INIT_NODES - 1);// -1 because the call below allocates 1 node
                node = new Node();
            }
            
            node.Set(child1, child2);
            return node;
        }
        /// <summary>
        /// Drops a leaf's key from the map, then clears the links and Geo and returns the node to
        /// the pool. An internal node just returns to the pool.
        /// </summary>
        void RecycleNode(Node node)
        {
            if (node.IsLeaf)
                _leaves.Remove(node.Key);

            node.Clear();
            _recycledNodes.Push(node);
        }
        /// <summary>
        /// Creates fresh nodes straight into the pool.
        /// </summary>
        void AddRecycledNodes(int count)
        {
            for (int i = 0; i < count; i++)
            {
                _recycledNodes.Push(new Node());
            }
        }

        /// <summary>
        /// Each thread gets its own stack, shared by every tree of this generic type on that
        /// thread. The loops therefore need no locks, but each must leave the stack empty.
        /// </summary>
        [ThreadStatic]
        private static Stack<Node> _threadStack;
        /// <summary>
        /// Creates the thread's stack on first use.
        /// </summary>
        static Stack<Node> GetStack()
        {
            var stack = _threadStack;
            if (stack == null)
                stack = _threadStack = new Stack<Node>();

            return stack;
        }
        /// <summary>
        /// Inflates the position's bounding rect by half its smaller side. A 10 by 4 rect gets
        /// Inflate(2, 2), while a zero-width position gets no padding at all.
        /// </summary>
        static Rect GetLeafBounds(TPos pos, IShapeTester<IShape, TPos> posTester)
        {
            Rect bounds = posTester.GetPosBoundingRect(pos);
            float smallerSide = Math.Min(bounds.Width, bounds.Height);
            float side = smallerSide * LEAF_BOUNDS_INCREASE_FACTOR;
            return bounds.Inflate(side, side);
        }

        /// <summary>
        /// A tree node that acts either as a leaf, holding a Geo and key with no children, or as an
        /// internal node with exactly two children and no Geo of its own. IsLeaf tells which.
        /// </summary>
        class Node
        {
            /// <summary>
            /// Null on leaves. On internal nodes both are always set.
            /// </summary>
            public Node Child1;
            public Node Child2;
            /// <summary>
            /// Null only for the root and for pooled nodes.
            /// </summary>
            public Node Parent;
            public Geo<TObj, TPos> Geo;
            /// <summary>
            /// Meaningful only on leaves. It mirrors the node's entry in _leaves.
            /// </summary>
            public int Key;
            public bool IsLeaf;
            /// <summary>
            /// A leaf holds its inflated position rect. An internal node holds the union of its
            /// children's bounds.
            /// </summary>
            public Rect Bounds;
            /// <summary>
            /// A leaf holds one bit for its layer. An internal node holds the OR of its children's
            /// masks.
            /// </summary>
            public uint LayerMask;
            /// <summary>
            /// Leaves are 0, and an internal node is one more than its taller child.
            /// </summary>
            public int Height;

            /// <summary>
            /// Resets only the links and the Geo. IsLeaf, Key, Bounds, LayerMask and Height stay
            /// stale until the next Set overwrites them.
            /// </summary>
            public void Clear()
            {
                Child1 = null;
                Child2 = null;
                Parent = null;
                Geo = default(Geo<TObj, TPos>);
            }
            /// <summary>
            /// Turns the node into a leaf for geo, computing inflated bounds from the position
            /// tester.
            /// </summary>
            public void Set(Geo<TObj, TPos> geo, int key, IShapeTester<IShape, TPos> posTester)
            {
                Geo = geo;
                Key = key;

                IsLeaf = true;
                Bounds = GetLeafBounds(geo.Position, posTester);
                // Layer 3 gives mask 8. The shift count on a uint uses only its low five bits, so
                // layers 0 and 32 give the same bit.
                LayerMask = (uint)1 << geo.Layer;
                Height = 0;
            }
            /// <summary>
            /// Turns the node into an internal node whose bounds, mask and height come from the two
            /// children.
            /// </summary>
            public void Set(Node child1, Node child2)
            {
                Child1 = child1;
                Child2 = child2;

                IsLeaf = false;
                Bounds = child1.Bounds.Union(child2.Bounds);
                LayerMask = child1.LayerMask | child2.LayerMask;
                Height = Math.Max(child1.Height, child2.Height) + 1;

                // Children are re-parented here, but this node's own Parent is not set.
                child1.Parent = this;
                child2.Parent = this;
            }

            /// <summary>
            /// True when any layer bit is shared. A node mask of 5 (layers 0 and 2) against a query
            /// mask of 2 gives 0, so the node is skipped.
            /// </summary>
            public bool MatchesLayerMask(uint layerMask) => ((LayerMask & layerMask) != 0);

            /// <summary>
            /// Recursive iterator: each item passes back through one iterator per tree level.
            /// Child1's items come before Child2's.
            /// </summary>
            public IEnumerable<Geo<TObj, TPos>> GetAllGeos(uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (IsLeaf)
                        yield return Geo;
                    else
                    {
                        foreach (var geo in Child1.GetAllGeos(layerMask))
                            yield return geo;
                        foreach (var geo in Child2.GetAllGeos(layerMask))
                            yield return geo;
                    }
                }
            }
            /// <summary>
            /// Same recursive walk as GetAllGeos, yielding objects.
            /// </summary>
            public IEnumerable<TObj> GetAllObjects(uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (IsLeaf)
                        yield return Geo.Object;
                    else
                    {
                        foreach (var obj in Child1.GetAllObjects(layerMask))
                            yield return obj;
                        foreach (var obj in Child2.GetAllObjects(layerMask))
                            yield return obj;
                    }
                }
            }
            /// <summary>
            /// Same recursive walk, yielding positions.
            /// </summary>
            public IEnumerable<TPos> GetAllPositions(uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (IsLeaf)
                        yield return Geo.Position;
                    else
                    {
                        foreach (var pos in Child1.GetAllPositions(layerMask))
                            yield return pos;
                        foreach (var pos in Child2.GetAllPositions(layerMask))
                            yield return pos;
                    }
                }
            }
            /// <summary>
            /// Same recursive walk, yielding keys. The within and intersect iterators use it for
            /// subtrees that lie fully inside the search.
            /// </summary>
            public IEnumerable<int> GetAllKeys(uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (IsLeaf)
                        yield return Key;
                    else
                    {
                        foreach (var key in Child1.GetAllKeys(layerMask))
                            yield return key;
                        foreach (var key in Child2.GetAllKeys(layerMask))
                            yield return key;
                    }
                }
            }

            /// <summary>
            /// Recursive form of FindAt. It enters a node only when the node's bounds contain the
            /// search, then tests equality on each leaf's position.
            /// </summary>
            public IEnumerable<Geo<TObj, TPos>> FindAt(
                IShape search,
                IShapeTester<IShape, TPos> posTester,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        if (posTester.SearchEqualsPos(search, Geo.Position))
                            yield return Geo;
                    }
                    else
                    {
                        foreach (var geo in Child1.FindAt(search, posTester, boundsTester, layerMask))
                            yield return geo;
                        foreach (var geo in Child2.FindAt(search, posTester, boundsTester, layerMask))
                            yield return geo;
                    }
                }
            }
            /// <summary>
            /// Keyed form of the recursive FindAt.
            /// </summary>
            public IEnumerable<int> FindKeysAt(
                IShape search,
                IShapeTester<IShape, TPos> posTester,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        if (posTester.SearchEqualsPos(search, Geo.Position))
                            yield return Key;
                    }
                    else
                    {
                        foreach (var key in Child1.FindKeysAt(search, posTester, boundsTester, layerMask))
                            yield return key;
                        foreach (var key in Child2.FindKeysAt(search, posTester, boundsTester, layerMask))
                            yield return key;
                    }
                }
            }

            /// <summary>
            /// Recursive FindWithin. A subtree fully inside the search is yielded whole through
            /// GetAllGeos, a straddling subtree is explored, and anything else is dropped.
            /// </summary>
            public IEnumerable<Geo<TObj, TPos>> FindWithin(
                IShape search,
                IShapeTester<IShape, TPos> posTester,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))
                    {
                        foreach (var geo in GetAllGeos(layerMask))
                            yield return geo;
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                        {
                            // A straddling leaf needs the exact position test.
                            if (posTester.SearchContainsPos(search, Geo.Position))
                                yield return Geo;
                        }
                        else
                        {
                            foreach (var geo in Child1.FindWithin(search, posTester, boundsTester, layerMask))
                                yield return geo;
                            foreach (var geo in Child2.FindWithin(search, posTester, boundsTester, layerMask))
                                yield return geo;
                        }
                    }
                }
            }
            /// <summary>
            /// Keyed recursive FindWithin, which uses GetAllKeys for subtrees fully inside the
            /// search.
            /// </summary>
            public IEnumerable<int> FindKeysWithin(
                IShape search,
                IShapeTester<IShape, TPos> posTester,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))
                    {
                        foreach (var key in GetAllKeys(layerMask))
                            yield return key;
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                        {
                            if (posTester.SearchContainsPos(search, Geo.Position))
                                yield return Key;
                        }
                        else
                        {
                            foreach (var key in Child1.FindKeysWithin(search, posTester, boundsTester, layerMask))
                                yield return key;
                            foreach (var key in Child2.FindKeysWithin(search, posTester, boundsTester, layerMask))
                                yield return key;
                        }
                    }
                }
            }

            /// <summary>
            /// Recursive FindContains. Only nodes whose bounds contain the search are entered, and
            /// a leaf is yielded when its position contains the search.
            /// </summary>
            public IEnumerable<Geo<TObj, TPos>> FindContains(
                IShape search,
                IShapeTester<IShape, TPos> posTester,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        if (posTester.PosContainsSearch(Geo.Position, search))
                            yield return Geo;
                    }
                    else
                    {
                        foreach (var geo in Child1.FindContains(search, posTester, boundsTester, layerMask))
                            yield return geo;
                        foreach (var geo in Child2.FindContains(search, posTester, boundsTester, layerMask))
                            yield return geo;
                    }
                }
            }
            /// <summary>
            /// Keyed form of the recursive FindContains.
            /// </summary>
            public IEnumerable<int> FindKeysContains(
                IShape search,
                IShapeTester<IShape, TPos> posTester,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        if (posTester.PosContainsSearch(Geo.Position, search))
                            yield return Key;
                    }
                    else
                    {
                        foreach (var key in Child1.FindKeysContains(search, posTester, boundsTester, layerMask))
                            yield return key;
                        foreach (var key in Child2.FindKeysContains(search, posTester, boundsTester, layerMask))
                            yield return key;
                    }
                }
            }

            /// <summary>
            /// Recursive FindIntersectsWith. It has the same inside, straddling and outside split
            /// as FindWithin, but straddling leaves are kept when their position intersects the
            /// search.
            /// </summary>
            public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(
                IShape search,
                IShapeTester<IShape, TPos> posTester,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))
                    {
                        foreach (var geo in GetAllGeos(layerMask))
                            yield return geo;
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                        {
                            if (posTester.SearchIntersectsWithPos(search, Geo.Position))
                                yield return Geo;
                        }
                        else
                        {
                            foreach (var geo in Child1.FindIntersectsWith(search, posTester, boundsTester, layerMask))
                                yield return geo;
                            foreach (var geo in Child2.FindIntersectsWith(search, posTester, boundsTester, layerMask))
                                yield return geo;
                        }
                    }
                }
            }
            /// <summary>
            /// Keyed form of the recursive FindIntersectsWith.
            /// </summary>
            public IEnumerable<int> FindKeysIntersectsWith(
                IShape search,
                IShapeTester<IShape, TPos> posTester,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))
                    {
                        foreach (var key in GetAllKeys(layerMask))
                            yield return key;
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                        {
                            if (posTester.SearchIntersectsWithPos(search, Geo.Position))
                                yield return Key;
                        }
                        else
                        {
                            foreach (var key in Child1.FindKeysIntersectsWith(search, posTester, boundsTester, layerMask))
                                yield return key;
                            foreach (var key in Child2.FindKeysIntersectsWith(search, posTester, boundsTester, layerMask))
                                yield return key;
                        }
                    }
                }
            }

            /// <summary>
            /// Yields every leaf whose inflated bounds contain the search, without a position test.
            /// </summary>
            public IEnumerable<Geo<TObj, TPos>> FindAtApproximate(
                IShape search,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                        yield return Geo;
                    else
                    {
                        foreach (var geo in Child1.FindAtApproximate(search, boundsTester, layerMask))
                            yield return geo;
                        foreach (var geo in Child2.FindAtApproximate(search, boundsTester, layerMask))
                            yield return geo;
                    }
                }
            }
            /// <summary>
            /// Keyed form of FindAtApproximate.
            /// </summary>
            public IEnumerable<int> FindKeysAtApproximate(
                IShape search,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                        yield return Key;
                    else
                    {
                        foreach (var key in Child1.FindKeysAtApproximate(search, boundsTester, layerMask))
                            yield return key;
                        foreach (var key in Child2.FindKeysAtApproximate(search, boundsTester, layerMask))
                            yield return key;
                    }
                }
            }

            /// <summary>
            /// A subtree fully inside the search is yielded whole. A straddling node is opened only
            /// if it is internal, so straddling leaves are never yielded.
            /// </summary>
            public IEnumerable<Geo<TObj, TPos>> FindWithinApproximate(
                IShape search,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))
                    {
                        foreach (var geo in GetAllGeos(layerMask))
                            yield return geo;
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds) && IsLeaf == false)
                    {
                        foreach (var geo in Child1.FindWithinApproximate(search, boundsTester, layerMask))
                            yield return geo;
                        foreach (var geo in Child2.FindWithinApproximate(search, boundsTester, layerMask))
                            yield return geo;
                    }
                }
            }
            /// <summary>
            /// Keyed form of FindWithinApproximate, with the same rule for straddling leaves.
            /// </summary>
            public IEnumerable<int> FindKeysWithinApproximate(
                IShape search,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))
                    {
                        foreach (var key in GetAllKeys(layerMask))
                            yield return key;
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds) && IsLeaf == false)
                    {
                        foreach (var key in Child1.FindKeysWithinApproximate(search, boundsTester, layerMask))
                            yield return key;
                        foreach (var key in Child2.FindKeysWithinApproximate(search, boundsTester, layerMask))
                            yield return key;
                    }
                }
            }

            /// <summary>
            /// The same test as FindAtApproximate. Any leaf whose bounds contain the search is
            /// yielded.
            /// </summary>
            public IEnumerable<Geo<TObj, TPos>> FindContainsApproximate(
                IShape search,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                        yield return Geo;
                    else
                    {
                        foreach (var geo in Child1.FindContainsApproximate(search, boundsTester, layerMask))
                            yield return geo;
                        foreach (var geo in Child2.FindContainsApproximate(search, boundsTester, layerMask))
                            yield return geo;
                    }
                }
            }
            /// <summary>
            /// Keyed form of FindContainsApproximate.
            /// </summary>
            public IEnumerable<int> FindKeysContainsApproximate(
                IShape search,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                        yield return Key;
                    else
                    {
                        foreach (var key in Child1.FindKeysContainsApproximate(search, boundsTester, layerMask))
                            yield return key;
                        foreach (var key in Child2.FindKeysContainsApproximate(search, boundsTester, layerMask))
                            yield return key;
                    }
                }
            }

            /// <summary>
            /// Yields every leaf whose inflated bounds touch the search: wholly through GetAllGeos
            /// when the subtree lies inside it, or leaf by leaf when the bounds straddle its edge.
            /// </summary>
            public IEnumerable<Geo<TObj, TPos>> FindIntersectsWithApproximate(
                IShape search,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))
                    {
                        foreach (var geo in GetAllGeos(layerMask))
                            yield return geo;
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                            yield return Geo;
                        else
                        {
                            foreach (var geo in Child1.FindIntersectsWithApproximate(search, boundsTester, layerMask))
                                yield return geo;
                            foreach (var geo in Child2.FindIntersectsWithApproximate(search, boundsTester, layerMask))
                                yield return geo;
                        }
                    }
                }
            }
            /// <summary>
            /// Keyed form of FindIntersectsWithApproximate. Straddling leaves are yielded on bounds
            /// overlap alone.
            /// </summary>
            public IEnumerable<int> FindKeysIntersectsWithApproximate(
                IShape search,
                IShapeTester<IShape, Rect> boundsTester,
                uint layerMask
            )
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))
                    {
                        foreach (var key in GetAllKeys(layerMask))
                            yield return key;
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                            yield return Key;
                        else
                        {
                            foreach (var key in Child1.FindKeysIntersectsWithApproximate(search, boundsTester, layerMask))
                                yield return key;
                            foreach (var key in Child2.FindKeysIntersectsWithApproximate(search, boundsTester, layerMask))
                                yield return key;
                        }
                    }
                }
            }
        }
    }
}
