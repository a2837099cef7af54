/*
 * Stores a rectangular grid of booleans as a binary space-partitioning tree in which any area
 * whose cells all share one value collapses to a single node, and answers shape queries against
 * those cells in world space. BoolGrid holds the root BoolGridNode and checks indices, while each
 * node keeps its grid region, a world Rect derived from offset and scale, either a uniform value
 * or two children, and cached counts of its true and false cells. Writes go through Set, which
 * walks down to the cell, updates the counts on the way back up, and splits or merges nodes so
 * that a node has children only while its cells are mixed. Queries use the counts to skip areas
 * with no cells of the wanted value, and use the IShapeTester side tests at each split line to
 * skip any half the shape cannot reach.
 */
using Halfling.Performance;

namespace Halfling.Geometry.Containers.Dim2 {
    
    /// <summary>
    /// Represents a grid of cells that may be set returned.
    /// </summary>
    public class BoolGrid {

        /// <summary>
        /// Replaced as a whole by Clear; otherwise this same root is changed in place by the
        /// indexer setter.
        /// </summary>
        private BoolGridNode _root; // root of the tree
        /// <summary>
        /// Cells from (0,0) with the grid's width and height; every index and every query is
        /// bounded by it.
        /// </summary>
        private readonly IntRect _region;

        // transform that application uses to go from grid coordinates to world coordinates
        private readonly Vector2D _offset;
        /// <summary>
        /// Kept so Clear can build a new root with the same world mapping; each node also holds its
        /// own copy.
        /// </summary>
        private readonly Vector2D _scale;

        /// <summary>
        /// Decides how an IShape relates to a world Rect or to a split line; every node shares this
        /// one instance.
        /// </summary>
        private readonly IShapeTester<IShape, Rect> _tester;

        /// <summary>
        /// Reads and writes one cell in grid coordinates; a cell outside the region throws
        /// ArgumentOutOfRangeException before the tree is touched.
        /// </summary>
        public bool this[int x, int y] {
            get {
                
                if (!_region.Contains(new IntVector2D(x, y))) {
                    throw new System.ArgumentOutOfRangeException();
                }

                // The root descends until it reaches a node with a single value, so a read costs
                // at most the depth of the tree.
                return _root.Get(x, y);
                
            }

            set {
                if (!_region.Contains(new IntVector2D(x, y))) {
                    throw new System.ArgumentOutOfRangeException();
                }

                // The root updates its own counts inside Set, so the differences it reports are
                // not needed here.
                int trueDiff, falseDiff;
                _root.Set(x, y, value, out trueDiff, out falseDiff);
                
            }
        }


        /// <summary>
        /// Both short overloads use ShapeTester.Default for the shape tests; the second takes the
        /// grid's size from the array.
        /// </summary>
        public BoolGrid(int width, int height, Vector2D offset, Vector2D scale, bool initValue) : this(width, height, offset, scale, initValue, ShapeTester<IShape, Rect>.Default) {}
        public BoolGrid(Fast2DArray<bool> initValues, Vector2D offset, Vector2D scale) : this(initValues, offset, scale, ShapeTester<IShape, Rect>.Default) {}
        

        /// <summary>
        /// Starts the tree as one node covering the whole grid with initValue; it only splits when
        /// a later write makes some cell differ.
        /// </summary>
        public BoolGrid(int width, int height, Vector2D offset, Vector2D scale, bool initValue, IShapeTester<IShape, Rect> tester) {
            if (tester == null) {
                throw new System.ArgumentNullException(nameof(tester));
            }

            _region = new IntRect(0, 0, width, height);
            _offset = offset;
            _scale = scale;
            _tester = tester;

            _root = new BoolGridNode(_region, offset, scale, initValue, tester);
        }
        /// <summary>
        /// Builds the tree from the array's contents, splitting only where cells differ, so a
        /// uniform array yields a single node.
        /// </summary>
        public BoolGrid(Fast2DArray<bool> initValues, Vector2D offset, Vector2D scale, IShapeTester<IShape, Rect> tester) {
            if (initValues == null) {
                throw new System.ArgumentNullException(nameof(initValues));
            }

            if (tester == null) {
                throw new System.ArgumentNullException(nameof(tester));
            }

            _region = new IntRect(0, 0, initValues.Width, initValues.Height);
            _offset = offset;
            _scale = scale;
            _tester = tester;

            _root = new BoolGridNode(_region, offset, scale, initValues, tester);
        }

        /// <summary>
        /// Returns a new array of the grid's size filled from the tree, with no offset.
        /// </summary>
        public Fast2DArray<bool> ToArray() {
            var array = new Fast2DArray<bool>(_region.Width, _region.Height);

            CopyTo(0, 0, array);
            return array;
        }

        /// <summary>
        /// Writes cell (i, j) to array[i + x, j + y], so x and y shift the grid inside a larger
        /// destination array; the array has to be big enough to hold the shifted grid.
        /// </summary>
        public void CopyTo(int x, int y, Fast2DArray<bool> array) {
            if (array == null) {
                throw new System.ArgumentNullException(nameof(array));
            }

            _root.CopyTo(x, y, array);
        }
        

        /// <summary>
        /// Discards the whole tree and starts again with one node holding value, which takes
        /// constant work instead of setting each cell in turn.
        /// </summary>
        public void Clear(bool value) {
            _root = new BoolGridNode(_region, _offset, _scale, value, _tester);

        }


        /// <summary>
        /// Tells whether any cell equal to cells touches the shape; the root's world Rect is tested
        /// against the shape once here, and nodes below only test their split lines.
        /// </summary>
        public bool IntersectsWith(IShape search, bool cells) {
            if (_tester.SearchIntersectsWithPos(search, _root.Rect)) {
                return _root.IntersectsWith(search, cells);
            }
            return false;
        }

        

        /// <summary>
        /// Tells whether every cell equal to cells lies inside the shape; a grid with no such cells
        /// is true at once, and a shape that misses the root's Rect is false because the matching
        /// cells then lie outside it.
        /// </summary>
        public bool IsWithin(IShape search, bool cells) {
            if (cells && _root.TrueCount==0) {
                return true;
            }

            if (!cells && _root.FalseCount == 0) {
                return true;
            }

            if (_tester.SearchIntersectsWithPos(search, _root.Rect)) {
                return _root.IsWithin(search, cells);
            }
            return false;
        }


        /// <summary>
        /// Lists the grid coordinates of cells equal to cells that touch the shape; the lists are
        /// built from deferred LINQ unions and iterators, so the cells themselves are produced when
        /// the result is enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IntVector2D> FindIntersectsWith(IShape search, bool cells) {
            if (_tester.SearchIntersectsWithPos(search, _root.Rect)) {
                return _root.FindIntersectsWith(search, cells);
            }

            return Collections.EmptyEnumerable<IntVector2D>.Instance;
        }

        /// <summary>
        /// Like FindIntersectsWith, but keeps only cells whose whole world rectangle the shape
        /// contains.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IntVector2D> FindWithin(IShape search, bool cells) {
            if (_tester.SearchIntersectsWithPos(search, _root.Rect)) {
                return _root.FindWithin(search, cells);
            }

            return Collections.EmptyEnumerable<IntVector2D>.Instance;
        }



        /// <summary>
        /// A node covers an integer region and its world Rect; _value holds the shared value when
        /// all its cells agree, and otherwise is null with both children set, each child covering
        /// one half of the region split along its longer side.
        /// </summary>
        private class BoolGridNode {

            private readonly Rect _rect;
            private IntRect _region;
            private readonly Vector2D _offset;
            private readonly Vector2D _scale;

            /// <summary>
            /// Non-null exactly when TrueCount or FalseCount is zero; Set and the array constructor
            /// both keep the children null in that case.
            /// </summary>
            private bool? _value;
            private BoolGridNode _leftOrTopNode;
            private BoolGridNode _rightOrBottomNode;

            private readonly IShapeTester<IShape, Rect> _tester;
            /// <summary>
            /// True when the region is taller than wide, meaning the children are the top and
            /// bottom halves; it uses the same test as SplitRegion so the query code picks the
            /// matching side tests.
            /// </summary>
            private readonly bool _isVertical;

            public Rect Rect => _rect;

            /// <summary>
            /// TrueCount plus FalseCount always equals the region's area; queries read these to
            /// skip subtrees with no wanted cells.
            /// </summary>
            public int TrueCount { get; private set; }
            public int FalseCount { get; private set; }

            /// <summary>
            /// Leaf constructor: one value for the whole region, with the counts taken from its
            /// area.
            /// </summary>
            public BoolGridNode(IntRect region, Vector2D offset, Vector2D scale, bool value, IShapeTester<IShape, Rect> tester) {
                // intialises an area that has a single value
                _region = region;
                _offset = offset;
                _scale = scale;
                _rect = GetRect(region);
                _value = value;
                _leftOrTopNode = null;
                _rightOrBottomNode = null;
                _tester = tester;
                _isVertical = region.Height > region.Width;

                // set the cache
                if (value) {
                    TrueCount = region.Area;
                    FalseCount = 0;
                } else {
                    TrueCount = 0;
                    FalseCount = region.Area;
                }
            }
            /// <summary>
            /// Recursive constructor: counts the trues in its region, stores a single value if they
            /// all agree, and otherwise splits and builds both halves from the same array. Every
            /// level recounts its own cells, so building costs roughly the cell count times the
            /// tree depth.
            /// </summary>
            public BoolGridNode(IntRect region, Vector2D offset, Vector2D scale, Fast2DArray<bool> values, IShapeTester<IShape, Rect> tester) {
                // initialises an area that a grid of values
                _region = region;
                _offset = offset;
                _scale = scale;
                _rect = GetRect(region);
                _tester = tester;


                // Splitting the region in half along its largest dimension
                _isVertical = region.Height > region.Width;
                
                TrueCount = CountTrue(region, values);
                FalseCount = region.Area - TrueCount;

                // this is a little over complicated. If possible the values will be stored as a single bool,
                // otherwise child nodes are allocated and the values are cascaded though the tree
                if (TrueCount == 0) {
                    _value = false;
                } else if (FalseCount == 0) {
                    _value = true;
                } else {
                    _value = null;
                }

                if (!_value.HasValue) {

                    // Split the area at its largest dimension
                    IntRect leftOrTopRegion, rightOrBottomRegion;
                    SplitRegion(region, out leftOrTopRegion, out rightOrBottomRegion);

                    // Generate new trees
                    _leftOrTopNode = new BoolGridNode(leftOrTopRegion, offset, scale, values, tester);
                    _rightOrBottomNode = new BoolGridNode(rightOrBottomRegion, offset, scale, values, tester);
                } else {
                    // set children to null as no sub compartments are needed
                    _leftOrTopNode = null;
                    _rightOrBottomNode = null;
                }
            }



            /// <summary>
            /// Walks down through mixed nodes; the first node with a value answers for every cell
            /// it covers.
            /// </summary>
            public bool Get(int x, int y) {
                if (_value.HasValue) {
                    return _value.Value;
                }

                // Only the left or top child's region is tested; any point not in it is taken to
                // be in the other half.
                if (_leftOrTopNode._region.Contains(new IntVector2D(x,y))) {
                    return _leftOrTopNode.Get(x, y);
                }
                return _rightOrBottomNode.Get(x, y);
            }
            /// <summary>
            /// Set descends to the cell, then on the way back up each node adds the reported change
            /// to its counts and builds or drops its children to match.
            /// </summary>
            public void Set(int x, int y, bool value, out int trueDiff, out int falseDiff) {
                // this method is a little complicated.

                // if this node uses a bool value:
                //   if new value is the same, no problem, no expanding needed, return.
                //   if new value is different, calculate the difference in true count and false count before and after
                //      and then delete all child nodes and continue setting the value

                // if this node uses child notes:
                //   calculate the difference in true count and false count before and after. set is appropriately

                // once the node has been set:
                // if the new value the node can be set by a single bool rather than child nodes, switch it.


                // declare an out value that is difference in true and false count after this value is set
                if (_value==true) {
                    // A single-valued node stops here and only reports the count change: for
                    // example an all-true node asked for false reports trueDiff -1 and falseDiff
                    // +1. The split into children happens further down, once the counts are
                    // updated.
                    if (value) {
                        trueDiff = 0;
                        falseDiff = 0;
                    } else {
                        trueDiff = -1;
                        falseDiff = 1;
                    }
                } else if (_value == false) {
                    if(value) {
                        trueDiff = 1;
                        falseDiff = -1;
                    } else {
                        trueDiff = 0;
                        falseDiff = 0;
                    }
                } else if (_leftOrTopNode._region.Contains(new IntVector2D(x, y))) {
                    // Mixed nodes pass the write to the child holding the cell and reuse the
                    // differences that child reports.
                    _leftOrTopNode.Set(x, y, value, out trueDiff, out falseDiff);
                } else {
                    _rightOrBottomNode.Set(x, y, value, out trueDiff, out falseDiff);
                }

                
                // The differences travel up through the out parameters, so every ancestor adjusts
                // its counts by the same amount.
                TrueCount += trueDiff;
                FalseCount += falseDiff;

                // Recomputes uniformity from the counts: a mixed node whose last odd cell was
                // overwritten becomes single-valued here and drops its children below.
                if (TrueCount == 0) {
                    _value = false;
                } else if (FalseCount == 0) {
                    _value = true;
                } else {
                    _value = null;
                }

                if (!_value.HasValue) {
                    // A node that was single-valued has no children yet; it builds them now
                    // because exactly one cell differs from the rest.
                    if (_leftOrTopNode == null) {
                        // intialise child nodes

                        // invert setting that the node would have been last set as.
                        bool defaultChildValue;
                        // Picks the value the rest of the region still has. With area 2 both
                        // counts are 1, so the old value is !value. Otherwise the count equal to 1
                        // belongs to the changed cell: an all-false 4x1 node set true at one cell
                        // has TrueCount 1 and FalseCount 3, so its children start false.
                        if (TrueCount == 1 && FalseCount == 1) {
                            defaultChildValue = !value;
                        } else if (TrueCount == 1) {
                            defaultChildValue = false;
                        } else {
                            defaultChildValue = true;
                        }

                        // Split the area at its largest dimension
                        IntRect leftOrTopRegion, rightOrBottomRegion;
                        // Uses the same half-split as the array constructor so the child regions
                        // match what the query code expects.
                        SplitRegion(_region, out leftOrTopRegion, out rightOrBottomRegion);

                        // Generate new trees
                        _leftOrTopNode = new BoolGridNode(leftOrTopRegion, _offset, _scale, defaultChildValue, _tester);
                        _rightOrBottomNode = new BoolGridNode(rightOrBottomRegion, _offset, _scale, defaultChildValue, _tester);

                        // set node to new value
                        int tmp1, tmp2;
                        // Only the changed cell needs writing; that child recurses the same way,
                        // splitting again until a node of area 1 or 2 holds the cell. The reported
                        // differences are ignored because this node's counts already include the
                        // change.
                        if (_leftOrTopNode._region.Contains(new IntVector2D(x, y))) {
                            _leftOrTopNode.Set(x, y, !defaultChildValue, out tmp1, out tmp2);
                        } else {
                            _rightOrBottomNode.Set(x, y, !defaultChildValue, out tmp1, out tmp2);
                        }
                    }
                } else {
                    // Single-valued again, so the children are dropped and the subtree collapses.
                    _leftOrTopNode = null;
                    _rightOrBottomNode = null;
                }
                
            }

            /// <summary>
            /// A single-valued node fills its whole region, and a mixed node lets both children
            /// fill theirs, each cell shifted by (x, y) into the array.
            /// </summary>
            public void CopyTo(int x, int y, Fast2DArray<bool> array) {
                if (_value.HasValue) {
                    for (var i = _region.Top; i < _region.Bottom; i++) {
                        for (var j = _region.Left; j < _region.Right; j++) {
                            array[j+x, i+y] = _value.Value;
                        }
                    }
                } else {
                    _leftOrTopNode.CopyTo(x,y,array);
                    _rightOrBottomNode.CopyTo(x, y, array);
                }
                
            }
            

            /// <summary>
            /// Prunes by counts first: with no cells of the wanted value below, nothing here can
            /// match.
            /// </summary>
            public bool IntersectsWith(IShape search, bool cells) {
                if (TrueCount == 0 && cells) {
                    return false;
                }

                if (FalseCount == 0 && !cells) {
                    return false;
                }

                if (!_value.HasValue) {
                    // For a mixed node, each half is visited unless the shape lies wholly past the
                    // split line on the far side; the left or top half is tried first and a hit
                    // there returns at once.
                    if (_isVertical) {
                        if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom)) {
                            if (_leftOrTopNode.IntersectsWith(search, cells)) {
                                return true;
                            }
                        }
                        if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top)) {
                            if (_rightOrBottomNode.IntersectsWith(search, cells)) {
                                return true;
                            }
                        }
                        return false;
                    }
                    if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right)) {
                        if (_leftOrTopNode.IntersectsWith(search, cells)) {
                            return true;
                        }
                    }
                    if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left)) {
                        if (_rightOrBottomNode.IntersectsWith(search, cells)) {
                            return true;
                        }
                    }
                    return false;
                }

                // Reached only by a single-valued node whose value equals cells, since the count
                // checks rule out the other value; the node was not excluded by the parent's side
                // test or the root's intersection test, and no finer shape test is made here.
                return true; // if nothing proved otherwise, they intersect
            }

            /// <summary>
            /// True when every cell of the wanted value under this node lies in the shape. A node
            /// with none passes; a single-valued node passes only if the shape contains its whole
            /// Rect.
            /// </summary>
            public bool IsWithin(IShape search, bool cells) {
                if (TrueCount == 0 && cells) {
                    return true;
                }

                if (FalseCount == 0 && !cells) {
                    return true;
                }

                if (_value.HasValue) {
                    return _tester.SearchContainsPos(search, Rect);
                }

                if (_isVertical) {
                    // If the shape lies wholly below the top half, that half is outside it, so any
                    // wanted cell there fails the test; otherwise the half is checked recursively.
                    // The bottom half is treated the same way with the shape above it.
                    if (_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom)) {
                        if ((cells ? _leftOrTopNode.TrueCount : _leftOrTopNode.FalseCount) > 0) {
                            return false;
                        }
                    } else if (!_leftOrTopNode.IsWithin(search, cells)) {
                        return false;
                    }
                    if (_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top)) {
                        if ((cells ? _rightOrBottomNode.TrueCount : _rightOrBottomNode.FalseCount) > 0) {
                            return false;
                        }
                    } else if (!_rightOrBottomNode.IsWithin(search, cells)) {
                        return false;
                    }
                    return true;
                }
                // Same as above for left and right halves split at a vertical line.
                if (_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right)) {
                    if ((cells ? _leftOrTopNode.TrueCount : _leftOrTopNode.FalseCount) > 0) {
                        return false;
                    }
                } else if (!_leftOrTopNode.IsWithin(search, cells)) {
                    return false;
                }
                if (_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left)) {
                    if ((cells ? _rightOrBottomNode.TrueCount : _rightOrBottomNode.FalseCount) > 0) {
                        return false;
                    }
                } else if (!_rightOrBottomNode.IsWithin(search, cells)) {
                    return false;
                }
                return true;
            }


            // goes along tree and discards areas that do not intersect with the search, allowing faster searching time
            public System.Collections.Generic.IEnumerable<IntVector2D> FindIntersectsWith(IShape search, bool cells) {
                // Empty when no cell under this node has the wanted value.
                if (TrueCount == 0 && cells) {
                    return Collections.EmptyEnumerable<IntVector2D>.Instance;
                }

                if (FalseCount == 0 && !cells) {
                    return Collections.EmptyEnumerable<IntVector2D>.Instance;
                }


                // Mixed node: gathers results from each half the shape can reach. Union also
                // removes duplicate coordinates, though the two halves never share a cell.
                if (!_value.HasValue) {
                    if (_isVertical) {
                        var values = Collections.EmptyEnumerable<IntVector2D>.Instance;
                        if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom)) {
                            values = System.Linq.Enumerable.Union(values, _leftOrTopNode.FindIntersectsWith(search, cells));
                        }
                        if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top)) {
                            values = System.Linq.Enumerable.Union(values, _rightOrBottomNode.FindIntersectsWith(search, cells));
                        }
                        return values;
                    } else {
                        var values = Collections.EmptyEnumerable<IntVector2D>.Instance;
                        if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right)) {
                            values = System.Linq.Enumerable.Union(values, _leftOrTopNode.FindIntersectsWith(search, cells));
                        }
                        if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left)) {
                            values = System.Linq.Enumerable.Union(values, _rightOrBottomNode.FindIntersectsWith(search, cells));
                        }
                        return values;
                    }
                    
                }

                // A single-valued node here has value equal to cells, so its cells are picked by
                // geometry alone, without the tree.
                return GetAllIntersecting(search, _region, Rect);
            }


            // goes along tree and discards areas that are not within the search, allowing faster searching time
            public System.Collections.Generic.IEnumerable<IntVector2D> FindWithin(IShape search, bool cells) {
                if (TrueCount == 0 && cells) {
                    return Collections.EmptyEnumerable<IntVector2D>.Instance;
                }

                if (FalseCount == 0 && !cells) {
                    return Collections.EmptyEnumerable<IntVector2D>.Instance;
                }

                if (!_value.HasValue) {
                    if (_isVertical) {
                        var values = Collections.EmptyEnumerable<IntVector2D>.Instance;
                        if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom)) {
                            values = System.Linq.Enumerable.Union(values, _leftOrTopNode.FindWithin(search, cells));
                        }
                        if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top)) {
                            values = System.Linq.Enumerable.Union(values, _rightOrBottomNode.FindWithin(search, cells));
                        }
                        return values;
                    } else {
                        var values = Collections.EmptyEnumerable<IntVector2D>.Instance;
                        if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right)) {
                            values = System.Linq.Enumerable.Union(values, _leftOrTopNode.FindWithin(search, cells));
                        }
                        if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left)) {
                            values = System.Linq.Enumerable.Union(values, _rightOrBottomNode.FindWithin(search, cells));
                        }
                        return values;
                    }
                    
                }

                // As in FindIntersectsWith, the node's value equals cells, so its cells are
                // selected by geometry alone.
                return GetAllWithin(search, _region, Rect);
            }



            /// <summary>
            /// Maps grid cells to world space as position times scale plus offset. For region (2,
            /// 3) of size 4x5 with scale (0.5, 2) and offset (10, 0), the Rect starts at (11, 6)
            /// and is 2 wide and 10 high.
            /// </summary>
            private Rect GetRect(IntRect region) {
                return new Rect(region.X * _scale.X + _offset.X, region.Y * _scale.Y + _offset.Y, region.Width * _scale.X, region.Height * _scale.Y);
            }

            /// <summary>
            /// Converts a grid row boundary to a world y; GetHorizontal does the same for a column
            /// boundary and x.
            /// </summary>
            private float GetVertical(int split) {
                return split*_scale.Y + _offset.Y;
            }
            private float GetHorizontal(int split) {
                return split * _scale.X + _offset.X;
            }


            /// <summary>
            /// Subdivides a single-valued region with the same split rule as the tree, returning
            /// every cell of any piece the shape contains and each 1x1 piece that no side test
            /// excluded.
            /// </summary>
            private System.Collections.Generic.IEnumerable<IntVector2D> GetAllIntersecting(IShape search, IntRect region, Rect rect) {
                // A zero-width or zero-height piece yields nothing.
                if (region.Width == 0 || region.Height == 0) {
                    return Collections.EmptyEnumerable<IntVector2D>.Instance;
                }

                if (_tester.SearchContainsPos(search, rect)) {
                    return GetAll(region);
                }

                // if 1x1, must be intersecting
                if (region.Area == 1) {
                    // A 1x1 piece that gets here was not ruled out by any side test, so it counts
                    // as intersecting. Stopping here also matters because splitting a 1x1 piece
                    // would give an empty half and a copy of itself.
                    return new Collections.SingleEnumerable<IntVector2D>(new IntVector2D(region.X, region.Y));
                }

                bool isSplitVertically;
                int split;
                // Splits at the middle row or column; the world coordinate of that line bounds the
                // side tests and becomes the shared edge of the two child Rects.
                SplitRegion(region, out split, out isSplitVertically);

                if (isSplitVertically) {
                    var results = Collections.EmptyEnumerable<IntVector2D>.Instance;
                    var worldValue = GetVertical(split);
                    if (!_tester.SearchIsBelow(search, worldValue)) {
                        // The top piece runs from the region's top to the split row, with its
                        // world Rect cut at the same line.
                        var newRegion = IntRect.FromEdges(region.Left, region.Top, region.Right, split);
                        var newRect = Geometry.Rect.FromEdges(rect.Left, rect.Top, rect.Right, worldValue);
                        results = System.Linq.Enumerable.Union(results, GetAllIntersecting(search, newRegion, newRect));
                    }
                    if (!_tester.SearchIsAbove(search, worldValue)) {
                        var newRegion = IntRect.FromEdges(region.Left, split, region.Right, region.Bottom);
                        var newRect = Geometry.Rect.FromEdges(rect.Left, worldValue, rect.Right, rect.Bottom);
                        results = System.Linq.Enumerable.Union(results, GetAllIntersecting(search, newRegion, newRect));
                    }
                    return results;
                } else {
                    var results = Collections.EmptyEnumerable<IntVector2D>.Instance;
                    var worldValue = GetHorizontal(split);
                    if (!_tester.SearchIsRightOf(search, worldValue)) {
                        var newRegion = IntRect.FromEdges(region.Left, region.Top, split, region.Bottom);
                        var newRect = Geometry.Rect.FromEdges(rect.Left, rect.Top, worldValue, rect.Bottom);
                        results = System.Linq.Enumerable.Union(results, GetAllIntersecting(search, newRegion, newRect));
                    }
                    if (!_tester.SearchIsLeftOf(search, worldValue)) {
                        var newRegion = IntRect.FromEdges(split, region.Top, region.Right, region.Bottom);
                        var newRect = Geometry.Rect.FromEdges(worldValue, rect.Top, rect.Right, rect.Bottom);
                        results = System.Linq.Enumerable.Union(results, GetAllIntersecting(search, newRegion, newRect));
                    }
                    return results;
                }

            }

            /// <summary>
            /// Like GetAllIntersecting, but a 1x1 piece the shape does not contain yields nothing,
            /// so only fully contained cells are returned.
            /// </summary>
            private System.Collections.Generic.IEnumerable<IntVector2D> GetAllWithin(IShape search, IntRect region, Rect rect) {
                if (region.Width == 0 || region.Height == 0) {
                    return Collections.EmptyEnumerable<IntVector2D>.Instance;
                }

                if (_tester.SearchContainsPos(search, rect)) {
                    return GetAll(region);
                }

                // Also keeps a 1x1 piece from being split into an empty half and a copy of itself.
                if (region.Area <= 1) {
                    return Collections.EmptyEnumerable<IntVector2D>.Instance;
                }
                
                bool isSplitVertically;
                int split;
                SplitRegion(region, out split, out isSplitVertically);

                if (isSplitVertically) {
                    var results = Collections.EmptyEnumerable<IntVector2D>.Instance;
                    var worldValue = GetVertical(split);
                    if (!_tester.SearchIsBelow(search, worldValue)) {
                        var newRegion = IntRect.FromEdges(region.Left, region.Top, region.Right, split);
                        var newRect = Geometry.Rect.FromEdges(rect.Left, rect.Top, rect.Right, worldValue);
                        results = System.Linq.Enumerable.Union(results, GetAllWithin(search, newRegion, newRect));
                    }
                    if (!_tester.SearchIsAbove(search, worldValue)) {
                        var newRegion = IntRect.FromEdges(region.Left, split, region.Right, region.Bottom);
                        var newRect = Geometry.Rect.FromEdges(rect.Left, worldValue, rect.Right, rect.Bottom);
                        results = System.Linq.Enumerable.Union(results, GetAllWithin(search, newRegion, newRect));
                    }
                    return results;
                } else {
                    var results = Collections.EmptyEnumerable<IntVector2D>.Instance;
                    var worldValue = GetHorizontal(split);
                    if (!_tester.SearchIsRightOf(search, worldValue)) {
                        var newRegion = IntRect.FromEdges(region.Left, region.Top, split, region.Bottom);
                        var newRect = Geometry.Rect.FromEdges(rect.Left, rect.Top, worldValue, rect.Bottom);
                        results = System.Linq.Enumerable.Union(results, GetAllWithin(search, newRegion, newRect));
                    }
                    if (!_tester.SearchIsLeftOf(search, worldValue)) {
                        var newRegion = IntRect.FromEdges(split, region.Top, region.Right, region.Bottom);
                        var newRect = Geometry.Rect.FromEdges(worldValue, rect.Top, rect.Right, rect.Bottom);
                        results = System.Linq.Enumerable.Union(results, GetAllWithin(search, newRegion, newRect));
                    }
                    return results;
                }

            }

            /// <summary>
            /// Lazily yields every cell of the region row by row, top row first.
            /// </summary>
            private static System.Collections.Generic.IEnumerable<IntVector2D> GetAll(IntRect region) {
                for (var y = region.Top; y < region.Bottom; y++) {
                    for (var x = region.Left; x < region.Right; x++) {
                        yield return new IntVector2D(x,y);
                    }
                }
            }

            /// <summary>
            /// Returns the split line as a grid row when the region is taller than wide, otherwise
            /// as a column. For a region at y 4 with width 3 and height 5, split is 4 + 5/2 = 6,
            /// giving rows 4 to 5 above it and 6 to 8 below.
            /// </summary>
            private static void SplitRegion(IntRect region, out int split, out bool isSplitVertically) {


                // splits along the longest dimensions.
                if (region.Height > region.Width) {
                    isSplitVertically = true;
                    split = region.Y + region.Height / 2;
                } else {
                    isSplitVertically = false;
                    split = region.X + region.Width / 2;
                }
            }
            /// <summary>
            /// Returns the two halves as regions; the first half gets the rounded-down size, so a
            /// width of 5 gives widths 2 and 3. A square region splits into left and right.
            /// </summary>
            private static void SplitRegion(IntRect region, out IntRect leftOrTopRegion, out IntRect rightOrBottomRegion) {
                // splits along the longest dimensions.
                if (region.Height > region.Width) {
                    leftOrTopRegion = new IntRect(region.Left, region.Top, region.Width, region.Height / 2);
                    rightOrBottomRegion = new IntRect(region.Left, region.Top + region.Height / 2, region.Width, region.Height - region.Height / 2);
                } else {
                    leftOrTopRegion = new IntRect(region.Left, region.Top, region.Width / 2, region.Height);
                    rightOrBottomRegion = new IntRect(region.Left + region.Width / 2, region.Top, region.Width - region.Width / 2, region.Height);
                }
            }


            /// <summary>
            /// Counts the true cells of values inside the region; the array is indexed [x, y].
            /// </summary>
            private static int CountTrue(IntRect region, Fast2DArray<bool> values) {
                var count = 0;
                for (var y = region.Top; y < region.Bottom; y++) {
                    for (var x = region.Left; x < region.Right; x++) {
                        if (values[x, y]) {
                            count++;
                        }
                    }
                }
                return count;
            }

        }
    }
}
