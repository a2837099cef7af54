/*
 * Stores a rectangular grid of booleans as a binary partition tree: a region whose cells all share
 * one value collapses into a single leaf, while a mixed region keeps _value null and two children
 * covering its halves. Every node carries counts of its true and false cells. Single-cell writes
 * update those counts on the way back up the recursion, and nodes merge or split as their region
 * becomes uniform or mixed. Integer cell regions map to world rectangles through the shared offset
 * and scale, so shape queries can test an IShape against whole nodes through the tester and
 * descend only into children the shape can reach. The public methods check bounds or the root
 * rectangle first and then hand off to the root node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Performance;

namespace Halfling.Geometry.Containers.Dim2
{
	public partial class BoolGrid
	{
		/// <summary>
		/// Both accessors reject coordinates outside the grid before descending, because node
		/// lookups assume the point lies in their region and would otherwise fall through to the
		/// right or bottom child.
		/// </summary>
		public bool this[int x, int y]
		{
			get
			{
				if (!_region.Contains(new IntVector2D(x, y)))
					throw new ArgumentOutOfRangeException();
				return _root.Get(x, y);
			}

			set
			{
				if (!_region.Contains(new IntVector2D(x, y)))
					throw new ArgumentOutOfRangeException();
				// The root applies its own count changes inside Set, so its diff outputs are not
				// needed here.
				_root.Set(x, y, value, out int dummy1, out int dummy2);
			}
		}

		/// <summary>
		/// Builds one uniform leaf, so construction costs a single node whatever the size.
		/// </summary>
		public BoolGrid(int width, int height, Vector2D offset, Vector2D scale, bool initValue)
			: this(width, height, offset, scale, initValue, ShapeTester<IShape, Rect>.Default)
		{ }

		public BoolGrid(Fast2DArray<bool> initValues, Vector2D offset, Vector2D scale)
			: this(initValues, offset, scale, ShapeTester<IShape, Rect>.Default)
		{ }

		public BoolGrid(int width, int height, Vector2D offset, Vector2D scale, bool initValue, IShapeTester<IShape, Rect> tester)
		{
			if (tester == null) throw new ArgumentNullException("tester");

			// The grid always starts at cell (0, 0); offset and scale only affect the world
			// rectangles used by shape queries.
			_region = new IntRect(0, 0, width, height);
			_offset = offset;
			_scale = scale;
			_tester = tester;
			_root = new BoolGridNode(_region, offset, scale, initValue, tester);
		}

		public BoolGrid(Fast2DArray<bool> initValues, Vector2D offset, Vector2D scale, IShapeTester<IShape, Rect> tester)
		{
			if (initValues == null)
				throw new ArgumentNullException("initValues");
			if (tester == null)
				throw new ArgumentNullException("tester");

			_region = new IntRect(0, 0, initValues.Width, initValues.Height);
			_offset = offset;
			_scale = scale;
			_tester = tester;
			// Builds the tree by recursively splitting only regions that hold both values; each
			// level rescans its region with CountTrue, so a highly mixed array costs roughly its
			// area times the tree depth.
			_root = new BoolGridNode(_region, offset, scale, initValues, tester);
		}

		public Fast2DArray<bool> ToArray()
		{
			var retVal = new Fast2DArray<bool>(_region.Width, _region.Height);
			CopyTo(0, 0, retVal);
			return retVal;
		}

		/// <summary>
		/// Cell (cx, cy) is written to array[cx + x, cy + y], so the array must be large enough to
		/// hold the whole grid at that shift.
		/// </summary>
		public void CopyTo(int x, int y, Fast2DArray<bool> array)
		{
			if (array == null)
				throw new ArgumentNullException("array");

			_root.CopyTo(x, y, array);
		}

		public void Clear(bool value)
		{
			// Discards the whole tree and replaces it with one uniform leaf.
			_root = new BoolGridNode(_region, _offset, _scale, value, _tester);
		}

		public bool IntersectsWith(IShape search, bool cells)
		{
			// The root rectangle is tested first because uniform nodes further down return true
			// without testing themselves against the shape.
			return _tester.SearchIntersectsWithPos(search, _root.Rect) && _root.IntersectsWith(search, cells);
		}

		public bool IsWithin(IShape search, bool cells)
		{
			// A grid with no cells of the requested value passes vacuously, even for a shape
			// nowhere near it.
			if (cells && _root.TrueCount == 0)
				return true;
			else if (!cells && _root.FalseCount == 0)
				return true;
			else
				return _tester.SearchIntersectsWithPos(search, _root.Rect) && _root.IsWithin(search, cells);
		}

		public IEnumerable<IntVector2D> FindIntersectsWith(IShape search, bool cells)
		{
			// The result is built from deferred Union calls over a yield iterator, so cells are
			// produced as the caller enumerates, and Union drops any duplicates.
			if (_tester.SearchIntersectsWithPos(search, _root.Rect))
				return _root.FindIntersectsWith(search, cells);
			else
				return Enumerable.Empty<IntVector2D>();
		}

		public IEnumerable<IntVector2D> FindWithin(IShape search, bool cells)
		{
			if (_tester.SearchIntersectsWithPos(search, _root.Rect))
				return _root.FindWithin(search, cells);
			else
				return Enumerable.Empty<IntVector2D>();
		}

		private partial class BoolGridNode
		{
			/// <summary>
			/// Uniform leaf: counts come straight from the region area and there are no children.
			/// </summary>
			public BoolGridNode(IntRect region, Vector2D offset, Vector2D scale, bool value, IShapeTester<IShape, Rect> tester)
			{
				_region = region;
				_offset = offset;
				_scale = scale;
				Rect = GetRect(region);
				_value = value;
				_leftOrTopNode = null;
				_rightOrBottomNode = null;
				_tester = tester;

				// Uses the same rule as SplitRegion, so query code picks the edge tests that match
				// how the children were split.
				_isVertical = region.Height > region.Width;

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

			public BoolGridNode(IntRect region, Vector2D offset, Vector2D scale, Fast2DArray<bool> values, IShapeTester<IShape, Rect> tester)
			{
				_region = region;
				_offset = offset;
				_scale = scale;
				Rect = GetRect(region);
				_tester = tester;

				_isVertical = region.Height > region.Width;

				TrueCount = CountTrue(region, values);
				FalseCount = region.Area - TrueCount;
				if (TrueCount == 0)
					_value = false;
				else if (FalseCount == 0)
					_value = true;
				else
					_value = null;

				// A mixed region has area at least 2 and splits across its longer side, so both
				// halves are non-empty.
				if (_value == null)
				{
					IntRect leftOrTopRegion, rightOrBottomRegion;
					SplitRegion(region, out leftOrTopRegion, out rightOrBottomRegion);

					_leftOrTopNode = new BoolGridNode(leftOrTopRegion, offset, scale, values, tester);
					_rightOrBottomNode = new BoolGridNode(rightOrBottomRegion, offset, scale, values, tester);
				}
				else
				{
					_leftOrTopNode = null;
					_rightOrBottomNode = null;
				}
			}

			public bool Get(int x, int y)
			{
				if (_value == null)
				{
					// Only the left or top child is tested; any point outside it is taken to be in
					// the other child.
					if (_leftOrTopNode._region.Contains(new IntVector2D(x, y)))
						return _leftOrTopNode.Get(x, y);
					else
						return _rightOrBottomNode.Get(x, y);
				}
				return _value.Value; // Must be HasValue because of if condition.
			}

			/// <summary>
			/// Reports through trueDiff and falseDiff how this write changed the counts (each -1, 0
			/// or 1), so every ancestor adjusts its own counts without recounting.
			/// </summary>
			public void Set(int x, int y, bool value, out int trueDiff, out int falseDiff)
			{
				// A uniform leaf only reports the change here; it is split below once the updated
				// counts show it is mixed.
				if (_value == true)
				{
					if (value == false)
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
					if (value == true)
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
						_leftOrTopNode.Set(x, y, value, out trueDiff, out falseDiff);
					else
						_rightOrBottomNode.Set(x, y, value, out trueDiff, out falseDiff);
				}

				TrueCount += trueDiff;
				FalseCount += falseDiff;
				// Recomputes the node state from the updated counts; this is where a mixed node
				// whose last differing cell was overwritten collapses back into a leaf.
				if (TrueCount == 0)
					_value = false;
				else if (FalseCount == 0)
					_value = true;
				else
					_value = null;

				if (_value == null)
				{
					// Create children if they don't exist.
					if (_leftOrTopNode == null)
					{
						// Gives the children the leaf's value from before the write, then sets the
						// written cell to the opposite. Normally the old value is the majority: a
						// 4-cell all-false leaf set true gives TrueCount 1 and FalseCount 3, so
						// newValue is false. With 2 cells both counts are 1 and the majority says
						// nothing, so !value is used.
						bool newValue = (TrueCount == 1 && FalseCount == 1 ? !value : TrueCount != 1);
						IntRect leftOrTopRegion, rightOrBottomRegion;
						SplitRegion(_region, out leftOrTopRegion, out rightOrBottomRegion);
						_leftOrTopNode = new BoolGridNode(leftOrTopRegion, _offset, _scale, newValue, _tester);
						_rightOrBottomNode = new BoolGridNode(rightOrBottomRegion, _offset, _scale, newValue, _tester);

						// Now perform the set.
						int dummy1, dummy2;
						// The new children start at the old value and this inner Set updates their
						// counts; this node's counts are already correct, so the diffs are
						// ignored.
						if (_leftOrTopNode._region.Contains(new IntVector2D(x, y)))
							_leftOrTopNode.Set(x, y, !newValue, out dummy1, out dummy2);
						else
							_rightOrBottomNode.Set(x, y, !newValue, out dummy1, out dummy2);
					}
				}
				else
				{
					// Destroy children.
					_leftOrTopNode = null;
					_rightOrBottomNode = null;
				}
			}

			public void CopyTo(int x, int y, Fast2DArray<bool> array)
			{
				if (_value == null)
				{
					// Regions hold absolute grid cells, so the same shift (x, y) passes unchanged
					// to both children.
					_leftOrTopNode.CopyTo(x, y, array);
					_rightOrBottomNode.CopyTo(x, y, array);
				}
				else
				{
					for (int toY = _region.Top; toY < _region.Bottom; toY++)
					{
						for (int toX = _region.Left; toX < _region.Right; toX++)
							array[toX + x, toY + y] = _value.Value;
					}
				}
			}

			/// <summary>
			/// Returns true as soon as a reachable child holds a cell of the requested value. A
			/// uniform leaf reached here returns true without testing the shape, relying on the
			/// grid-level rectangle test and its ancestors' edge tests.
			/// </summary>
			public bool IntersectsWith(IShape search, bool cells)
			{
				if (cells && TrueCount == 0)
					return false;
				else if (!cells && FalseCount == 0)
					return false;
				else if (_value == null)
				{
					if (_isVertical)
					{
						// The top child is skipped when the tester reports the search below its
						// bottom edge, and the bottom child when the search is above its top edge.
						if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom))
						{
							if (_leftOrTopNode.IntersectsWith(search, cells))
								return true;
						}
						if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top))
						{
							if (_rightOrBottomNode.IntersectsWith(search, cells))
								return true;
						}
						return false;
					}
					else
					{
						if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right))
						{
							if (_leftOrTopNode.IntersectsWith(search, cells))
								return true;
						}
						if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left))
						{
							if (_rightOrBottomNode.IntersectsWith(search, cells))
								return true;
						}
						return false;
					}
				}
				else
					return true;
			}

			/// <summary>
			/// An unreachable child that still holds cells of the requested value makes the answer
			/// false, since those cells lie outside the shape. Reachable children are checked
			/// recursively, and a uniform leaf passes only if the shape contains its whole
			/// rectangle.
			/// </summary>
			public bool IsWithin(IShape search, bool cells)
			{
				if (cells && TrueCount == 0)
					return true;
				else if (!cells && FalseCount == 0)
					return true;
				else if (_value != null)
					return _tester.SearchContainsPos(search, Rect);
				else
				{
					if (_isVertical)
					{
						if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom))
						{
							if (!_leftOrTopNode.IsWithin(search, cells))
								return false;
						}
						else if (cells ? _leftOrTopNode.TrueCount != 0 : _leftOrTopNode.FalseCount != 0)
							return false;
						if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top))
						{
							if (!_rightOrBottomNode.IsWithin(search, cells))
								return false;
						}
						else if (cells ? _rightOrBottomNode.TrueCount != 0 : _rightOrBottomNode.FalseCount != 0)
							return false;
						return true;
					}
					else
					{
						if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right))
						{
							if (!_leftOrTopNode.IsWithin(search, cells))
								return false;
						}
						else if (cells ? _leftOrTopNode.TrueCount != 0 : _leftOrTopNode.FalseCount != 0)
							return false;
						if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left))
						{
							if (!_rightOrBottomNode.IsWithin(search, cells))
								return false;
						}
						else if (cells ? _rightOrBottomNode.TrueCount != 0 : _rightOrBottomNode.FalseCount != 0)
							return false;
						return true;
					}
				}
			}

			/// <summary>
			/// Collects from every reachable child; a uniform leaf holding the requested value
			/// passes its region to GetAllIntersecting to pick out the cells the shape touches.
			/// </summary>
			public IEnumerable<IntVector2D> FindIntersectsWith(IShape search, bool cells)
			{
				if (cells && TrueCount == 0)
					return Enumerable.Empty<IntVector2D>();
				else if (!cells && FalseCount == 0)
					return Enumerable.Empty<IntVector2D>();
				else if (_value == null)
				{
					if (_isVertical)
					{
						IEnumerable<IntVector2D> retVal = Enumerable.Empty<IntVector2D>();
						if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom))
							retVal = retVal.Union(_leftOrTopNode.FindIntersectsWith(search, cells));
						if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top))
							retVal = retVal.Union(_rightOrBottomNode.FindIntersectsWith(search, cells));
						return retVal;
					}
					else
					{
						IEnumerable<IntVector2D> retVal = Enumerable.Empty<IntVector2D>();
						if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right))
							retVal = retVal.Union(_leftOrTopNode.FindIntersectsWith(search, cells));
						if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left))
							retVal = retVal.Union(_rightOrBottomNode.FindIntersectsWith(search, cells));
						return retVal;
					}
				}
				else
					return GetAllIntersecting(search, _region, Rect);
			}

			/// <summary>
			/// Same descent as FindIntersectsWith, but leaves use GetAllWithin, which keeps only
			/// cells whose whole rectangle the shape contains.
			/// </summary>
			public IEnumerable<IntVector2D> FindWithin(IShape search, bool cells)
			{
				if (cells && TrueCount == 0)
					return Enumerable.Empty<IntVector2D>();
				else if (!cells && FalseCount == 0)
					return Enumerable.Empty<IntVector2D>();
				else if (_value == null)
				{
					if (_isVertical)
					{
						IEnumerable<IntVector2D> retVal = Enumerable.Empty<IntVector2D>();
						if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom))
							retVal = retVal.Union(_leftOrTopNode.FindWithin(search, cells));
						if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top))
							retVal = retVal.Union(_rightOrBottomNode.FindWithin(search, cells));
						return retVal;
					}
					else
					{
						IEnumerable<IntVector2D> retVal = Enumerable.Empty<IntVector2D>();
						if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right))
							retVal = retVal.Union(_leftOrTopNode.FindWithin(search, cells));
						if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left))
							retVal = retVal.Union(_rightOrBottomNode.FindWithin(search, cells));
						return retVal;
					}
				}
				else
					return GetAllWithin(search, _region, Rect);
			}

			private Rect GetRect(IntRect region)
			{
				// For example, region (2, 3, 4, 1) with scale (0.5, 2) and offset (10, 0) gives a
				// rectangle at (11, 6) of size 2 by 2.
				return new Rect(region.X * _scale.X + _offset.X, region.Y * _scale.Y + _offset.Y, region.Width * _scale.X, region.Height * _scale.Y);
			}

			private float GetVertical(int split)
			{
				// Converts a row boundary to its world y coordinate for the splits made inside
				// GetAllIntersecting and GetAllWithin.
				return split * _scale.Y + _offset.Y;
			}

			private float GetHorizontal(int split)
			{
				return split * _scale.X + _offset.X;
			}

			/// <summary>
			/// Subdivides a uniform leaf's region without creating nodes. A piece the shape fully
			/// contains yields all its cells, and larger pieces split at the midpoint of their
			/// longer side with the same edge pruning the tree uses.
			/// </summary>
			private IEnumerable<IntVector2D> GetAllIntersecting(IShape search, IntRect region, Rect rect)
			{
				if (region.Width == 0 || region.Height == 0)
					return Enumerable.Empty<IntVector2D>();
				else if (_tester.SearchContainsPos(search, rect))
				{
					return GetAll(region);
				}
				else if (region.Area == 1)
				{
					// A one-cell piece is not tested against the shape; having passed the edge
					// tests on the way down counts as touching.
					return Enumerable.Repeat(new IntVector2D(region.X, region.Y), 1);
				}
				else
				{
					int split;
					bool isVertical;
					SplitRegion(region, out split, out isVertical);
					if (isVertical)
					{
						IEnumerable<IntVector2D> retVal = Enumerable.Empty<IntVector2D>();
						float realSplit = GetVertical(split);
						if (!_tester.SearchIsBelow(search, realSplit))
						{
							var topRegion = IntRect.FromEdges(region.Left, region.Top, region.Right, split);
							var topRect = Geometry.Rect.FromEdges(rect.Left, rect.Top, rect.Right, realSplit);
							retVal = retVal.Union(GetAllIntersecting(search, topRegion, topRect));
						}
						if (!_tester.SearchIsAbove(search, realSplit))
						{
							var bottomRegion = IntRect.FromEdges(region.Left, split, region.Right, region.Bottom);
							var bottomRect = Geometry.Rect.FromEdges(rect.Left, realSplit, rect.Right, rect.Bottom);
							retVal = retVal.Union(GetAllIntersecting(search, bottomRegion, bottomRect));
						}
						return retVal;
					}
					else
					{
						IEnumerable<IntVector2D> retVal = Enumerable.Empty<IntVector2D>();
						float realSplit = GetHorizontal(split);
						if (!_tester.SearchIsRightOf(search, realSplit))
						{
							var leftRegion = IntRect.FromEdges(region.Left, region.Top, split, region.Bottom);
							var leftRect = Geometry.Rect.FromEdges(rect.Left, rect.Top, realSplit, rect.Bottom);
							retVal = retVal.Union(GetAllIntersecting(search, leftRegion, leftRect));
						}
						if (!_tester.SearchIsLeftOf(search, realSplit))
						{
							var rightRegion = IntRect.FromEdges(split, region.Top, region.Right, region.Bottom);
							var rightRect = Geometry.Rect.FromEdges(realSplit, rect.Top, rect.Right, rect.Bottom);
							retVal = retVal.Union(GetAllIntersecting(search, rightRegion, rightRect));
						}
						return retVal;
					}
				}
			}

			/// <summary>
			/// A single cell the shape does not contain is dropped, so only cells wholly inside the
			/// shape are returned.
			/// </summary>
			private IEnumerable<IntVector2D> GetAllWithin(IShape search, IntRect region, Rect rect)
			{
				if (region.Width == 0 || region.Height == 0)
					return Enumerable.Empty<IntVector2D>();
				else if (_tester.SearchContainsPos(search, rect))
				{
					return GetAll(region);
				}
				else if (region.Area > 1)
				{
					int split;
					bool isVertical;
					SplitRegion(region, out split, out isVertical);
					if (isVertical)
					{
						IEnumerable<IntVector2D> retVal = Enumerable.Empty<IntVector2D>();
						float realSplit = GetVertical(split);
						if (!_tester.SearchIsBelow(search, realSplit))
						{
							var topRegion = IntRect.FromEdges(region.Left, region.Top, region.Right, split);
							var topRect = Geometry.Rect.FromEdges(rect.Left, rect.Top, rect.Right, realSplit);
							retVal = retVal.Union(GetAllWithin(search, topRegion, topRect));
						}
						if (!_tester.SearchIsAbove(search, realSplit))
						{
							var bottomRegion = IntRect.FromEdges(region.Left, split, region.Right, region.Bottom);
							var bottomRect = Geometry.Rect.FromEdges(rect.Left, realSplit, rect.Right, rect.Bottom);
							retVal = retVal.Union(GetAllWithin(search, bottomRegion, bottomRect));
						}
						return retVal;
					}
					else
					{
						IEnumerable<IntVector2D> retVal = Enumerable.Empty<IntVector2D>();
						float realSplit = GetHorizontal(split);
						if (!_tester.SearchIsRightOf(search, realSplit))
						{
							var leftRegion = IntRect.FromEdges(region.Left, region.Top, split, region.Bottom);
							var leftRect = Geometry.Rect.FromEdges(rect.Left, rect.Top, realSplit, rect.Bottom);
							retVal = retVal.Union(GetAllWithin(search, leftRegion, leftRect));
						}
						if (!_tester.SearchIsLeftOf(search, realSplit))
						{
							var rightRegion = IntRect.FromEdges(split, region.Top, region.Right, region.Bottom);
							var rightRect = Geometry.Rect.FromEdges(realSplit, rect.Top, rect.Right, rect.Bottom);
							retVal = retVal.Union(GetAllWithin(search, rightRegion, rightRect));
						}
						return retVal;
					}
				}
				else
				{
					return Enumerable.Empty<IntVector2D>();
				}
			}

			private static IEnumerable<IntVector2D> GetAll(IntRect region)
			{
				// Lazily yields every cell row by row, top row first.
				for (int y = region.Top; y < region.Bottom; y++)
				{
					for (int x = region.Left; x < region.Right; x++)
						yield return new IntVector2D(x, y);
				}
			}

			/// <summary>
			/// Splits across the longer side at its midpoint, with the first half rounded down;
			/// square regions split left and right. For example, a region at Y 0 with height 7 and
			/// width 3 splits at row 3, leaving 3 rows above and 4 below.
			/// </summary>
			private static void SplitRegion(IntRect region, out int split, out bool isSplitVertically)
			{
				if (region.Height > region.Width)
				{
					isSplitVertically = true;
					split = region.Y + (region.Height / 2);
				}
				else
				{
					isSplitVertically = false;
					split = region.X + (region.Width / 2);
				}
			}

			private static void SplitRegion(IntRect region, out IntRect leftOrTopRegion, out IntRect rightOrBottomRegion)
			{
				// Gives the same halves as the split-index overload, so pieces built in
				// GetAllIntersecting and GetAllWithin follow the same rule as child nodes.
				if (region.Height > region.Width)
				{
					leftOrTopRegion = new IntRect(
						region.Left, region.Top,
						region.Width, region.Height / 2);
					rightOrBottomRegion = new IntRect(
						region.Left, region.Top + region.Height / 2,
						region.Width, region.Height - (region.Height / 2));
				}
				else
				{
					leftOrTopRegion = new IntRect(
						region.Left, region.Top,
						region.Width / 2, region.Height);
					rightOrBottomRegion = new IntRect(
						region.Left + region.Width / 2, region.Top,
						region.Width - (region.Width / 2), region.Height);
				}
			}

			private static int CountTrue(IntRect region, Fast2DArray<bool> values)
			{
				int count = 0;
				// Reads the region's absolute cells from values, so values must cover the whole
				// grid.
				for (int y = region.Top; y < region.Bottom; y++)
				{
					for (int x = region.Left; x < region.Right; x++)
					{
						if (values[x, y])
							count++;
					}
				}
				return count;
			}
		}
	}
}
