using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

using Halfling.Collections;
using Halfling.Pooling;

namespace Halfling.Geometry.Containers.Dim2
{
    /// <summary>
    /// A spatial associative container for geometric objects.
    /// </summary>
    /// <typeparam name="TObj">The type of the object referenced by the associated position.</typeparam>
    /// <typeparam name="TPos">The type of position.</typeparam>
    public class GeoTree<TObj, TPos> : CollectionBase<Geo<TObj, TPos>>
        where TPos : IBounded2DShape
    {
        #region Fields
        /// <summary>
        /// A node of the tree.
        /// </summary>
        private class Node
        {
            /// <summary>
            /// Left node.
            /// </summary>
            public Node Child1 { get; set; }
            /// <summary>
            /// Right node.
            /// </summary>
            public Node Child2 { get; set; }
            /// <summary>
            /// The parent node in the tree.
            /// </summary>
            public Node Parent { get; set; }
            /// <summary>
            /// Whether the node is a leaf (i.e. has data) or not (i.e. has 2 children).
            /// </summary>
            public bool IsLeaf { get; set; }
            /// <summary>
            /// The key associated with the Geo object.
            /// </summary>
            public int Key { get; set; }
            /// <summary>
            /// The AABB for all leaves below this node.
            /// </summary>
            public Rect Bounds { get; set; }
            /// <summary>
            /// The bitmask describing all applicable layer flags below this node.
            /// </summary>
            public uint LayerMask { get; set; }
            /// <summary>
            /// The maximum distance from this node to all of the terminal leaf nodes.
            /// </summary>
            /// <remarks>
            /// Detects how unbalanced the tree is in order to apply balancing rotations.
            /// </remarks>
            public int Height { get; set; }
            /// <summary>
            /// The geometric position and associated object.
            /// </summary>
            public Geo<TObj, TPos> Geo;

            /// <summary>
            /// Clears all data associated with this node. Used when recycling nodes.
            /// </summary>
            public void Clear()
            {
                Child1 = Child2 = Parent = null;
                Geo = default;
            }
            /// <summary>
            /// Sets this node as a leaf node.
            /// </summary>
            /// <param name="geo">The Geo object primitive.</param>
            /// <param name="key">The unique key to this node.</param>
            /// <param name="posTester">Shape tester for AABB generation.</param>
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
            /// Sets this node as an internal node and links the children.
            /// </summary>
            /// <param name="child1">The left child.</param>
            /// <param name="child2">The right child.</param>
            public void Set(Node child1, Node child2)
            {
                Child1 = child1;
                Child2 = child2;
                IsLeaf = false;
                Bounds = Rect.BoundRects(child1.Bounds, child2.Bounds);
                LayerMask = child1.LayerMask | child2.LayerMask;
                Height = Mathx.Max(child1.Height, child2.Height) + 1;
                child1.Parent = this;
                child2.Parent = this;
            }
            /// <summary>
            /// Whether this node matches the given layer mask.
            /// </summary>
            /// <param name="layerMask">The layer mask to match.</param>
            /// <returns>true if this node matches the given layer mask; otherwise false.</returns>
            public bool MatchesLayerMask(uint layerMask) => (LayerMask & layerMask) != 0;

            public IEnumerable<Geo<TObj, TPos>> GetAllGeos(uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (IsLeaf)
                    {
                        yield return Geo;
                    }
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
            public IEnumerable<TObj> GetAllObjects(uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (IsLeaf)
                    {
                        yield return Geo.Object;
                    }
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
            public IEnumerable<TPos> GetAllPositions(uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (IsLeaf)
                    {
                        yield return Geo.Position;
                    }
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
            public IEnumerable<int> GetAllKeys(uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (IsLeaf)
                    {
                        yield return Key;
                    }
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

            public IEnumerable<Geo<TObj, TPos>> FindAt(I2DShape search,
                IShapeTester<I2DShape, TPos> posTester, IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        if (posTester.SearchEqualsPos(search, Geo.Position))
                        {
                            yield return Geo;
                        }
                    }
                    else
                    {
                        foreach (var geo in Child1.FindAt(search, posTester, boundsTester, layerMask))
                        {
                            yield return geo;
                        }
                        foreach (var geo in Child2.FindAt(search, posTester, boundsTester, layerMask))
                        {
                            yield return geo;
                        }
                    }
                }
            }
            public IEnumerable<int> FindKeysAt(I2DShape search,
                IShapeTester<I2DShape, TPos> posTester, IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        if (posTester.SearchEqualsPos(search, Geo.Position))
                        {
                            yield return Key;
                        }
                    }
                    else
                    {
                        foreach (var key in Child1.FindKeysAt(search, posTester, boundsTester, layerMask))
                        {
                            yield return key;
                        }
                        foreach (var key in Child2.FindKeysAt(search, posTester, boundsTester, layerMask))
                        {
                            yield return key;
                        }
                    }
                }
            }
            public IEnumerable<Geo<TObj, TPos>> FindWithin(I2DShape search,
                IShapeTester<I2DShape, TPos> posTester, IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))//node AABB is entirely within search
                    {
                        foreach (var geo in GetAllGeos(layerMask))
                        {
                            yield return geo;
                        }
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                        {
                            if (posTester.SearchContainsPos(search, Geo.Position))
                            {
                                yield return Geo;
                            }
                        }
                        else
                        {
                            foreach (var geo in Child1.FindWithin(search, posTester, boundsTester, layerMask))
                            {
                                yield return geo;
                            }
                            foreach (var geo in Child2.FindWithin(search, posTester, boundsTester, layerMask))
                            {
                                yield return geo;
                            }
                        }
                    }
                }
            }
            public IEnumerable<int> FindKeysWithin(I2DShape search,
                IShapeTester<I2DShape, TPos> posTester, IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))//node AABB is entirely within search
                    {
                        foreach (var key in GetAllKeys(layerMask))
                        {
                            yield return key;
                        }
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                        {
                            if (posTester.SearchContainsPos(search, Geo.Position))
                            {
                                yield return Key;
                            }
                        }
                        else
                        {
                            foreach (var key in Child1.FindKeysWithin(search, posTester, boundsTester, layerMask))
                            {
                                yield return key;
                            }
                            foreach (var key in Child2.FindKeysWithin(search, posTester, boundsTester, layerMask))
                            {
                                yield return key;
                            }
                        }
                    }
                }
            }
            public IEnumerable<Geo<TObj, TPos>> FindContains(I2DShape search,
                IShapeTester<I2DShape, TPos> posTester, IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        if (posTester.PosContainsSearch(Geo.Position, search))
                        {
                            yield return Geo;
                        }
                    }
                    else
                    {
                        foreach (var geo in Child1.FindContains(search, posTester, boundsTester, layerMask))
                        {
                            yield return geo;
                        }
                        foreach (var geo in Child2.FindContains(search, posTester, boundsTester, layerMask))
                        {
                            yield return geo;
                        }
                    }
                }
            }
            public IEnumerable<int> FindKeysContains(I2DShape search,
                IShapeTester<I2DShape, TPos> posTester, IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        if (posTester.PosContainsSearch(Geo.Position, search))
                        {
                            yield return Key;
                        }
                    }
                    else
                    {
                        foreach (var key in Child1.FindKeysContains(search, posTester, boundsTester, layerMask))
                        {
                            yield return key;
                        }
                        foreach (var key in Child2.FindKeysContains(search, posTester, boundsTester, layerMask))
                        {
                            yield return key;
                        }
                    }
                }
            }
            public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(I2DShape search,
                IShapeTester<I2DShape, TPos> posTester, IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))//node AABB is entirely within search
                    {
                        foreach (var geo in GetAllGeos(layerMask))
                        {
                            yield return geo;
                        }
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                        {
                            if (posTester.SearchIntersectsWithPos(search, Geo.Position))
                            {
                                yield return Geo;
                            }
                        }
                        else
                        {
                            foreach (var geo in Child1.FindIntersectsWith(search, posTester, boundsTester, layerMask))
                            {
                                yield return geo;
                            }
                            foreach (var geo in Child2.FindIntersectsWith(search, posTester, boundsTester, layerMask))
                            {
                                yield return geo;
                            }
                        }
                    }
                }
            }
            public IEnumerable<int> FindKeysIntersectsWith(I2DShape search,
                IShapeTester<I2DShape, TPos> posTester, IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))//node AABB is entirely within search
                    {
                        foreach (var key in GetAllKeys(layerMask))
                        {
                            yield return key;
                        }
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                        {
                            if (posTester.SearchIntersectsWithPos(search, Geo.Position))
                            {
                                yield return Key;
                            }
                        }
                        else
                        {
                            foreach (var key in Child1.FindKeysIntersectsWith(search, posTester, boundsTester, layerMask))
                            {
                                yield return key;
                            }
                            foreach (var key in Child2.FindKeysIntersectsWith(search, posTester, boundsTester, layerMask))
                            {
                                yield return key;
                            }
                        }
                    }
                }
            }

            public IEnumerable<Geo<TObj, TPos>> FindAtApproximate(I2DShape search,
                IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        yield return Geo;
                    }
                    else
                    {
                        foreach (var geo in Child1.FindAtApproximate(search, boundsTester, layerMask))
                        {
                            yield return geo;
                        }
                        foreach (var geo in Child2.FindAtApproximate(search, boundsTester, layerMask))
                        {
                            yield return geo;
                        }
                    }
                }
            }
            public IEnumerable<int> FindKeysAtApproximate(I2DShape search,
                IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        yield return Key;
                    }
                    else
                    {
                        foreach (var key in Child1.FindKeysAtApproximate(search, boundsTester, layerMask))
                        {
                            yield return key;
                        }
                        foreach (var key in Child2.FindKeysAtApproximate(search, boundsTester, layerMask))
                        {
                            yield return key;
                        }
                    }
                }
            }
            public IEnumerable<Geo<TObj, TPos>> FindWithinApproximate(I2DShape search,
                IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))//node AABB is entirely within search
                    {
                        foreach (var geo in GetAllGeos(layerMask))
                        {
                            yield return geo;
                        }
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds) && !IsLeaf)
                    {
                        foreach (var geo in Child1.FindWithinApproximate(search, boundsTester, layerMask))
                        {
                            yield return geo;
                        }
                        foreach (var geo in Child2.FindWithinApproximate(search, boundsTester, layerMask))
                        {
                            yield return geo;
                        }
                    }
                }
            }
            public IEnumerable<int> FindKeysWithinApproximate(I2DShape search,
                IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))//node AABB is entirely within search
                    {
                        foreach (var key in GetAllKeys(layerMask))
                        {
                            yield return key;
                        }
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds) && !IsLeaf)
                    {
                        foreach (var key in Child1.FindKeysWithinApproximate(search, boundsTester, layerMask))
                        {
                            yield return key;
                        }
                        foreach (var key in Child2.FindKeysWithinApproximate(search, boundsTester, layerMask))
                        {
                            yield return key;
                        }
                    }
                }
            }
            public IEnumerable<Geo<TObj, TPos>> FindContainsApproximate(I2DShape search,
                IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        yield return Geo;
                    }
                    else
                    {
                        foreach (var geo in Child1.FindContainsApproximate(search, boundsTester, layerMask))
                        {
                            yield return geo;
                        }
                        foreach (var geo in Child2.FindContainsApproximate(search, boundsTester, layerMask))
                        {
                            yield return geo;
                        }
                    }
                }
            }
            public IEnumerable<int> FindKeysContainsApproximate(I2DShape search,
                IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask) && boundsTester.PosContainsSearch(Bounds, search))
                {
                    if (IsLeaf)
                    {
                        yield return Key;
                    }
                    else
                    {
                        foreach (var key in Child1.FindKeysContainsApproximate(search, boundsTester, layerMask))
                        {
                            yield return key;
                        }
                        foreach (var key in Child2.FindKeysContainsApproximate(search, boundsTester, layerMask))
                        {
                            yield return key;
                        }
                    }
                }
            }
            public IEnumerable<Geo<TObj, TPos>> FindIntersectsWithApproximate(I2DShape search,
                IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))//node AABB is entirely within search
                    {
                        foreach (var geo in GetAllGeos(layerMask))
                        {
                            yield return geo;
                        }
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                        {
                            yield return Geo;
                        }
                        else
                        {
                            foreach (var geo in Child1.FindIntersectsWithApproximate(search, boundsTester, layerMask))
                            {
                                yield return geo;
                            }
                            foreach (var geo in Child2.FindIntersectsWithApproximate(search, boundsTester, layerMask))
                            {
                                yield return geo;
                            }
                        }
                    }
                }
            }
            public IEnumerable<int> FindKeysIntersectsWithApproximate(I2DShape search,
                IShapeTester<I2DShape, Rect> boundsTester, uint layerMask)
            {
                if (MatchesLayerMask(layerMask))
                {
                    if (boundsTester.SearchContainsPos(search, Bounds))//node AABB is entirely within search
                    {
                        foreach (var key in GetAllKeys(layerMask))
                        {
                            yield return key;
                        }
                    }
                    else if (boundsTester.SearchIntersectsWithPos(search, Bounds))
                    {
                        if (IsLeaf)
                        {
                            yield return Key;
                        }
                        else
                        {
                            foreach (var key in Child1.FindKeysIntersectsWithApproximate(search, boundsTester, layerMask))
                            {
                                yield return key;
                            }
                            foreach (var key in Child2.FindKeysIntersectsWithApproximate(search, boundsTester, layerMask))
                            {
                                yield return key;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region DynamicTree
        #region Lifetime
        /// <summary>
        /// Creates a new, empty GeoTree.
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
        /// Creates a new GeoTree with contents GeoPrims added to it.
        /// </summary>
        /// <param name="collection">The collection of GeoPrims to initialize the tree with.</param>
        public GeoTree(IEnumerable<Geo<TObj, TPos>> collection)
        {
            _leaves = new Dictionary<int, Node>();
            _nextKey = int.MinValue;
            _recycledNodes = new Stack<Node>();
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            _posTester = ShapeTester<IShape, TPos>.Default;
            _boundsTester = ShapeRectTester<I2DShape>.Default;
            AddRecycledNodes(INIT_NODES);
            AddRange(collection);
        }
        /// <summary>
        /// Creates a new, empty GeoTree with a callback for detecting specific position intersections.
        /// </summary>
        /// <param name="positionTester">The callback to detect if a position intersects with a search value.</param>
        public GeoTree(IShapeTester<I2DShape, TPos> positionTester)
        {
            _leaves = new Dictionary<int, Node>();
            _nextKey = int.MinValue;
            _recycledNodes = new Stack<Node>();
            if (positionTester == null)
            {
                throw new ArgumentNullException("positionTester");
            }
            _posTester = positionTester;
            _boundsTester = ShapeRectTester<I2DShape>.Default;
            AddRecycledNodes(INIT_NODES);
        }
        /// <summary>
        /// Creates a new GeoTree with contents GeoPrims added to it, and a callback for detecting
        /// specific position intersections.
        /// </summary>
        /// <param name="collection">The collection of GeoPrims to initialize the tree with.</param>
        /// <param name="positionTester">The callback to detect if a position intersects with a search value.</param>
        public GeoTree(IEnumerable<Geo<TObj, TPos>> collection, IShapeTester<I2DShape, TPos> positionTester)
        {
            _leaves = new Dictionary<int, Node>();
            _nextKey = int.MinValue;
            _recycledNodes = new Stack<Node>();
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            if (positionTester == null)
            {
                throw new ArgumentNullException("positionTester");
            }
            _posTester = positionTester;
            _boundsTester = ShapeRectTester<I2DShape>.Default;
            AddRecycledNodes(INIT_NODES);
            AddRange(collection);
        }
        /// <summary>
        /// Creates a new, empty GeoTree with a callback for detecting specific position intersections
        /// and another for bounding box intersections.
        /// </summary>
        /// <param name="positionTester">The callback to detect if a position intersects with a search value.</param>
        /// <param name="boundsTester">
        /// The callback to detect if bounds intersect with a search value.
        /// Used for internal node traversal.
        /// </param>
        public GeoTree(IShapeTester<I2DShape, TPos> positionTester, IShapeTester<I2DShape, Rect> boundsTester)
        {
            _leaves = new Dictionary<int, Node>();
            _nextKey = int.MinValue;
            _recycledNodes = new Stack<Node>();
            if (positionTester == null)
            {
                throw new ArgumentNullException("positionTester");
            }
            if (boundsTester == null)
            {
                throw new ArgumentNullException("boundsTester");
            }
            _posTester = positionTester;
            _boundsTester = boundsTester;
            AddRecycledNodes(INIT_NODES);
        }
        /// <summary>
        /// Creates a new GeoTree with contents GeoPrims added to it, and a callback for detecting
        /// specific position intersections, and another for bounding box intersections.
        /// </summary>
        /// <param name="collection">The collection of GeoPrims to initialize the tree with.</param>
        /// <param name="positionTester">The callback to detect if a position intersects with a search value.</param>
        /// <param name="boundsTester">
        /// The callback to detect if bounds intersect with a search value.
        /// Used for internal node traversal.
        /// </param>
        public GeoTree(IEnumerable<Geo<TObj, TPos>> collection,
            IShapeTester<I2DShape, TPos> positionTester, IShapeTester<I2DShape, Rect> boundsTester)
        {
            _leaves = new Dictionary<int, Node>();
            _nextKey = int.MinValue;
            _recycledNodes = new Stack<Node>();
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            if (positionTester == null)
            {
                throw new ArgumentNullException("positionTester");
            }
            if (boundsTester == null)
            {
                throw new ArgumentNullException("boundsTester");
            }
            _posTester = positionTester;
            _boundsTester = boundsTester;
            AddRecycledNodes(INIT_NODES);
            AddRange(collection);
        }
        #endregion

        #region Public modification
        /// <summary>
        /// Adds the given Geo object to the GeoTree.
        /// </summary>
        /// <param name="geo">The Geo object to add to the tree.</param>
        public override void Add(Geo<TObj, TPos> geo)
        {
            AddGetKey(geo);
        }
        /// <summary>
        /// Adds the given object at the given position to the GeoTree.
        /// </summary>
        /// <param name="obj">The object to add to the tree.</param>
        /// <param name="pos">
        /// The position to associate with the object. Used for determining the proper node insertion.
        /// </param>
        /// <param name="layer">The render layer of the object, between 0 and 31 inclusive. Default = 0.</param>
        public void Add(TObj obj, TPos pos, int layer = 0)
        {
            AddGetKey(new Geo<TObj, TPos>(obj, pos, layer));
        }
        /// <summary>
        /// Adds the given Geo object to the GeoTree and returns the associated key.
        /// </summary>
        /// <param name="geo">The Geo object to add to the tree.</param>
        /// <returns>The associated key of the Geo object.</returns>
        public int AddGetKey(Geo<TObj, TPos> geo)
        {
            var leaf = AllocateNode(geo, out int key);
            AddLeaf(leaf);
            return key;
        }
        /// <summary>
        /// Adds the given object at the given position to the GeoTree and returns the associated key.
        /// </summary>
        /// <param name="obj">The object to add to the tree.</param>
        /// <param name="pos">
        /// The position to associate with the object. Used for determining the proper node insertion.
        /// </param>
        /// <param name="layer">The render layer of the object, between 0 and 31 inclusive. Default = 0.</param>
        /// <returns>The associated key of the Geo object.</returns>
        public int AddGetKey(TObj obj, TPos pos, int layer = 0)
        {
            return AddGetKey(new Geo<TObj, TPos>(obj, pos, layer));
        }
        /// <summary>
        /// Moves the Geo object associated with the given key from its current position to the new
        /// one specified, along with an optional new layer. Returns false if key not found.
        /// </summary>
        /// <param name="key">The associated Geo object key.</param>
        /// <param name="newPos">The new position of the Geo object.</param>
        /// <param name="newLayer">The new render layer of the Geo object; null for no change.</param>
        /// <returns>
        /// true if the associated object was found and not something else; otherwise false.
        /// </returns>
        public bool Move(int key, TPos newPos, int? newLayer = null)
        {
            if (_leaves.TryGetValue(key, out var leaf))
            {
                MoveLeaf(leaf, newPos, newLayer);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Moves the objects associated with the geo value from its current position to the new
        /// one specified, along with an optional new layer. Returns false if geo not found.
        /// </summary>
        /// <param name="geo">The objects to move.</param>
        /// <param name="newPos">The new position of the Geo object(s).</param>
        /// <param name="newLayer">The new render layer of the Geo object(s); null for no change.</param>
        /// <returns>
        /// true if the associated object and position was found and not something else; otherwise false.
        /// </returns>
        public bool Move(Geo<TObj, TPos> geo, TPos newPos, int? newLayer = null)
        {
            var leaf = GetLeaf(geo);
            if (leaf != null)
            {
                MoveLeaf(leaf, newPos, newLayer);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Moves the given object and current position to the new position and associated layer.
        /// Returns false if the object and position weren't found.
        /// </summary>
        /// <param name="obj">The object to find.</param>
        /// <param name="curPos">The object's current position to find.</param>
        /// <param name="newPos">The new object position.</param>
        /// <param name="newLayer">The new object layer; null for no change.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the current object and position could be on. Default = all layers.
        /// </param>
        /// <returns>
        /// true if the associated object and position was found and not something else; otherwise false.
        /// </returns>
        public bool Move(TObj obj, TPos curPos, TPos newPos, int? newLayer = null, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(obj, curPos, layerMask);
            if (leaf != null)
            {
                MoveLeaf(leaf, newPos, newLayer);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Moves the given object to the new position and associated layer.
        /// Returns false if the object wasn't found.
        /// </summary>
        /// <param name="obj">The object to find.</param>
        /// <param name="newPos">The new object position.</param>
        /// <param name="newLayer">The new object layer; null for no change.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the object could be on. Default = all layers.
        /// </param>
        /// <returns>
        /// true if the associated object and position was found and not something else; otherwise false.
        /// </returns>
        public bool Move(TObj obj, TPos newPos, int? newLayer = null, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(obj, layerMask);
            if (leaf != null)
            {
                MoveLeaf(leaf, newPos, newLayer);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Moves a geo of the given current position to the new position and associated layer.
        /// Returns false if the position wasn't found.
        /// </summary>
        /// <param name="curPos">The position of the object to move.</param>
        /// <param name="newPos">The new object position.</param>
        /// <param name="newLayer">The new object layer; null for no change.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the positions could be on. Default = all layers.
        /// </param>
        /// <returns>
        /// true if the associated objects and position were found and not something else; otherwise false.
        /// </returns>
        public bool Move(TPos curPos, TPos newPos, int? newLayer = null, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(curPos, layerMask);
            if (leaf != null)
            {
                MoveLeaf(leaf, newPos, newLayer);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Removes the associated GeoPrim from the GeoTree.
        /// </summary>
        /// <param name="key">The key of the associated Geo object.</param>
        /// <returns>
        /// true if the object was found and removed; or false if the object wasn't found.
        /// </returns>
        public bool Remove(int key)
        {
            if (_leaves.TryGetValue(key, out var leaf))
            {
                RemoveLeaf(leaf);
                RecycleNode(leaf);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Removes the given Geo from the GeoTree.
        /// </summary>
        /// <param name="geo">The object to remove from the tree.</param>
        /// <returns>
        /// true if the object was found and removed; or false if the object wasn't found.
        /// </returns>
        public override bool Remove(Geo<TObj, TPos> geo)
        {
            var leaf = GetLeaf(geo);
            if (leaf != null)
            {
                RemoveLeaf(leaf);
                RecycleNode(leaf);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Removes the given object and position from the GeoTree.
        /// </summary>
        /// <param name="obj">The object to remove.</param>
        /// <param name="pos">The object's position to remove.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the object and position could be on. Default = all layers.
        /// </param>
        /// <returns>
        /// true if both the object and position were found and removed; or false if they weren't found.
        /// </returns>
        public bool Remove(TObj obj, TPos pos, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(obj, pos, layerMask);
            if (leaf != null)
            {
                RemoveLeaf(leaf);
                RecycleNode(leaf);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Removes the given object and all associated positions from the GeoTree.
        /// </summary>
        /// <param name="obj">The object to remove.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the object could be on. Default = all layers.
        /// </param>
        /// <returns>
        /// true if the object was found and removed; or false if it wasn't found.
        /// </returns>
        public bool RemoveObject(TObj obj, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(obj, layerMask);
            if (leaf != null)
            {
                RemoveLeaf(leaf);
                RecycleNode(leaf);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Removes all objects associated with the position from the GeoTree.
        /// </summary>
        /// <param name="pos">The position to remove.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the position could be on. Default = all layers.
        /// </param>
        /// <returns>
        /// true if an object with the associated position was found and removed; or false if it wasn't found.
        /// </returns>
        public bool RemovePosition(TPos pos, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(pos, layerMask);
            if (leaf != null)
            {
                RemoveLeaf(leaf);
                RecycleNode(leaf);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Removes all nodes and data from the GeoTree.
        /// </summary>
        public override void Clear()
        {
            if (_root != null)
            {
                using (TempStack<Node> stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);

                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if (node.IsLeaf == false)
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
        }
        #endregion

        #region Public getters
        /// <summary>
        /// Checks whether the key is associated with any object currently in the GeoTree.
        /// </summary>
        /// <param name="key">The key of the Geo object.</param>
        /// <returns>true if the key associated with the object is found; otherwise false.</returns>
        public bool Contains(int key)
        {
            return _leaves.ContainsKey(key);
        }
        /// <summary>
        /// Checks whether the exact Geo object is currently associated in the GeoTree.
        /// </summary>
        /// <param name="geo">The object and position to find a match for.</param>
        /// <returns>true if the object and position is found and matches; otherwise false.</returns>
        public override bool Contains(Geo<TObj, TPos> geo)
        {
            return GetLeaf(geo) != null;
        }
        /// <summary>
        /// Checks whether the given object and position is currently associated in the GeoTree.
        /// </summary>
        /// <param name="obj">The object to find.</param>
        /// <param name="pos">The position to find.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the object and position could be on. Default = all layers.
        /// </param>
        /// <returns>true if the object and position is found; otherwise false.</returns>
        public bool Contains(TObj obj, TPos pos, uint layerMask = uint.MaxValue)
        {
            return GetLeaf(obj, pos, layerMask) != null;
        }
        /// <summary>
        /// Checks whether the given object exists in the GeoTree (regardless of the position).
        /// </summary>
        /// <param name="obj">The object to find.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the object could be on. Default = all layers.
        /// </param>
        /// <returns>true if the object is found; otherwise false.</returns>
        public bool ContainsObject(TObj obj, uint layerMask = uint.MaxValue)
        {
            return GetLeaf(obj, layerMask) != null;
        }
        /// <summary>
        /// Checks whether the given position exists in the GeoTree (regardless of the object).
        /// </summary>
        /// <param name="pos">The position to find.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the position could be on. Default = all layers.
        /// </param>
        /// <returns>true if the position is found; otherwise false.</returns>
        public bool ContainsPosition(TPos pos, uint layerMask = uint.MaxValue)
        {
            return GetLeaf(pos, layerMask) != null;
        }
        /// <summary>
        /// The number of members in the container.
        /// </summary>
        public override int Count => _leaves.Count;
        /// <summary>
        /// A collection of objects in the container. Note that the returned collection is generated
        /// dynamically and contains duplicates of objects under the same position. Also note
        /// that all modifications to the returned collection will NOT be reflected in
        /// this container.
        /// </summary>
        public IEnumerable<TObj> Objects => this.Select((Geo<TObj, TPos> geo) => geo.Object);
        /// <summary>
        /// A collection of positions in the container. Note that the returned collection is generated
        /// dynamically and contains duplicates of positions under the same object. Also note
        /// that all modifications to the returned collection will NOT be reflected in
        /// this container.
        /// </summary>
        public IEnumerable<TPos> Positions => this.Select((Geo<TObj, TPos> geo) => geo.Position);
        /// <summary>
        /// The collection of keys used to access the GeoTree. Note all modifications to
        /// the returned collection will NOT be reflected in the GeoTree.
        /// </summary>
        public IEnumerable<int> Keys => _leaves.Keys;
        /// <summary>
        /// Gets the Geo from the given key.
        /// </summary>
        /// <param name="key">The key to associate with the object.</param>
        /// <returns>The Geo object.</returns>
        public Geo<TObj, TPos> this[int key] => _leaves[key].Geo;
        /// <summary>
        /// Retrieves the object and position associated with the key.
        /// </summary>
        /// <param name="key">The key of the associated object.</param>
        /// <param name="geo">The object and position associated with the key.</param>
        /// <returns>true if the value with the given key was found; otherwise false.</returns>
        public bool TryGet(int key, out Geo<TObj, TPos> geo)
        {
            if (_leaves.TryGetValue(key, out Node leaf))
            {
                geo = leaf.Geo;
                return true;
            }
            else
            {
                geo = default(Geo<TObj, TPos>);
                return false;
            }
        }
        /// <summary>
        /// Retrieves the object associated with the key.
        /// </summary>
        /// <param name="key">The key of the associated object.</param>
        /// <param name="obj">The object associated with the key.</param>
        /// <returns>true if the value with the given key was found; otherwise false.</returns>
        public bool TryGet(int key, out TObj obj)
        {
            if (_leaves.TryGetValue(key, out Node leaf))
            {
                obj = leaf.Geo.Object;
                return true;
            }
            else
            {
                obj = default;
                return false;
            }
        }
        /// <summary>
        /// Retrieves the position associated with the key.
        /// </summary>
        /// <param name="key">The key of the associated position.</param>
        /// <param name="pos">The position associated with the key.</param>
        /// <returns>true if the position with the given key was found; otherwise false.</returns>
        public bool TryGet(int key, out TPos pos)
        {
            if (_leaves.TryGetValue(key, out Node leaf))
            {
                pos = leaf.Geo.Position;
                return true;
            }
            else
            {
                pos = default;
                return false;
            }
        }
        /// <summary>
        /// Gets the key of the given Geo object in the GeoTree.
        /// </summary>
        /// <param name="geo">The Geo object to find the associated key of.</param>
        /// <returns>The key of the object.</returns>
        /// <exception cref="System.InvalidOperationException">The given Geo object was not found in the GeoTree.</exception>
        public int GetKey(Geo<TObj, TPos> geo)
        {
            var leaf = GetLeaf(geo);
            if (leaf != null)
            {
                return leaf.Key;
            }
            throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
        }
        /// <summary>
        /// Gets the key of the given object and position in the GeoTree.
        /// </summary>
        /// <param name="obj">The object to find the associated key of.</param>
        /// <param name="pos">The position to find the associated key of.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the object and position could be on. Default = all layers.
        /// </param>
        /// <returns>The key of the object at the given position.</returns>
        /// <exception cref="System.InvalidOperationException">The given Geo object was not found in the GeoTree.</exception>
        public int GetKey(TObj obj, TPos pos, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(obj, pos, layerMask);
            if (leaf != null)
            {
                return leaf.Key;
            }
            throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
        }
        /// <summary>
        /// Gets the key of the given object in the GeoTree.
        /// </summary>
        /// <param name="obj">The object to find the associated key of.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the object could be on. Default = all layers.
        /// </param>
        /// <returns>A key of the given object.</returns>
        /// <exception cref="System.InvalidOperationException">The given Geo object was not found in the GeoTree.</exception>
        public int GetKey(TObj obj, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(obj, layerMask);
            if (leaf != null)
            {
                return leaf.Key;
            }
            throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
        }
        /// <summary>
        /// Gets the key from the given position in the GeoTree.
        /// </summary>
        /// <param name="pos">The position to find the associated key of.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the position could be on. Default = all layers.
        /// </param>
        /// <returns>A key of the object at the given position.</returns>
        /// <exception cref="System.InvalidOperationException">The given Geo object was not found in the GeoTree.</exception>
        public int GetKey(TPos pos, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(pos, layerMask);
            if (leaf != null)
            {
                return leaf.Key;
            }
            throw new InvalidOperationException("The specified Geo was not found in the GeoTree.");
        }
        /// <summary>
        /// Tries to get the key from the specified Geo object in the GeoTree.
        /// </summary>
        /// <param name="geo">The Geo object to find the associated key of.</param>
        /// <param name="key">The key of the specified Geo object. Zero and returns false if not found.</param>
        /// <returns>true if the given geo object was found in the GeoTree; otherwise false.</returns>
        public bool TryGetKey(Geo<TObj, TPos> geo, out int key)
        {
            var leaf = GetLeaf(geo);
            if (leaf != null)
            {
                key = leaf.Key;
                return true;
            }
            key = 0;
            return false;
        }
        /// <summary>
        /// Tries to get the key from the given object and position in the GeoTree.
        /// </summary>
        /// <param name="obj">The object to find the associated key of.</param>
        /// <param name="pos">The position to find the associated key of.</param>
        /// <param name="key">The key of the specified Geo object. Zero and returns false if not found.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the object and position could be on. Default = all layers.
        /// </param>
        /// <returns>true if the given object at the given position was found in the GeoTree; otherwise false.</returns>
        public bool TryGetKey(TObj obj, TPos pos, out int key, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(obj, pos, layerMask);
            if (leaf != null)
            {
                key = leaf.Key;
                return true;
            }
            key = 0;
            return false;
        }
        /// <summary>
        /// Tries to get the key from the given object in the GeoTree.
        /// </summary>
        /// <param name="obj">The Geo object to find the associated key of.</param>
        /// <param name="key">The key of the specified Geo object. Zero and returns false if the position wasn't found.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the object could be on. Default = all layers.
        /// </param>
        /// <returns>true if the given geo object was found in the GeoTree; otherwise false.</returns>
        public bool TryGetKey(TObj obj, out int key, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(obj, layerMask);
            if (leaf != null)
            {
                key = leaf.Key;
                return true;
            }
            key = 0;
            return false;
        }
        /// <summary>
        /// Tries to get the key from the given position in the GeoTree.
        /// </summary>
        /// <param name="pos">The Geo object to find the associated key of.</param>
        /// <param name="key">The key of the specified Geo object. Zero and returns false if the object wasn't found.</param>
        /// <param name="layerMask">
        /// Bitmask representing layers that the position could be on. Default = all layers.
        /// </param>
        /// <returns>true if the given position was found in the GeoTree; otherwise false.</returns>
        public bool TryGetKey(TPos pos, out int key, uint layerMask = uint.MaxValue)
        {
            var leaf = GetLeaf(pos, layerMask);
            if (leaf != null)
            {
                key = leaf.Key;
                return true;
            }
            key = 0;
            return false;
        }
        public override IEnumerator<Geo<TObj, TPos>> GetEnumerator()
        {
            return _leaves.Values.Select((Node leaf) => leaf.Geo).GetEnumerator();
        }
        /// <summary>
        /// Checks whether the Geo objects in this GeoTree match the given
        /// bitmask layers specified by the layerMask.
        /// </summary>
        /// <param name="layer">The binary mask indicating which layers to be enumerated.</param>
        /// <returns>An iterator to all Geo objects whose layer matches the layerMask.</returns>
        public IEnumerable<Geo<TObj, TPos>> GetGeos(uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.GetAllGeos(layerMask);
            }
            else
            {
                return Enumerable.Empty<Geo<TObj, TPos>>();
            }
        }
        /// <summary>
        /// Append all Geo objects in this GeoTree that match the given bitmask
        /// layers specified by the layerMask to the given collection.
        /// </summary>
        /// <param name="geos">The collection to add all Geo objects whose layer matches the layerMask.</param>
        /// <param name="layer">The binary mask indicating which layers to be enumerated.</param>
        public void GetGeos(ICollection<Geo<TObj, TPos>> geos, uint layerMask = uint.MaxValue)
        {
            if (geos == null)
            {
                throw new ArgumentNullException("geos");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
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
        }
        /// <summary>
        /// Checks whether the objects in this GeoTree match the given
        /// bitmask layers specified by the layerMask.
        /// </summary>
        /// <param name="layer">The binary mask indicating which layers to be enumerated.</param>
        /// <returns>An iterator to all objects whose layer matches the layerMask.</returns>
        public IEnumerable<TObj> GetObjects(uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.GetAllObjects(layerMask);
            }
            else
            {
                return Enumerable.Empty<TObj>();
            }
        }
        /// <summary>
        /// Append all objects in this GeoTree that match the given bitmask
        /// layers specified by the layerMask to the given collection.
        /// </summary>
        /// <param name="objects">The collection to add all objects whose layer matches the layerMask.</param>
        /// <param name="layer">The binary mask indicating which layers to be enumerated.</param>
        public void GetObjects(ICollection<TObj> objects, uint layerMask = uint.MaxValue)
        {
            if (objects == null)
            {
                throw new ArgumentNullException("objects");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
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
        }
        /// <summary>
        /// Checks whether the positions in this GeoTree match the given
        /// bitmask layers specified by the layerMask.
        /// </summary>
        /// <param name="layer">The binary mask indicating which layers to be enumerated.</param>
        /// <returns>An iterator to all Positions whose layer matches the layerMask.</returns>
        public IEnumerable<TPos> GetPositions(uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.GetAllPositions(layerMask);
            }
            else
            {
                return Enumerable.Empty<TPos>();
            }
        }
        /// <summary>
        /// Append all positions in this GeoTree that match the given bitmask
        /// layers specified by the layerMask to the given collection.
        /// </summary>
        /// <param name="positions">The collection to add all positions whose layer matches the layerMask.</param>
        /// <param name="layer">The binary mask indicating which layers to be enumerated.</param>
        public void GetPositions(ICollection<TPos> positions, uint layerMask = uint.MaxValue)
        {
            if (positions == null)
            {
                throw new ArgumentNullException("positions");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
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
        }
        /// <summary>
        /// Checks whether the keys in this GeoTree match the given bitmask layers
        /// specified by the layerMask.
        /// </summary>
        /// <param name="layer">The binary mask indicating which layers to be enumerated.</param>
        /// <returns>An iterator to all keys whose layer matches the layerMask.</returns>
        public IEnumerable<int> GetKeys(uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.GetAllKeys(layerMask);
            }
            else
            {
                return Enumerable.Empty<int>();
            }
        }
        /// <summary>
        /// Append all keys in this GeoTree that match the given bitmask
        /// layers specified by the layerMask to the given collection.
        /// </summary>
        /// <param name="keys">The collection to add all keys whose layer matches the layerMask.</param>
        /// <param name="layer">The binary mask indicating which layers to be enumerated.</param>
        public void GetKeys(ICollection<int> keys, uint layerMask = uint.MaxValue)
        {
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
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
        }
        #endregion

        #region Public finders
        /// <summary>
        /// A full linear search to retrieve Geo objects found with the tree nodes. Parameter searches lead
        /// to an exact intersection with the geo object's position and the search space.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(Geo(TObj, TPos)), but to also allow
        /// <see cref="FindAt(I2DShape, ICollection(Geo(TObj, TPos)), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindAt(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindAt(search, _posTester, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<Geo<TObj, TPos>>();
            }
        }
        /// <summary>
        /// A full linear search to retrieve Geo objects found with the tree nodes, which are appended to the
        /// specified collection. Parameter searches lead to an exact intersection with the geo object's position
        /// and the search space.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. 
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindAt(I2DShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                    {
                        if (node.IsLeaf)
                        {
                            if (_posTester.SearchEqualsPos(search, node.Geo.Position))
                            {
                                found.Add(node.Geo);
                            }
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
        /// A full linear search to check if the query leads to a match against the container's positions.
        /// Parameter searches lead to an exact intersection with the geo object's position and the search space.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">
        /// Bitmask indicating which layers to enumerate over. Call this function multiple times
        /// with 'or'ed bitmasks to simultaneously test on any combination of layers.
        /// </param>
        /// <returns>true if there is at least one position in the container that matches the query; otherwise false.</returns>
        public bool HasAt(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                using (var stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);
                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                        {
                            if (node.IsLeaf)
                            {
                                if (_posTester.SearchEqualsPos(search, node.Geo.Position))
                                {
                                    return true;
                                }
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
            return false;
        }
        /// <summary>
        /// A full linear search to retrieve keys to Geo objects found with the tree nodes. Parameter searches lead
        /// to an exact intersection with the geo object's position and the search space.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(int), but to also allow
        /// <see cref="FindKeysAt(I2DShape, ICollection(int), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<int> FindKeysAt(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindKeysAt(search, _posTester, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<int>();
            }
        }
        /// <summary>
        /// A full linear search to retrieve keys to Geo objects found with the tree nodes, which are appended to the
        /// specified collection. Parameter searches lead to an exact intersection with the geo object's position
        /// and the search space.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. 
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindKeysAt(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                    {
                        if (node.IsLeaf)
                        {
                            if (_posTester.SearchEqualsPos(search, node.Geo.Position))
                            {
                                found.Add(node.Key);
                            }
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
        /// An optimized  linear search to retrieve Geo objects found with the tree nodes. When the boolean results
        /// from the bounding box intersection tests indicate a full bounds containing entirely within the search space,
        /// then internal nodes are no longer tested in any further results.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(Geo(TObj, TPos)), but to also allow
        /// <see cref="FindWithin(I2DShape, ICollection(Geo(TObj, TPos)), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindWithin(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindWithin(search, _posTester, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<Geo<TObj, TPos>>();
            }
        }
        /// <summary>
        /// An optimized  linear search to retrieve Geo objects found with the tree nodes, which are appended to the
        /// specified collection. When the boolean results from the bounding box intersection tests indicate
        /// a full bounds containing entirely within the search space, then internal nodes are no longer tested
        /// in any further results.
        /// 
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindWithin(I2DShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
                        if (_boundsTester.SearchContainsPos(search, node.Bounds))//node AABB is entirely within search
                        {
                            //traverse node, adding all contained objects
                            int stackCount = stack.Count;
                            stack.Push(node);
                            while (stack.Count > stackCount)//continue until remove all added nodes
                            {
                                node = stack.Pop();
                                if (node.MatchesLayerMask(layerMask))
                                {
                                    if (node.IsLeaf)//geo is contained within the search by above assumption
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
                        else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                        {
                            if (node.IsLeaf)//node AABB bounds intersected by search, so check position
                            {
                                if (_posTester.SearchContainsPos(search, node.Geo.Position))
                                {
                                    found.Add(node.Geo);
                                }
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
        }
        /// <summary>
        /// An optimized  linear search to check if the query leads to a match against the container's positions.
        /// When the boolean results from the bounding box intersection tests indicate a full bounds containing
        /// entirely within the search space, then internal nodes are no longer tested in any further results.
        ///
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">
        /// Bitmask indicating which layers to enumerate over. Call this function multiple times
        /// with 'or'ed bitmasks to simultaneously test on any combination of layers.
        /// </param>
        /// <returns>
        /// true if there is at least one position in the container that matches the query; otherwise false.
        /// </returns>
        public bool HasWithin(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                using (var stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);
                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if (node.MatchesLayerMask(layerMask))
                        {
                            if (_boundsTester.SearchContainsPos(search, node.Bounds))//node AABB is entirely within search
                            {
                                //traverse node, adding all contained objects
                                int stackCount = stack.Count;
                                stack.Push(node);
                                while (stack.Count > stackCount)//continue until remove all added nodes
                                {
                                    node = stack.Pop();
                                    if (node.MatchesLayerMask(layerMask))
                                    {
                                        if (node.IsLeaf)//geo is contained within the search by above assumption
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
                            }
                            else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                            {
                                if (node.IsLeaf)//node AABB bounds intersected by search, so check position
                                {
                                    if (_posTester.SearchContainsPos(search, node.Geo.Position))
                                    {
                                        return true;
                                    }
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
            }
            return false;
        }
        /// <summary>
        /// An optimized  linear search to retrieve keys to Geo objects found with the tree nodes. When the boolean
        /// results from the bounding box intersection tests indicate a full bounds containing entirely within
        /// the search space, then internal nodes are no longer tested in any further results.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(int), but to also allow
        /// <see cref="FindKeysWithin(I2DShape, ICollection(int), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<int> FindKeysWithin(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindKeysWithin(search, _posTester, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<int>();
            }
        }
        /// <summary>
        /// An optimized  linear search to retrieve keys to Geo objects found with the tree nodes, which are appended
        /// to the specified collection. When the boolean results from the bounding box intersection tests indicate
        /// a full bounds containing entirely within the search space, then internal nodes are no longer tested
        /// in any further results.
        /// 
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindKeysWithin(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
                        if (_boundsTester.SearchContainsPos(search, node.Bounds))//node AABB is entirely within search
                        {
                            //traverse node, adding all contained objects
                            int stackCount = stack.Count;
                            stack.Push(node);
                            while (stack.Count > stackCount)//continue until remove all added nodes
                            {
                                node = stack.Pop();
                                if (node.MatchesLayerMask(layerMask))
                                {
                                    if (node.IsLeaf)//geo is contained within the search by above assumption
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
                        else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                        {
                            if (node.IsLeaf)//node AABB bounds intersected by search, so check position
                            {
                                if (_posTester.SearchContainsPos(search, node.Geo.Position))
                                {
                                    found.Add(node.Key);
                                }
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
        }
        /// <summary>
        /// A full linear search to retrieve Geo objects found with the tree nodes. Geo objects are considered
        /// matches if the search space entirely contains their shape.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(Geo(TObj, TPos)), but to also allow
        /// <see cref="FindContains(I2DShape, ICollection(Geo(TObj, TPos)), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindContains(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindContains(search, _posTester, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<Geo<TObj, TPos>>();
            }
        }
        /// <summary>
        /// A full linear search to retrieve Geo objects found with the tree nodes, which are appended to the
        /// specified collection. Geo objects are considered matches if the search space entirely contains
        /// their shape.
        /// 
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindContains(I2DShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                    {
                        if (node.IsLeaf)
                        {
                            if (_posTester.PosContainsSearch(node.Geo.Position, search))
                            {
                                found.Add(node.Geo);
                            }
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
        /// A full linear search to check if the query leads to a match against the container's positions. Geo objects
        /// are considered matches if the search space entirely contains their shape.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">
        /// Bitmask indicating which layers to enumerate over. Call this function multiple times
        /// with 'or'ed bitmasks to simultaneously test on any combination of layers.
        /// </param>
        /// <returns>true if there is at least one position in the container that matches the query; otherwise false.</returns>
        public bool HasContains(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                using (var stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);
                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                        {
                            if (node.IsLeaf)
                            {
                                if (_posTester.PosContainsSearch(node.Geo.Position, search))
                                {
                                    return true;
                                }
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
            return false;
        }
        /// <summary>
        /// A full linear search to retrieve keys to Geo objects found with the tree nodes. Geo objects are considered
        /// matches if the search space entirely contains their shape.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(int), but to also allow
        /// <see cref="FindKeysContains(I2DShape, ICollection(int), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<int> FindKeysContains(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindKeysContains(search, _posTester, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<int>();
            }
        }
        /// <summary>
        ///  A full linear search to retrieve keys to Geo objects found with the tree nodes, which are appended to
        ///  the specified collection. Geo objects are considered matches if the search space entirely contains
        ///  their shape.
        /// 
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindKeysContains(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                    {
                        if (node.IsLeaf)
                        {
                            if (_posTester.PosContainsSearch(node.Geo.Position, search))
                            {
                                found.Add(node.Key);
                            }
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
        /// A full linear search to retrieve Geo objects found with the tree nodes.Geo objects are considered matches
        /// if the search space over positions intersects with any part of their shape.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(Geo(TObj, TPos)), but to also allow
        /// <see cref="FindIntersectsWith(I2DShape, ICollection(Geo(TObj, TPos)), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindIntersectsWith(search, _posTester, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<Geo<TObj, TPos>>();
            }
        }
        /// <summary>
        /// A full linear search to retrieve Geo objects found with the tree nodes, which are appended to
        /// the specified collection. Geo objects are considered matches if the search space over positions 
        /// intersects with any part of their shape.
        ///
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindIntersectsWith(I2DShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
                        if (_boundsTester.SearchContainsPos(search, node.Bounds))//node AABB is entirely within search
                        {
                            //traverse node, adding all contained objects
                            int stackCount = stack.Count;
                            stack.Push(node);
                            while (stack.Count > stackCount)//continue until remove all added nodes
                            {
                                node = stack.Pop();
                                if (node.MatchesLayerMask(layerMask))
                                {
                                    if (node.IsLeaf)//geo is contained within the search by above assumption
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
                        else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                        {
                            if (node.IsLeaf)//node AABB bounds intersected by search, so check position
                            {
                                if (_posTester.SearchIntersectsWithPos(search, node.Geo.Position))
                                {
                                    found.Add(node.Geo);
                                }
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
        }
        /// <summary>
        /// A full linear search to check if the query leads to a match against the container's positions. Geo objects
        /// are considered matches if the search space over positions intersects with any part of their shape.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">
        /// Bitmask indicating which layers to enumerate over. Call this function multiple times
        /// with 'or'ed bitmasks to simultaneously test on any combination of layers.
        /// </param>
        /// <returns>true if there is at least one position in the container that matches the query; otherwise false.</returns>
        public bool HasIntersectsWith(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                using (var stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);
                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if (node.MatchesLayerMask(layerMask))
                        {
                            if (_boundsTester.SearchContainsPos(search, node.Bounds))//node AABB is entirely within search
                            { 
                                //traverse node, adding all contained objects
                                int stackCount = stack.Count;
                                stack.Push(node);
                                while (stack.Count > stackCount)//continue until remove all added nodes
                                {
                                    node = stack.Pop();
                                    if (node.MatchesLayerMask(layerMask))
                                    {
                                        if (node.IsLeaf)//geo is contained within the search by above assumption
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
                            }
                            else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                            {
                                if (node.IsLeaf)//node AABB bounds intersected by search, so check position
                                {
                                    if (_posTester.SearchIntersectsWithPos(search, node.Geo.Position))
                                    {
                                        return true;
                                    }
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
            }
            return false;
        }
        /// <summary>
        /// A full linear search to retrieve keys to Geo objects found with the tree nodes. Geo objects are
        /// considered matches if the search space over positions intersects with any part of their shape.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(int), but to also allow
        /// <see cref="FindKeysIntersectsWith(I2DShape, ICollection(int), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<int> FindKeysIntersectsWith(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindKeysIntersectsWith(search, _posTester, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<int>();
            }
        }
        /// <summary>
        /// A full linear search to retrieve keys to Geo objects found with the tree nodes, which are appended
        /// to the specified collection. Geo objects are considered matches if the search space over positions
        /// intersects with any part of their shape.
        ///
        ///  All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindKeysIntersectsWith(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
                        if (_boundsTester.SearchContainsPos(search, node.Bounds))//node AABB is entirely within search
                        {
                            //traverse node, adding all contained objects
                            int stackCount = stack.Count;
                            stack.Push(node);
                            while (stack.Count > stackCount)//continue until remove all added nodes
                            {
                                node = stack.Pop();
                                if (node.MatchesLayerMask(layerMask))
                                {
                                    if (node.IsLeaf)//geo is contained within the search by above assumption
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
                        else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                        {
                            if (node.IsLeaf)//node AABB bounds intersected by search, so check position
                            {
                                if (_posTester.SearchIntersectsWithPos(search, node.Geo.Position))
                                {
                                    found.Add(node.Key);
                                }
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
        }
        /// <summary>
        /// A full linear search to retrieve Geo objects found with the tree nodes. Parameter searches are considered
        /// matches if the search space contains the node's bounding box. This is a lighter operation than the
        /// equivalent exact search function, but some results may yield false positives with respect to the nodes
        /// of the tree containing their Geo positions and the search space.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(Geo(TObj, TPos)), but to also allow
        /// <see cref="FindAtApproximate(I2DShape, ICollection(Geo(TObj, TPos)), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindAtApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindAtApproximate(search, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<Geo<TObj, TPos>>();
            }
        }
        /// <summary>
        /// A full linear search to retrieve Geo objects found with the tree nodes, which are appended to the specified
        /// collection. Parameter searches are considered matches if the search space contains the node's bounding box.
        /// This is a lighter operation than the equivalent exact search function, but some results may yield false
        /// positives with respect to the nodes of the tree containing their Geo positions and the search space.
        ///
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindAtApproximate(I2DShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                    {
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
        }
        /// <summary>
        /// A full linear search to check if the query leads to a match against the container's positions. Parameter
        /// searches are considered matches if the search space contains the node's bounding box. This is a lighter
        /// operation than the equivalent exact search function, but some results may yield false positives with respect
        /// to the nodes of the tree containing their Geo positions and the search space.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">
        /// Bitmask indicating which layers to enumerate over. Call this function multiple times
        /// with 'or'ed bitmasks to simultaneously test on any combination of layers.
        /// </param>
        /// <returns>
        /// true if there is at least one position in the container that matches the query; otherwise false.
        /// </returns>
        public bool HasAtApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                using (var stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);
                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                        {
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
                }
            }
            return false;
        }
        /// <summary>
        /// A full linear search to retrieve keys to Geo objects found with the tree nodes. Parameter searches are
        /// considered  matches if the search space contains the node's bounding box. This is a lighter operation than
        /// the equivalent exact search function,  but some results may yield false positives with respect to the
        /// nodes of the tree containing their Geo positions and the search space.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(int), but to also allow
        /// <see cref="FindKeysAtApproximate(I2DShape, ICollection(int), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<int> FindKeysAtApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindKeysAtApproximate(search, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<int>();
            }
        }
        /// <summary>
        /// A full linear search to retrieve keys to Geo objects found with the tree nodes, which are appended to the
        /// specified collection.Parameter searches are considered matches if the search space contains the node's
        /// bounding box. This is a lighter operation than the equivalent exact search function, but some results
        /// may yield false positives with respect to the nodes of the tree containing their Geo positions and the
        /// search space.
        /// 
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindKeysAtApproximate(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                    {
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
        }
        /// <summary>
        /// An optimized linear search to retrieve Geo objects found with the tree nodes. Results are considered
        /// inclusive of search space containment of the node bounding boxes, which is a far lighter operation than
        /// the equivalent exact search function. Parameter searches may yield false inclusivity of results with
        /// respect to the nodes of the tree and their Geo positions.
        /// 
        /// When the boolean results from the bounding box intersection tests indicate a full bounds containing
        /// entirely within the search space, then internal nodes are no longer tested in any further results.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(Geo(TObj, TPos)), but to also allow
        /// <see cref="FindWithinApproximate(I2DShape, ICollection(Geo(TObj, TPos)), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindWithinApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindWithinApproximate(search, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<Geo<TObj, TPos>>();
            }
        }
        /// <summary>
        /// An optimized linear search to retrieve Geo objects found with the tree nodes, which are appended to the
        /// specified collection. Results are considered inclusive of search space containment of the node bounding
        /// boxes, which is a far lighter operation than the equivalent exact search function. Parameter searches
        /// may yield false inclusivity of results with respect to the nodes of the tree and their Geo positions.
        /// 
        /// When the boolean results from the bounding box intersection tests indicate a full bounds containing
        /// entirely within the search space, then internal nodes are no longer tested in any further results.
        /// 
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindWithinApproximate(I2DShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
                        if (_boundsTester.SearchContainsPos(search, node.Bounds))
                        {
                            //traverse node, adding all contained objects
                            int stackCount = stack.Count;
                            stack.Push(node);
                            while (stack.Count > stackCount)//continue until remove all added nodes
                            {
                                node = stack.Pop();
                                if (node.MatchesLayerMask(layerMask))
                                {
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
        }
        /// <summary>
        /// An optimized linear search to check if the query leads to a match against the container's positions.
        /// Results are considered inclusive of search space containment of the node bounding boxes, which is
        /// a far lighter operation than the equivalent exact search function. Parameter searches may yield
        /// false inclusivity of results with respect to the nodes of the tree and their Geo positions.
        /// 
        /// When the boolean results from the bounding box intersection tests indicate a full bounds containing
        /// entirely within the search space, then internal nodes are no longer tested in any further results.
        ///
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">
        /// Bitmask indicating which layers to enumerate over. Call this function multiple times
        /// with 'or'ed bitmasks to simultaneously test on any combination of layers.
        /// </param>
        /// <returns>
        /// true if there is at least one position in the container that matches the query; otherwise false.
        /// </returns>
        public bool HasWithinApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                using (var stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);
                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if(node.MatchesLayerMask(layerMask))
                        {
                            if (_boundsTester.SearchContainsPos(search, node.Bounds))
                            {
                                //traverse node, adding all contained objects
                                int stackCount = stack.Count;
                                stack.Push(node);
                                while (stack.Count > stackCount)//continue until remove all added nodes
                                {
                                    node = stack.Pop();
                                    if (node.MatchesLayerMask(layerMask))
                                    {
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
            }
            return false;
        }
        /// <summary>
        /// An optimized linear search to retrieve keys to Geo objects found with the tree nodes. Results are considered
        /// inclusive of search space containment of the node bounding boxes, which is a far lighter operation than the
        /// equivalent exact search function. Parameter searches may yield false inclusivity of results with respect
        /// to the nodes of the tree and their Geo positions.
        /// 
        /// When the boolean results from the bounding box intersection tests indicate a full bounds containing
        /// entirely within the search space, then internal nodes are no longer tested in any further results.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(int), but to also allow
        /// <see cref="FindKeysWithinApproximate(I2DShape, ICollection(int), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<int> FindKeysWithinApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindKeysWithinApproximate(search, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<int>();
            }
        }
        /// <summary>
        /// An optimized linear search to retrieve keys to Geo objects found with the tree nodes, which are appended to the
        /// specified collection. Results are considered inclusive of search space containment of the node bounding
        /// boxes, which is a far lighter operation than the equivalent exact search function. Parameter searches
        /// may yield false inclusivity of results with respect to the nodes of the tree and their Geo positions.
        /// 
        /// When the boolean results from the bounding box intersection tests indicate a full bounds containing
        /// entirely within the search space, then internal nodes are no longer tested in any further results.
        /// 
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindKeysWithinApproximate(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
                        if (_boundsTester.SearchContainsPos(search, node.Bounds))
                        {
                            //traverse node, adding all contained objects
                            int stackCount = stack.Count;
                            stack.Push(node);
                            while (stack.Count > stackCount)//continue until remove all added nodes
                            {
                                node = stack.Pop();
                                if (node.MatchesLayerMask(layerMask))
                                {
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
        }
        /// <summary>
        /// An optimized linear search to retrieve Geo objects found with the tree nodes. Results in those Geo objects
        /// being matched if the search space entirely contains the node's bounding box, which is a far lighter
        /// operation than the equivalent exact search function. Parameter searches may yield false inclusivity of
        /// results with respect to the nodes of the tree and their Geo positions.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(Geo(TObj, TPos)), but to also allow
        /// <see cref="FindContainsApproximate(I2DShape, ICollection(Geo(TObj, TPos)), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindContainsApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindContainsApproximate(search, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<Geo<TObj, TPos>>();
            }
        }
        /// <summary>
        /// An optimized linear search to retrieve Geo objects found with the tree nodes, which are appended to the
        /// specified collection. Results in those Geo objects being matched if the search space entirely contains
        /// the node's bounding box, which is a far lighter operation than the equivalent exact search function.
        /// Parameter searches may yield false inclusivity of results with respect to the nodes of the tree and
        /// their Geo positions.
        /// 
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindContainsApproximate(I2DShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                    {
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
        }
        /// <summary>
        /// An optimized linear search to check if the query leads to a match against the container's positions.
        /// Results in those Geo objects being matched if the search space entirely contains the node's bounding box,
        /// which is a far lighter operation than the equivalent exact search function. Parameter searches may yield
        /// false inclusivity of results with respect to the nodes of the tree and their Geo positions.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">
        /// Bitmask indicating which layers to enumerate over. Call this function multiple times
        /// with 'or'ed bitmasks to simultaneously test on any combination of layers.
        /// </param>
        /// <returns>
        /// true if there is at least one position in the container that matches the query; otherwise false.
        /// </returns>
        public bool HasContainsApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                using (var stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);
                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                        {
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
                }
            }
            return false;
        }
        /// <summary>
        /// An optimized linear search to retrieve keys to Geo objects found with the tree nodes. Results in those
        /// Geo objects being matched if the search space entirely contains the node's bounding box, which is a far
        /// lighter operation than the equivalent exact search function. Parameter searches may yield false
        /// inclusivity of results with respect to the nodes of the tree and their Geo positions.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(int), but to also allow
        /// <see cref="FindKeysContainsApproximate(I2DShape, ICollection(int), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<int> FindKeysContainsApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindKeysContainsApproximate(search, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<int>();
            }
        }
        /// <summary>
        /// An optimized linear search to retrieve keys to Geo objects found with the tree nodes, which are appended to
        /// the specified collection. Results in those Geo objects being matched if the search space entirely contains
        /// the node's bounding box, which is a far lighter operation than the equivalent exact search function.
        /// Parameter searches may yield false inclusivity of results with respect to the nodes of the tree
        /// and their Geo positions.
        /// 
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindKeysContainsApproximate(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask) && _boundsTester.PosContainsSearch(node.Bounds, search))
                    {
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
        }
        /// <summary>
        /// An optimized linear search to retrieve Geo objects found with the tree nodes. Results are considered
        /// inclusive of search space containment of the node bounding boxes, which is a far lighter operation than
        /// the equivalent exact search function. Parameter searches may yield false inclusivity of results with
        /// respect to the nodes of the tree and their Geo positions.
        /// 
        /// When the boolean results from the bounding box intersection tests indicate a full bounds containing
        /// entirely within the search space, then all traversed nodes (including those with no intersections) are
        /// added to the results of matched Geo objects.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(Geo(TObj, TPos)), but to also allow
        /// <see cref="FindIntersectsWithApproximate(I2DShape, ICollection(Geo(TObj, TPos)), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindIntersectsWithApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindIntersectsWithApproximate(search, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<Geo<TObj, TPos>>();
            }
        }
        /// <summary>
        /// An optimized linear search to retrieve Geo objects found with the tree nodes, which are appended to the
        /// specified collection. Results are considered inclusive of search space containment of the node bounding
        /// boxes, which is a far lighter operation than the equivalent exact search function. Parameter searches
        /// may yield false inclusivity of results with respect to the nodes of the tree and their Geo positions.
        /// 
        /// When the boolean results from the bounding box intersection tests indicate a full bounds containing
        /// entirely within the search space, then all traversed nodes (including those with no intersections) are
        /// added to the results of matched Geo objects.
        /// 
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindIntersectsWithApproximate(I2DShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
                        if (_boundsTester.SearchContainsPos(search, node.Bounds))
                        {
                            //traverse node, adding all contained objects
                            int stackCount = stack.Count;
                            stack.Push(node);
                            while (stack.Count > stackCount)//continue until remove all added nodes
                            {
                                node = stack.Pop();
                                if (node.MatchesLayerMask(layerMask))
                                {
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
                        else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                        {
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
            }
        }
        /// <summary>
        /// An optimized linear search to check if the query leads to a match against the container's positions.
        /// Results are considered inclusive of search space containment of the node bounding boxes, which is a
        /// far lighter operation than the equivalent exact search function. Parameter searches may yield false
        /// inclusivity of results with respect to the nodes of the tree and their Geo positions.
        /// 
        /// When the boolean results from the bounding box intersection tests indicate a full bounds containing
        /// entirely within the search space, then all traversed nodes (including those with no intersections) are
        /// added to the results of matched Geo objects.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">
        /// Bitmask indicating which layers to enumerate over. Call this function multiple times
        /// with 'or'ed bitmasks to simultaneously test on any combination of layers.
        /// </param>
        /// <returns>
        /// true if there is at least one position in the container that matches the query; otherwise false.
        /// </returns>
        public bool HasIntersectsWithApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                using (var stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);
                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if (node.MatchesLayerMask(layerMask))
                        {
                            if (_boundsTester.SearchContainsPos(search, node.Bounds))
                            {
                                //traverse node, adding all contained objects
                                int stackCount = stack.Count;
                                stack.Push(node);
                                while (stack.Count > stackCount)//continue until remove all added nodes
                                {
                                    node = stack.Pop();
                                    if (node.MatchesLayerMask(layerMask))
                                    {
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
                            }
                            else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                            {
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
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// An optimized linear search to retrieve keys to Geo objects found with the tree nodes. Results are considered
        /// inclusive of search space containment of the node bounding boxes, which is a far lighter operation than the
        /// equivalent exact search function. Parameter searches may yield false inclusivity of results with respect
        /// to the nodes of the tree and their Geo positions.
        /// 
        /// When the boolean results from the bounding box intersection tests indicate a full bounds containing
        /// entirely within the search space, then all traversed nodes (including those with no intersections) are
        /// added to the results of matched Geo objects.
        /// 
        /// Results are dependent on the customizable shape testers defined in the constructor if any of the
        /// default values were overwritten. Overloads allow users to not only provide
        /// a dynamically built ICollection(int), but to also allow
        /// <see cref="FindKeysIntersectsWithApproximate(I2DShape, ICollection(int), uint)"/>
        /// to immediately cull the test of objects in the container quickly.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        /// <returns>An iterator to the results of the query on the container matching the layer mask.</returns>
        public IEnumerable<int> FindKeysIntersectsWithApproximate(I2DShape search, uint layerMask = uint.MaxValue)
        {
            if (_root != null)
            {
                return _root.FindKeysIntersectsWithApproximate(search, _boundsTester, layerMask);
            }
            else
            {
                return Enumerable.Empty<int>();
            }
        }
        /// <summary>
        /// An optimized linear search to retrieve keys to Geo objects found with the tree nodes, which are appended to the
        /// specified collection. Results are considered inclusive of search space containment of the node bounding
        /// boxes, which is a far lighter operation than the equivalent exact search function. Parameter searches
        /// may yield false inclusivity of results with respect to the nodes of the tree and their Geo positions.
        /// 
        /// When the boolean results from the bounding box intersection tests indicate a full bounds containing
        /// entirely within the search space, then all traversed nodes (including those with no intersections) are
        /// added to the results of matched Geo objects.
        /// 
        /// All testing is customized based on the shape testers defined in the constructor if any of the
        /// default values were overwritten.
        /// </summary>
        /// <param name="search">The shape to query the container's position keys.</param>
        /// <param name="found">
        /// The collection to append all results matched on the container's position keys.
        /// </param>
        /// <param name="layerMask">Bitmask indicating which layers to enumerate over.</param>
        public void FindKeysIntersectsWithApproximate(I2DShape search, ICollection<int> found, uint layerMask = uint.MaxValue)
        {
            if (found == null)
            {
                throw new ArgumentNullException("found");
            }
            if (_root == null)
            {
                return;
            }
            using (var stack = TempStack<Node>.Alloc())
            {
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    if (node.MatchesLayerMask(layerMask))
                    {
                        if (_boundsTester.SearchContainsPos(search, node.Bounds))
                        {
                            //traverse node, adding all contained objects
                            int stackCount = stack.Count;
                            stack.Push(node);
                            while (stack.Count > stackCount)//continue until remove all added nodes
                            {
                                node = stack.Pop();
                                if (node.MatchesLayerMask(layerMask))
                                {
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
                        else if (_boundsTester.SearchIntersectsWithPos(search, node.Bounds))
                        {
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
            }
        }
        #endregion

        #region Private modification
        private const int INIT_NODES = 30; //number of nodes to pre-allocate
        private Dictionary<int, Node> _leaves;
        private int _nextKey;
        private Node _root;
        private Stack<Node> _recycledNodes;
        private IShapeTester<I2DShape, TPos> _posTester;
        private IShapeTester<I2DShape, Rect> _boundsTester;

        private void AddLeaf(Node leaf)
        {
            if (_root == null)
            {
                _root = leaf;
				return;
			}

            //Find best sibling
            Rect leafBounds = leaf.Bounds;
            Node sibling = _root;
            while (sibling.IsLeaf == false)
            {
                Node child1 = sibling.Child1;
                Node child2 = sibling.Child2;
                var siblingBounds = sibling.Bounds;
                float cost1 = siblingBounds.Perimeter;
                Rect combinedAABB = Rect.BoundRects(siblingBounds, leafBounds);
                float combinedCost = combinedAABB.Perimeter;
                float costPayload = 2 * combinedCost;
                float siblingCost = 2 * (combinedCost - cost1);

                //cost of descending down child 1
                float Cost1;
                {
                    Rect child1AABB;
                    child1AABB = child1.Bounds;
                    Rect AABB = Rect.BoundRects(leafBounds, child1AABB);
                    float area;
                    if (child1.IsLeaf)
                    {
                        area = AABB.Perimeter;
                    }
                    else
                    {
                        float perimeter1 = child1AABB.Perimeter;
                        float perimeter2 = AABB.Perimeter;
                        area = perimeter2 - perimeter1;
                    }

                    Cost1 = area + siblingCost;
                }

                //cost of descending down child 2
                float Cost2;
                {
                    Rect child2AABB;
                    child2AABB = child2.Bounds;
                    Rect AABB = Rect.BoundRects(leafBounds, child2AABB);
                    float area;
                    if (child2.IsLeaf == false)
                    {
                        float perimeter1 = child2AABB.Perimeter;
                        float perimeter2 = AABB.Perimeter;
                        area = perimeter2 - perimeter1;
                    }
                    else
                    {
                        area = AABB.Perimeter;
                    }

                    Cost2 = area + siblingCost;
                }

                //break out if cost of creating new parent is smaller than descending
                //either child
                if (costPayload < Cost1 && costPayload < Cost2)
                {
                    break;
                }

                //descend to lowest cost child
                if (Cost1 < Cost2)
                {
                    sibling = child1;
                }
                else
                {
                    sibling = child2;
                }
            }

            Node oldParent = sibling.Parent;
            Node newParent = AllocateNode(sibling, leaf);
            newParent.Parent = oldParent;

            if (oldParent != null)//sibling was not root
            {
                if (oldParent.Child1 == sibling)
                {
                    oldParent.Child1 = newParent;
                }
                else
                {
                    oldParent.Child2 = newParent;
                }
            }
            else//sibling was root, so root becomes new parent
            {
                _root = newParent;
            }
            //find and fix ancestors affected by insertion
            WalkUpAndFix(leaf.Parent);
        }
        private void MoveLeaf(Node leaf, TPos newPos, int? newLayer)
        {
            leaf.Geo.Position = newPos;
            if (newLayer.HasValue)
            {
                leaf.Geo.Layer = newLayer.Value;
            }
            uint newLayerMask = newLayer.HasValue ? 1u << newLayer.Value : leaf.LayerMask;
            if (leaf.LayerMask != newLayerMask || newPos.ContainedBy(leaf.Bounds) == false)
            {
                RemoveLeaf(leaf);
                leaf.Bounds = GetLeafBounds(newPos, _posTester);
                leaf.LayerMask = newLayerMask;
                AddLeaf(leaf);
            }
        }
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
            if (parent.Child1 == leaf)
            {
                sibling = parent.Child2;
            }
            else
            {
                sibling = parent.Child1;
            }

            if (grandParent != null)//parent is not root
            {
                //destroy parent and connect sibling to grandparent
                if (grandParent.Child1 == parent)
                {
                    grandParent.Child1 = sibling;
                }
                else
                {
                    grandParent.Child2 = sibling;
                }
                sibling.Parent = grandParent;
                RecycleNode(parent);

                //adjust ancestor bounds
                WalkUpAndFix(grandParent);
            }
            else
            {
                _root = sibling;
                sibling.Parent = null;
                RecycleNode(parent);
            }
        }
        private void WalkUpAndFix(Node node)
        {
            while (node != null)
            {
                node = Balance(node);
                Node child1 = node.Child1, child2 = node.Child2;
                node.Height = Mathx.Max(child1.Height, child2.Height) + 1;
                node.Bounds = Rect.BoundRects(child1.Bounds, child2.Bounds);
                node.LayerMask = child1.LayerMask | child2.LayerMask;
                node = node.Parent;
            }
        }
        private Node Balance(Node a)
        {
            if (a.IsLeaf || a.Height < 2)
            {
                return a;
            }

            Node b = a.Child1;
            Node c = a.Child2;
            int balance = c.Height - b.Height;

            //rotate C up, demote A to left
            if (balance > 1)
            {
                Node f = c.Child1, g = c.Child2;

                c.Child1 = a;
                c.Parent = a.Parent;
                a.Parent = c;

                if (c.Parent != null)
                {
                    if (c.Parent.Child1 == a)
                    {
                        c.Parent.Child1 = c;
                    }
                    else
                    {
                        c.Parent.Child2 = c;
                    }
                }
                else //C was root
                {
                    _root = c;
                }

                if (f.Height > g.Height) //F > G, move F to left (A)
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
                else //G > F, move G to left (A)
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

            //rotate B up, demote A to right
            if (balance < -1)
            {
                Node d = b.Child1, e = b.Child2;

                b.Child1 = a;
                b.Parent = a.Parent;
                a.Parent = b;

                if (b.Parent != null)
                {
                    if (b.Parent.Child1 == a)
                    {
                        b.Parent.Child1 = b;
                    }
                    else
                    {
                        b.Parent.Child2 = b;
                    }
                }
                else //B was root
                {
                    _root = b;
                }

                if (d.Height > e.Height) //D > E, move D to right (A)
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
                else //E > D, move E to right (A)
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
        #endregion

        #region Private getters
        private Node GetLeaf(Geo<TObj, TPos> geo)
        {
            return GetLeaf(geo.Object, geo.Position, 1u << geo.Layer);
        }
        private Node GetLeaf(TObj obj, TPos pos, uint layerMask)
        {
            if (_root != null)
            {
                Rect posBounds = _posTester.GetPosBoundingRect(pos);
                using (var stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);
                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if (node.MatchesLayerMask(layerMask) && node.Bounds.Contains(posBounds))
                        {
                            if (node.IsLeaf)
                            {
                                if (node.Geo.Object.Equals(obj) && node.Geo.Position.Equals(pos))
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
                }
            }
            return null;
        }
        private Node GetLeaf(TObj obj, uint layerMask)
        {
            if (_root != null)
            {
                using (var stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);
                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if (node.MatchesLayerMask(layerMask))
                        {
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
                }
            }
            return null;
        }
        private Node GetLeaf(TPos pos, uint layerMask)
        {
            if (_root != null)
            {
                using (var stack = TempStack<Node>.Alloc())
                {
                    stack.Push(_root);
                    Rect posBounds = _posTester.GetPosBoundingRect(pos);
                    while (stack.Count > 0)
                    {
                        Node node = stack.Pop();
                        if (node.MatchesLayerMask(layerMask) && node.Bounds.Contains(posBounds))
                        {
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
                }
            }
            return null;
        }
        #endregion

        #region Node pooling methods
        private Node AllocateNode(Geo<TObj, TPos> geo, out int key)
        {
            Node node;
            //pull node from free list
            if (_recycledNodes.Count > 0)
            {
                node = _recycledNodes.Pop();
            }
            else
            {
                AddRecycledNodes(31);
                node = new Node();
            }

            //set new key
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
            //pull node from free list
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
        private void RecycleNode(Node node)
        {
            if (node.IsLeaf)
            {
                _leaves.Remove(node.Key);
            }
            node.Clear();
            _recycledNodes.Push(node);
        }
        private void AddRecycledNodes(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                _recycledNodes.Push(new Node());
            }
        }
        private static Rect GetLeafBounds(TPos pos, IShapeTester<I2DShape, TPos> posTester)
        {
            Rect posBounds = posTester.GetPosBoundingRect(pos);
            float edgeSize = Mathx.Min(posBounds.Width, posBounds.Height);
            float inflation = edgeSize * 0.5f;
            return posBounds.Inflate(inflation, inflation);
        }
        #endregion
        #endregion
    }
}
