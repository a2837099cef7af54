/*
 * Stores a width-by-height grid of booleans as a binary space-partition tree placed in world space
 * by an offset and a scale, so shape searches can find or test cells. BoolGrid owns the root node,
 * bounds-checks single-cell access and hands every operation to the root. Each BoolGridNode either
 * holds one value for its whole region or has two children that halve its longer side, and it
 * keeps true and false cell counts that let queries skip subtrees. Set walks down to the cell,
 * adds the count changes on the way back up, and splits constant nodes or collapses nodes that
 * have become uniform. Queries use the shared IShapeTester to skip children the search cannot
 * reach, then subdivide constant leaves along the same split lines to list matching cells.
 */
using Halfling.Performance;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Geometry.Containers.Dim2
{
    public partial class BoolGrid
    {
        /// <summary>
        /// Reads or writes one cell by grid coordinates. A point outside the region built by the
        /// constructor throws ArgumentOutOfRangeException before the tree is touched.
        /// </summary>
        public bool this[int x, int y]
        {
            get
            {
                if (!_region.Contains(new IntVector2D(x, y)))
                {
                    throw new ArgumentOutOfRangeException();
                }
                return _root.Get(x, y);
            }
            set
            {
                if (!_region.Contains(new IntVector2D(x, y)))
                {
                    throw new ArgumentOutOfRangeException();
                }
                // The root adjusts its own counts while it recurses, so the count differences it
                // reports are not needed here.
                _root.Set(x, y, value, out _, out _);
            }
        }
        public BoolGrid(int width, int height, Vector2D offset, Vector2D scale, bool initValue)
            : this(width, height, offset, scale, initValue, ShapeTester<IShape, Rect>.Default)
        {
        }

        public BoolGrid(Fast2DArray<bool> initValues, Vector2D offset, Vector2D scale)
            : this(initValues, offset, scale, ShapeTester<IShape, Rect>.Default)
        {
        }

        /// <summary>
        /// The grid starts as one constant leaf covering the whole region, so building it costs the
        /// same whatever the width and height.
        /// </summary>
        public BoolGrid(int width, int height, Vector2D offset, Vector2D scale, bool initValue, IShapeTester<IShape, Rect> tester)
        {
            if (tester == null)
            {
                throw new ArgumentNullException(nameof(tester));
            }
            // Cell coordinates always start at (0, 0), and world placement comes only from offset
            // and scale.
            _region = new IntRect(0, 0, width, height);
            _offset = offset;
            _scale = scale;
            _tester = tester;
            _root = new BoolGridNode(_region, offset, scale, initValue, tester);
        }

        /// <summary>
        /// The region takes its size from initValues. The root then scans the array and creates
        /// child nodes only where the values are mixed.
        /// </summary>
        public BoolGrid(Fast2DArray<bool> initValues, Vector2D offset, Vector2D scale, IShapeTester<IShape, Rect> tester)
        {
            if (initValues == null)
            {
                throw new ArgumentNullException(nameof(initValues));
            }
            if (tester == null)
            {
                throw new ArgumentNullException(nameof(tester));
            }
            _region = new IntRect(0, 0, initValues.Width, initValues.Height);
            _offset = offset;
            _scale = scale;
            _tester = tester;
            _root = new BoolGridNode(_region, offset, scale, initValues, tester);
        }

        /// <summary>
        /// Creates an array the size of the region and fills it through CopyTo with no shift.
        /// </summary>
        public Fast2DArray<bool> ToArray()
        {
            var arr = new Fast2DArray<bool>(_region.Width, _region.Height);
            CopyTo(0, 0, arr);
            return arr;
        }

        /// <summary>
        /// Writes each cell to array[cellX + x, cellY + y], so x and y move where the grid lands in
        /// the destination. The array must be large enough to hold the shifted region.
        /// </summary>
        public void CopyTo(int x, int y, Fast2DArray<bool> array)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            _root.CopyTo(x, y, array);
        }

        /// <summary>
        /// Replaces the whole tree with a single constant leaf, so the old nodes are dropped in one
        /// step whatever their number.
        /// </summary>
        public void Clear(bool value)
        {
            _root = new BoolGridNode(_region, _offset, _scale, value, _tester);
        }

        /// <summary>
        /// cells chooses which value to match: true asks about true cells and false asks about
        /// false cells. The result is true when at least one cell with that value meets the search.
        /// </summary>
        public bool IntersectsWith(IShape search, bool cells)
        {
            return _tester.SearchIntersectsWithPos(search, _root.Rect) && // Quick test to see if it's in the node at all
                   _root.IntersectsWith(search, cells); // Thorough check to make sure part of the search is in our region
        }

        public bool IsWithin(IShape search, bool cells)
        {
            // With no cells of the requested value, none can lie outside the search, so the answer
            // is true without consulting the shape.
            if (cells && _root.TrueCount == 0)
            {
                return true;
            }
            else if (!cells && _root.FalseCount == 0)
            {
                return true;
            }
            else
            {
                // Otherwise every cell of the requested value must lie inside the search, and the
                // root's rect must at least meet the search before the tree is walked.
                return _tester.SearchIntersectsWithPos(search, _root.Rect) && // Quick test to see if it's in the node at all
                       _root.IsWithin(search, cells); // Thorough check to make sure part of the search is in our region
            }
        }

        /// <summary>
        /// Returns the coordinates of cells with the requested value that the search touches. The
        /// tree walk happens during this call, but the Union chain it returns is only evaluated
        /// when enumerated.
        /// </summary>
        public IEnumerable<IntVector2D> FindIntersectsWith(IShape search, bool cells)
        {
            // If the search misses the root rect entirely, no node is visited.
            if (_tester.SearchIntersectsWithPos(search, _root.Rect))
            {
                return _root.FindIntersectsWith(search, cells);
            }
            else
            {
                return Enumerable.Empty<IntVector2D>();
            }
        }

        /// <summary>
        /// Works like FindIntersectsWith but keeps only cells whose whole world rect lies inside
        /// the search.
        /// </summary>
        public IEnumerable<IntVector2D> FindWithin(IShape search, bool cells)
        {
            if (_tester.SearchIntersectsWithPos(search, _root.Rect))
            {
                return _root.FindWithin(search, cells);
            }
            else
            {
                return Enumerable.Empty<IntVector2D>();
            }
        }

        private partial class BoolGridNode
        {
            // This is a quad tree where each node is either all the same value, or it is split into two children
            // to store the mixed values. Rather than spliting into four children, if a node is taller than it is
            // wide, it gets split into an upper and lower node, and if it is wider than it is tall, it gets split
            // into a left and right node.
            // This trades off some number of nodes (and thus search operations) in exchange for having simpler
            // operations to split a node by one half rather than by three quarters.

            public BoolGridNode(IntRect region, Vector2D offset, Vector2D scale, bool value, IShapeTester<IShape, Rect> tester)
            {
                // Creates the node to be the whole region all with the same value.
                _region = region;
                _offset = offset;
                _scale = scale;
                Rect = GetRect(region);
                // Uses the same test as SplitRegion, so the query methods can read the split
                // direction from this flag and compare against the matching child edges. A square
                // region counts as not vertical and is split into left and right halves.
                _isVertical = region.Height > region.Width;
                _value = value;
                _leftOrTopNode = null;
                _rightOrBottomNode = null;
                _tester = tester;
                // A constant node puts its whole area on one side; for example, a 3 by 2 region
                // set to true gets TrueCount 6 and FalseCount 0.
                if (value)
                {
                    TrueCount = region.Area;
                    FalseCount = 0;
                }
                else
                {
                    TrueCount = 0;
                    FalseCount = region.Area;
                }
            }

            /// <summary>
            /// values is the full grid array, indexed in grid coordinates, and each node reads only
            /// the cells inside its own region.
            /// </summary>
            public BoolGridNode(IntRect region, Vector2D offset, Vector2D scale, Fast2DArray<bool> values, IShapeTester<IShape, Rect> tester)
            {
                // Creates the node to hold the values. Count the actual number of true and false (some of the values may be all the same)
                // and then decides whether or not to split it into two children.

                _region = region;
                _offset = offset;
                _scale = scale;
                Rect = GetRect(region);
                _tester = tester;
                _isVertical = region.Height > region.Width;
                // Every node counts its own region again, so each cell is scanned once for each
                // level of the tree above and including its leaf.
                TrueCount = CountTrue(region, values);
                FalseCount = region.Area - TrueCount;
                // A node is a leaf exactly when one of its counts is zero, and a null _value marks
                // a mixed node.
                if (TrueCount == 0)
                {
                    _value = false;
                }
                else if (FalseCount == 0)
                {
                    _value = true;
                }
                else
                {
                    _value = null;
                }

                if (!_value.HasValue)
                {
                    // The region can't be all the same value so split it into children.
                    SplitRegion(region, out IntRect r1, out IntRect r2);
                    // Both children recurse over the same array and stop once their region is
                    // uniform. A one-cell region is always uniform, so the recursion ends.
                    _leftOrTopNode = new BoolGridNode(r1, offset, scale, values, tester);
                    _rightOrBottomNode = new BoolGridNode(r2, offset, scale, values, tester);
                }
                else
                {
                    _leftOrTopNode = null;
                    _rightOrBottomNode = null;
                }
            }

            /// <summary>
            /// Walks down mixed nodes, at each step picking the child whose region holds the point,
            /// until a constant node supplies the value. The caller has already checked that the
            /// point is inside the grid.
            /// </summary>
            public bool Get(int x, int y)
            {
                if (!_value.HasValue)
                {
                    // Only the first child's region is tested; a point outside it is sent to the
                    // second child, since the two halves together cover the parent.
                    if (_leftOrTopNode._region.Contains(new IntVector2D(x, y)))
                    {
                        return _leftOrTopNode.Get(x, y);
                    }
                    else
                    {
                        return _rightOrBottomNode.Get(x, y);
                    }
                }
                else
                {
                    return _value.Value;
                }
            }

            public void Set(int x, int y, bool value, out int trueDiff, out int falseDiff)
            {
                // The current value is whatever value this node has. If this node already has the same
                // value as what we are setting nothing needs to change. Otherwise the change gets passed
                // down to the child node. The meaning of trueDiff and falseDiff is what the new true/false
                // counts will be compared to the current values. So if this node has a constant value, and
                // we change one cell to the other value, the diff will be -1 or +1. Otherwise the new diffs
                // get passed up and added to the current diffs.

                if (_value == true)
                {
                    if (!value)
                    {
                        trueDiff = -1;
                        falseDiff = 1;
                    }
                    else
                    {
                        trueDiff = 0;
                        falseDiff = 0;
                    }
                }
                else if (_value == false)
                {
                    if (value)
                    {
                        trueDiff = 1;
                        falseDiff = -1;
                    }
                    else
                    {
                        trueDiff = 0;
                        falseDiff = 0;
                    }
                }
                else
                {
                    if (_leftOrTopNode._region.Contains(new IntVector2D(x, y)))
                    {
                        _leftOrTopNode.Set(x, y, value, out trueDiff, out falseDiff);
                    }
                    else
                    {
                        _rightOrBottomNode.Set(x, y, value, out trueDiff, out falseDiff);
                    }
                }

                // Counts are updated before the node's state is decided again, so the tests below
                // already see the cell's new value.
                TrueCount += trueDiff;
                FalseCount += falseDiff;

                // In the weird case where the only non-matching cell got changed, make this constant valued again. Otherwise split it
                // because it has more than one value.
		if (TrueCount == 0)
                {
                    _value = false;
                }
                else if (FalseCount == 0)
                {
                    _value = true;
                }
                else
                {
                    _value = null;
                }
                if (!_value.HasValue)
                {
                    // Children exist only if the node was already mixed before this call. A null
                    // child here means the node was constant until now and must be split.
                    if (_leftOrTopNode == null)
                    {
                        // Create child nodes with one cell of the opposite value. The call recursively
                        // to set the requested cell to the desired value, which will possibly cause further
                        // splitting.
                        bool v = (TrueCount == 1 && FalseCount == 1) ? !value : (TrueCount != 1);
                        SplitRegion(_region, out IntRect r1, out IntRect r2);
                        _leftOrTopNode = new BoolGridNode(r1, _offset, _scale, v, _tester);
                        _rightOrBottomNode = new BoolGridNode(r2, _offset, _scale, v, _tester);

                        if (_leftOrTopNode._region.Contains(new IntVector2D(x, y)))
                        {
                            // Setting the cell to !v inside the new child repeats the split there
                            // until a one-cell node holds the new value. In the example, the half
                            // covering x=2..3 reaches TrueCount 1 and FalseCount 1, so it splits
                            // into two false cells and sets x=2 to true. The diffs are discarded
                            // because this node's counts already include the change.
                            _leftOrTopNode.Set(x, y, !v, out _, out _);
                        }
                        else
                        {
                            _rightOrBottomNode.Set(x, y, !v, out _, out _);
                        }
                    }
                }
                else
                {
                    // The node is uniform again, so its children are dropped. For example,
                    // flipping the only true cell back to false turns the node back into a single
                    // false leaf.
                    _leftOrTopNode = null;
                    _rightOrBottomNode = null;
                }
            }

            /// <summary>
            /// A leaf writes its constant into every cell of its region, shifted by (x, y). A mixed
            /// node lets each child write its own half, and the halves never overlap.
            /// </summary>
            public void CopyTo(int x, int y, Fast2DArray<bool> array)
            {
                if (!_value.HasValue)
                {
                    _leftOrTopNode.CopyTo(x, y, array);
                    _rightOrBottomNode.CopyTo(x, y, array);
                }
                else
                {
                    for (var y2 = _region.Top; y2 < _region.Bottom; y2++)
                    {
                        for (var x2 = _region.Left; x2 < _region.Right; x2++)
                        {
                            array[x2 + x, y2 + y] = _value.Value;
                        }
                    }
                }
            }

            /// <summary>
            /// Expects the caller to have found that the search meets this node's rect, and returns
            /// whether any cell of the requested value does too.
            /// </summary>
            public bool IntersectsWith(IShape search, bool cells)
            {
                // A node with no cells of the requested value has nothing to report. This check
                // also stops descent into leaves holding only the other value.
                if (cells && TrueCount == 0)
                {
                    return false;
                }
                if (!cells && FalseCount == 0)
                {
                    return false;
                }

                if (!_value.HasValue)
                {
                    // This node has multiple values. Does the search intersect the region part this node covers.
                    // Split the search to see if it's all in one child.
                    if (_isVertical)
                    {
                        // A child is visited only if the tester does not place the search entirely
                        // beyond that child's edge at the split line. The second child is tried
                        // only when the first finds nothing.
                        if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom) &&
                            _leftOrTopNode.IntersectsWith(search, cells))
                        {
                            return true;
                        }
                        if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top) &&
                            _rightOrBottomNode.IntersectsWith(search, cells))
                        {
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right) &&
                            _leftOrTopNode.IntersectsWith(search, cells))
                        {
                            return true;
                        }
                        if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left) &&
                            _rightOrBottomNode.IntersectsWith(search, cells))
                        {
                            return true;
                        }
                        return false;
                    }
                }
                else
                {
                    // This node has already been tested for intersecting in the recursion somewhere above, so
                    // it does.
                    return true;
                }
            }

            /// <summary>
            /// Returns whether every cell of the requested value in this node lies inside the
            /// search. A node with none of them returns false; the grid-level IsWithin handles the
            /// case of none anywhere before calling in.
            /// </summary>
            public bool IsWithin(IShape search, bool cells)
            {
                if (cells && TrueCount == 0)
                {
                    return false;
                }
                if (!cells && FalseCount == 0)
                {
                    return false;
                }

                if (_value.HasValue)
                {
                    // After the count checks, a constant leaf here holds only matching cells, so
                    // its whole rect must be contained in the search.
                    return _tester.SearchContainsPos(search, Rect);
                }
                else
                {
                    // This node has multiple values. Does the search intersect the region part this node covers.
                    // Split the search to see if it's all in one child.
                    if (_isVertical)
                    {
                        // When the search lies entirely below the top child, none of that child is
                        // inside it, so any matching cell there fails the test. Otherwise the
                        // child is checked recursively, and the same rule is applied to the other
                        // child and to the left/right case below.
                        if (_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom)
                            ? (cells ? _leftOrTopNode.TrueCount : _leftOrTopNode.FalseCount) > 0
                            : !_leftOrTopNode.IsWithin(search, cells))
                        {
                            return false;
                        }
                        if (_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top)
                            ? (cells ? _rightOrBottomNode.TrueCount : _rightOrBottomNode.FalseCount) > 0
                            : !_rightOrBottomNode.IsWithin(search, cells))
                        {
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        if (_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right)
                            ? (cells ? _leftOrTopNode.TrueCount : _leftOrTopNode.FalseCount) > 0
                            : !_leftOrTopNode.IsWithin(search, cells))
                        {
                            return false;
                        }
                        if (_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left)
                            ? (cells ? _rightOrBottomNode.TrueCount : _rightOrBottomNode.FalseCount) > 0
                            : !_rightOrBottomNode.IsWithin(search, cells))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }

            /// <summary>
            /// Expects the search to meet this node's rect. Children the search cannot reach are
            /// skipped and the rest are combined with Union; because sibling regions don't overlap,
            /// Union's duplicate removal never loses a coordinate.
            /// </summary>
            public IEnumerable<IntVector2D> FindIntersectsWith(IShape search, bool cells)
            {
                if (cells && TrueCount == 0)
                {
                    return Enumerable.Empty<IntVector2D>();
                }
                if (!cells && FalseCount == 0)
                {
                    return Enumerable.Empty<IntVector2D>();
                }

                if (!_value.HasValue)
                {
                    // This node has multiple values. Does the search intersect the region part this node covers.
                    // Split the search to see if it's all in one child.
                    if (_isVertical)
                    {
                        var result = Enumerable.Empty<IntVector2D>();
                        if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom))
                        {
                            result = result.Union(_leftOrTopNode.FindIntersectsWith(search, cells));
                        }
                        if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top))
                        {
                            result = result.Union(_rightOrBottomNode.FindIntersectsWith(search, cells));
                        }
                        return result;
                    }
                    else
                    {
                        var result = Enumerable.Empty<IntVector2D>();
                        if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right))
                        {
                            result = result.Union(_leftOrTopNode.FindIntersectsWith(search, cells));
                        }
                        if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left))
                        {
                            result = result.Union(_rightOrBottomNode.FindIntersectsWith(search, cells));
                        }
                        return result;
                    }
                }
                else
                {
                    // This node has already been tested for intersecting in the recursion somewhere above, so
                    // it does.
                    return GetAllIntersecting(search, _region, Rect);
                }
            }

            /// <summary>
            /// Works like FindIntersectsWith, except that leaf cells count only when their whole
            /// rect lies inside the search.
            /// </summary>
            public IEnumerable<IntVector2D> FindWithin(IShape search, bool cells)
            {
                if (cells && TrueCount == 0)
                {
                    return Enumerable.Empty<IntVector2D>();
                }
                if (!cells && FalseCount == 0)
                {
                    return Enumerable.Empty<IntVector2D>();
                }

                if (!_value.HasValue)
                {
                    // This node has multiple values. Does the search intersect the region part this node covers.
                    // Split the search to see if it's all in one child.
                    if (_isVertical)
                    {
                        var result = Enumerable.Empty<IntVector2D>();
                        if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom))
                        {
                            result = result.Union(_leftOrTopNode.FindWithin(search, cells));
                        }
                        if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top))
                        {
                            result = result.Union(_rightOrBottomNode.FindWithin(search, cells));
                        }
                        return result;
                    }
                    else
                    {
                        var result = Enumerable.Empty<IntVector2D>();
                        if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right))
                        {
                            result = result.Union(_leftOrTopNode.FindWithin(search, cells));
                        }
                        if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left))
                        {
                            result = result.Union(_rightOrBottomNode.FindWithin(search, cells));
                        }
                        return result;
                    }
                }
                else
                {
                    // This node has already been tested for intersecting in the recursion somewhere above, so
                    // it does.
                    return GetAllWithin(search, _region, Rect);
                }
            }

            /// <summary>
            /// Maps a grid region to world space by scaling and then offsetting. For example, X 2,
            /// Y 3, width 4, height 1 with scale (0.5, 2) and offset (10, 0) gives a rect at (11,
            /// 6) of size 2 by 2.
            /// </summary>
            private Rect GetRect(IntRect region)
            {
                return new Rect(region.X * _scale.X + _offset.X,
                                region.Y * _scale.Y + _offset.Y,
                                region.Width * _scale.X,
                                region.Height * _scale.Y);
            }

            /// <summary>
            /// Gives the world y of a grid row boundary using the same transform as GetRect, so
            /// split lines meet the child rects exactly. For example, split 3 with scale.Y 2 and
            /// offset.Y 1 gives 7.
            /// </summary>
            private float GetVertical(int split)
            {
                return split * _scale.Y + _offset.Y;
            }

            private float GetHorizontal(int split)
            {
                return split * _scale.X + _offset.X;
            }

            /// <summary>
            /// Lists the cells of a constant leaf that the search touches by halving region and
            /// rect together, in the same way nodes are split.
            /// </summary>
            private IEnumerable<IntVector2D> GetAllIntersecting(IShape search, IntRect region, Rect rect)
            {
                // Ended up in an invalid region.
                if (region.Width == 0 || region.Height == 0)
                {
                    return Enumerable.Empty<IntVector2D>();
                }

                // If the search contains the whole rect, every cell in the region qualifies with
                // no further tests.
                if (_tester.SearchContainsPos(search, rect))
                {
                    return GetAll(region);
                }
                else if (region.Area == 1)
                {
                    // A single cell reached here was not ruled out by any side test on the way
                    // down, so it is reported as touched.
                    return new[] { new IntVector2D(region.X, region.Y) };
                }
                else
                {
                    // Uses the integer SplitRegion overload, whose split coordinate equals the
                    // second child's left or top edge in the other overload, so these sub-regions
                    // follow the node boundaries.
                    SplitRegion(region, out int split, out bool isVertical);
                    if (isVertical)
                    {
                        var result = Enumerable.Empty<IntVector2D>();
                        float v = GetVertical(split);
                        if (!_tester.SearchIsBelow(search, v))
                        {
                            // Each half is cut from the parent rect at the world line v, so the
                            // two halves share that edge exactly.
                            var r1 = IntRect.FromEdges(region.Left, region.Top, region.Right, split);
                            var rect1 = Halfling.Geometry.Rect.FromEdges(rect.Left, rect.Top, rect.Right, v);
                            result = result.Union(GetAllIntersecting(search, r1, rect1));
                        }
                        if (!_tester.SearchIsAbove(search, v))
                        {
                            var r2 = IntRect.FromEdges(region.Left, split, region.Right, region.Bottom);
                            var rect2 = Halfling.Geometry.Rect.FromEdges(rect.Left, v, rect.Right, rect.Bottom);
                            result = result.Union(GetAllIntersecting(search, r2, rect2));
                        }
                        return result;
                    }
                    else
                    {
                        var result = Enumerable.Empty<IntVector2D>();
                        float h = GetHorizontal(split);
                        if (!_tester.SearchIsRightOf(search, h))
                        {
                            var r1 = IntRect.FromEdges(region.Left, region.Top, split, region.Bottom);
                            var rect1 = Halfling.Geometry.Rect.FromEdges(rect.Left, rect.Top, h, rect.Bottom);
                            result = result.Union(GetAllIntersecting(search, r1, rect1));
                        }
                        if (!_tester.SearchIsLeftOf(search, h))
                        {
                            var r2 = IntRect.FromEdges(split, region.Top, region.Right, region.Bottom);
                            var rect2 = Halfling.Geometry.Rect.FromEdges(h, rect.Top, rect.Right, rect.Bottom);
                            result = result.Union(GetAllIntersecting(search, r2, rect2));
                        }
                        return result;
                    }
                }
            }

            /// <summary>
            /// Works like GetAllIntersecting, but a one-cell region counts only when the search
            /// contains its whole rect, so partly covered cells are left out.
            /// </summary>
            private IEnumerable<IntVector2D> GetAllWithin(IShape search, IntRect region, Rect rect)
            {
                // Ended up in an invalid region.
                if (region.Width == 0 || region.Height == 0)
                {
                    return Enumerable.Empty<IntVector2D>();
                }

                if (_tester.SearchContainsPos(search, rect))
                {
                    return GetAll(region);
                }
                else if (region.Area > 1)
                {
                    SplitRegion(region, out int split, out bool isVertical);
                    if (isVertical)
                    {
                        var result = Enumerable.Empty<IntVector2D>();
                        float v = GetVertical(split);
                        if (!_tester.SearchIsBelow(search, v))
                        {
                            var r1 = IntRect.FromEdges(region.Left, region.Top, region.Right, split);
                            var rect1 = Halfling.Geometry.Rect.FromEdges(rect.Left, rect.Top, rect.Right, v);
                            result = result.Union(GetAllWithin(search, r1, rect1));
                        }
                        if (!_tester.SearchIsAbove(search, v))
                        {
                            var r2 = IntRect.FromEdges(region.Left, split, region.Right, region.Bottom);
                            var rect2 = Halfling.Geometry.Rect.FromEdges(rect.Left, v, rect.Right, rect.Bottom);
                            result = result.Union(GetAllWithin(search, r2, rect2));
                        }
                        return result;
                    }
                    else
                    {
                        var result = Enumerable.Empty<IntVector2D>();
                        float h = GetHorizontal(split);
                        if (!_tester.SearchIsRightOf(search, h))
                        {
                            var r1 = IntRect.FromEdges(region.Left, region.Top, split, region.Bottom);
                            var rect1 = Halfling.Geometry.Rect.FromEdges(rect.Left, rect.Top, h, rect.Bottom);
                            result = result.Union(GetAllWithin(search, r1, rect1));
                        }
                        if (!_tester.SearchIsLeftOf(search, h))
                        {
                            var r2 = IntRect.FromEdges(split, region.Top, region.Right, region.Bottom);
                            var rect2 = Halfling.Geometry.Rect.FromEdges(h, rect.Top, rect.Right, rect.Bottom);
                            result = result.Union(GetAllWithin(search, r2, rect2));
                        }
                        return result;
                    }
                }
                else
                {
                    // A single cell reaching this point is not fully inside the search, so it is
                    // excluded.
                    return Enumerable.Empty<IntVector2D>();
                }
            }

            /// <summary>
            /// Yields every coordinate of the region row by row from the top; Right and Bottom are
            /// exclusive bounds in these loops.
            /// </summary>
            private static IEnumerable<IntVector2D> GetAll(IntRect region)
            {
                for (var y = region.Top; y < region.Bottom; y++)
                {
                    for (var x = region.Left; x < region.Right; x++)
                    {
                        yield return new IntVector2D(x, y);
                    }
                }
            }

            /// <summary>
            /// For example, a region with X 0, width 5 and height 3 is wider than it is tall, so
            /// split = 0 + 5/2 = 2 and isSplitVertically is false.
            /// </summary>
            private static void SplitRegion(IntRect region, out int split, out bool isSplitVertically)
            {
                // Split the longer axis in half.
                if (region.Height > region.Width)
                {
                    isSplitVertically = true;
                    split = region.Y + region.Height / 2;
                }
                else
                {
                    isSplitVertically = false;
                    split = region.X + region.Width / 2;
                }
            }

            /// <summary>
            /// The second half takes the remainder so odd sizes are fully covered. Width 5 gives
            /// halves of 2 and 3 starting at X 0 and X 2, which matches the integer overload's
            /// split of 2.
            /// </summary>
            private static void SplitRegion(IntRect region, out IntRect leftOrTopRegion, out IntRect rightOrBottomRegion)
            {
                // Split the longer axis in half.
                if (region.Height > region.Width)
                {
                    leftOrTopRegion = new IntRect(region.Left,
                                                  region.Top,
                                                  region.Width,
                                                  region.Height / 2);
                    rightOrBottomRegion = new IntRect(region.Left,
                                                      region.Top + region.Height / 2,
                                                      region.Width,
                                                      region.Height - region.Height / 2);
                }
                else
                {
                    leftOrTopRegion = new IntRect(region.Left,
                                                  region.Top,
                                                  region.Width / 2,
                                                  region.Height);
                    rightOrBottomRegion = new IntRect(region.Left + region.Width / 2,
                                                      region.Top,
                                                      region.Width - region.Width / 2,
                                                      region.Height);
                }
            }

            /// <summary>
            /// Counts the true cells of values that fall inside region, reading values in grid
            /// coordinates.
            /// </summary>
            private static int CountTrue(IntRect region, Fast2DArray<bool> values)
            {
                int count = 0;
                for (var y = region.Top; y < region.Bottom; y++)
                {
                    for (var x = region.Left; x < region.Right; x++)
                    {
                        if (values[x, y])
                        {
                            count++;
                        }
                    }
                }
                return count;
            }
        }
    }
}
