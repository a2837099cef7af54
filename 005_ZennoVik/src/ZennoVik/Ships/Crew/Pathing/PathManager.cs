/*
 * Keeps a grid of crew movement costs for a ship's parts, runs an A* grid pathfinder over it, and
 * tracks the paths it hands out. Part and door events drive the grid: adding a part grows the
 * arrays when needed and writes step costs around it, while removing one releases the paths
 * crossing it and makes its cells unenterable. Each issued path adds directional traffic that
 * changes nearby step costs until ReleasePath takes it back out, so a path from FindPath should be
 * released once. Until the first part arrives there is no pathfinder, and the searches return null
 * or nothing.
 */
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Logging;
using Halfling.Pathfinding;
using Halfling.Performance;
using Halfling.Pooling;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using ZennoVik.Ships.Crew.Pathing;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace ZennoVik.Ships.Crew.Pathing
{
	internal class PathManager : ShipComponent
	{
		#region private fields
		/// <summary>
		/// Margin in cells kept around parts when the grid is created or grown. For an inflated
		/// part rect with edges Left 2, Top 3, Right 6, Bottom 5, the first grid spans -3 to 11 by
		/// -2 to 10, i.e. 14 by 12 cells.
		/// </summary>
		private const int EXTEND_EDGE_BY = 5;
		/// <summary>
		/// Stays null until the first part is added; it is created anew whenever the grid is
		/// resized, since its offsets map ship cells to array indices.
		/// </summary>
		private AStarGridPathfinder _pathfinder;
		/// <summary>
		/// Step costs indexed as [direction, gridX, gridY], with direction 0..3 being Up, Left,
		/// Right, Down as AddCosts writes them and grid indices being the ship cell plus XOffset or
		/// YOffset. A value is the cost of leaving that cell that way, the sum of two half costs;
		/// PositiveInfinity means the step is blocked.
		/// </summary>
		private Fast3DArray<float> _costs;
		/// <summary>
		/// Accumulated path traffic with the same layout; GetHalfTravelCost passes it to
		/// GetCrewSpeedFactor.
		/// </summary>
		private Fast3DArray<float> _traffic;
		/// <summary>
		/// Every path FindPath handed out that has not yet been released.
		/// </summary>
		private readonly HashSet<CrewPath> _paths = new HashSet<CrewPath>();
		/// <summary>
		/// Cell-to-path index so removing a part can find every path through its cells; hash sets
		/// keep one entry per path per cell.
		/// </summary>
		private readonly MultiDictionary<IntVector2D, CrewPath> _pathsByCell = new MultiDictionary<IntVector2D, CrewPath>(withHashSet: true);
		#endregion
		#region constructor
		public PathManager(Ship ship)
		{
			this.UpdateBucket = UpdateBuckets.ResetPathfinding;

			// Event subscription
			ship.Parts.PartAdded += this.OnPartAdded;
			ship.Parts.PartRemoving += this.OnPartRemoving;
			// Adding and removing a door share one handler, which rebuilds the parts on both
			// sides.
			ship.Doors.DoorAdded += this.OnDoorModified;
			ship.Doors.DoorRemoved += this.OnDoorModified;
		}
		#endregion
		#region public properties
		public CrewRules Rules
		{
			get { return this.Ship.Rules.Crew; }
		}
		public bool DidReachMaxIterations
		{
			// Reports true while no pathfinder exists, so a missing grid reads like an exhausted
			// search.
			get { return _pathfinder == null || _pathfinder.DidReachMaxIterations; }
		}
		#endregion
		#region public methods
		public CrewPath FindPath(IntVector2D start, IntVector2D end)
		{
			IntRect startRect = new IntRect(start.X, start.Y, 1, 1);
			IntRect endRect = new IntRect(end.X, end.Y, 1, 1);

			return this.FindPath(startRect, endRect);
		}
		public CrewPath FindPath(IntVector2D start, Destination end)
		{
			switch (end.Type)
			{
				default: throw new NotSupportedException(String.Format("Unknown DestinationType '{0}'.", end.Type));
				case DestinationType.Rect: return this.FindPath(start, end.Rect);
				// The target becomes the whole normal rect of the part under that point, so
				// reaching any cell of that part ends the path.
				case DestinationType.Point:
				{
					IntVector2D cell = Ship.GetCellFromShipLoc(end.Point);
					IntRect endRect = this.Ship.Parts[cell, PartRectType.Normal].Rect;
					return this.FindPath(start, endRect);
				}
			}
		}
		public CrewPath FindPath(IntRect start, IntVector2D end)
		{
			IntRect endRect = new IntRect(end.X, end.Y, 1, 1);
			return this.FindPath(start, endRect);
		}
		public CrewPath FindPath(IntVector2D start, IntRect end)
		{
			IntRect startRect = new IntRect(start.X, start.Y, 1, 1);
			return this.FindPath(startRect, end);
		}
		/// <summary>
		/// Returns null when there is no grid, when either rect's top-left cell has no part, or
		/// when the two parts are not path-contiguous; the search itself has no iteration cap. A
		/// found path is registered in both indexes and its traffic added, so the caller holds it
		/// until ReleasePath.
		/// </summary>
		public CrewPath FindPath(IntRect start, IntRect end)
		{
			// Don't bother running any tests if _pathfinder is null, just return null.
			if (_pathfinder == null)
			{
				return null;
			}

			// If the parts are not pathfinding-compatible, don't bother running the pathfinder. Return null.
			Part startPart = this.Ship.Parts[start.Location, PartRectType.Normal];
			Part endPart = this.Ship.Parts[end.Location, PartRectType.Normal];
			if (startPart == null || endPart == null || startPart.IsPathContiguousWith(endPart) == false)
			{
				return null;
			}

			// Making sure start and end points are reachable.
			var foundPath = _pathfinder.FindShortestPath(start, end, Int32.MaxValue);
			if (foundPath == null)
			{
				// We had compatible pathfinding parts, but no valid path. This should never happen. Crash.
				throw new InvalidOperationException("Pathfind operation failed!");
			}

			// Add the new path
			CrewPath path = new CrewPath(foundPath);
			_paths.Add(path);
			foreach (var cell in foundPath.Path)
			{
				_pathsByCell.Add(cell, path);
			}

			// Factor the new path's traffic into the _traffic and _costs arrays.
			this.AddPathTraffic(path, this.Rules.TotalPathTrafficIncrease);

			// Return the path.
			return path;
		}
		/// <summary>
		/// Releases the given path from being owned by this manager.
		/// </summary>
		/// <returns>True if successful.</returns>
		public bool ReleasePath(CrewPath path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}

			// Remove returns false for a path not owned here or already released, so a second
			// release changes nothing and traffic is subtracted only once. Subtracting uses the
			// same total, which AddPathTraffic spreads over the same steps as when it was added.
			if (_paths.Remove(path))
			{
				// Remove path traffic
				this.AddPathTraffic(path, -this.Rules.TotalPathTrafficIncrease);

				// Remove it from _pathsByCell
				foreach (var cell in path.Path)
				{
					_pathsByCell.Remove(cell, path);
				}

				// Invoke automatically
				path.OnReleased();

				// All done.
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Iterator: nothing is searched until it is enumerated. Crew come in the node order
		/// FindAllShortestDistances produces, all crew at one node together; with no pathfinder the
		/// sequence is empty.
		/// </summary>
		public IEnumerable<Crewman> SearchCrewFrom(IntRect searchOrigin, int maxSearchIterations = Int32.MaxValue)
		{
			if (_pathfinder != null)
			{
				foreach (var nodeDist in _pathfinder.FindAllShortestDistances(searchOrigin, maxIterations: maxSearchIterations))
				{
					foreach (Crewman crew in this.Ship.Crew.GetCrewAt(nodeDist.Node))
					{
						yield return crew;
					}
				}
			}
		}
		public IEnumerable<Part> SearchPartsFrom(IntRect searchOrigin, int maxSearchIterations = Int32.MaxValue)
		{
			if (_pathfinder != null)
			{
				HashSet<Part> foundParts = new HashSet<Part>();
				// A part covering several cells is reached at several nodes; the set yields it
				// only at the first.
				foreach (var nodeDist in _pathfinder.FindAllShortestDistances(searchOrigin, maxIterations: maxSearchIterations))
				{
					Part part = this.Ship.Parts[nodeDist.Node, PartRectType.Normal];
					if (foundParts.Add(part))
					{
						yield return part;
					}
				}
			}
		}
		/// <summary>
		/// Performs a breadth-first passability search, looking for cells that crew can cross into.
		/// </summary>
		public IEnumerable<Pair<IntVector2D, int>> BreadthFirstPassabilitySearch(IntVector2D searchOrigin, int maxBreadthExpansions, Predicate<IntVector2D> allowCell = null, PartRules overrideOriginType = null)
		{
			return this.BreadthFirstPassabilitySearch(new IntRect(searchOrigin, IntVector2D.One), maxBreadthExpansions, allowCell, overrideOriginType);
		}
		/// <summary>
		/// Performs a breadth-first passability search, looking for cells that crew can cross into.
		/// </summary>
		public IEnumerable<Pair<IntVector2D, int>> BreadthFirstPassabilitySearch(IntRect searchOrigin, int maxBreadthExpansions, Predicate<IntVector2D> allowCell = null, PartRules overrideOriginType = null)
		{
			// Level-by-level search with two queues: cellsToProcess holds the current distance and
			// newCellsToProcess the next, swapped after each level. Origin cells are all distance
			// 0 and skip allowCell, so with maxBreadthExpansions 0 only they are yielded. A cell
			// rejected by allowCell is not marked found, so it is tested again from each neighbor
			// that reaches it, and nothing expands through it. Non-origin cells read _costs, so a
			// pathfinder must exist.
			HashSet<IntVector2D> foundCells = new HashSet<IntVector2D>();
			Queue<IntVector2D> cellsToProcess = new Queue<IntVector2D>();
			Queue<IntVector2D> newCellsToProcess = new Queue<IntVector2D>();

			// Start with the origin rectangle.
			foreach (IntVector2D cell in searchOrigin)
			{
				cellsToProcess.Enqueue(cell);
				foundCells.Add(cell);
			}

			// Perform the actual search.
			for (int cellDistance = 0; cellDistance <= maxBreadthExpansions && cellsToProcess.Count > 0; cellDistance++)
			{
				while (cellsToProcess.Count > 0)
				{
					// Remove the node...
					IntVector2D cell = cellsToProcess.Dequeue();
					// Yielding before expanding means a caller that stops early skips the neighbor
					// work for that cell.
					yield return new Pair<IntVector2D, int>(cell, cellDistance);

					// Find passable neighbors...
					foreach (IntVector2D adjCell in GetAdjacentPassableCells(cell, overrideCellType: searchOrigin.Contains(cell) ? overrideOriginType : null))
					{
						// foundCells is filled when a cell is queued, not when it is dequeued, so
						// each cell is yielded at most once and at its smallest distance.
						if (foundCells.Contains(adjCell) == false)
						{
							// Ensure that the adjCell will actually be searched
							if (allowCell == null || allowCell(adjCell))
							{
								// Enlist the cell to be searched in the next loop.
								foundCells.Add(adjCell);
								newCellsToProcess.Enqueue(adjCell);
							}
						}
					}
				}

				// Swap queues and loop
				Util.Swap(ref cellsToProcess, ref newCellsToProcess);
			}
		}
		/// <summary>
		/// Checks the cell for whether crew can pass it or occupy it.
		/// </summary>
		public bool IsPassable(IntVector2D cell)
		{
			Part part = this.Ship.Parts[cell, PartRectType.Normal];
			// GetCrewSpeedFactor(0) is the speed without traffic; a zero factor makes the cell
			// impassable even though a part is there.
			return part != null && part.GetCrewSpeedFactor(0) > 0f;
		}
		/// <summary>
		/// Dumps the cost grid as box-drawing text, one character per grid cell, row by row. Bits
		/// 0x1, 0x2, 0x4, 0x8 mark finite Up, Left, Right, Down step costs, and 0x10 marks a cell
		/// with no part or zero rules speed, which switches to the light glyph set. Example: open
		/// up and down gives 0x9, '┃'; the same with no part gives 0x19, '│'. Needs an existing
		/// pathfinder.
		/// </summary>
		public void LogPassabilityState()
		{
			Logger.Log("XOffset: " + _pathfinder.XOffset);
			Logger.Log("YOffset: " + _pathfinder.YOffset);
			// The first array dimension is direction, so Height is the x extent and Depth the y
			// extent.
			Logger.Log("Array width: " + _costs.Height);
			Logger.Log("Array height: " + _costs.Depth);

			StringBuilder sb = new StringBuilder();
			for (int y = 0; y < _costs.Depth; y++)
			{
				for (int x = 0; x < _costs.Height; x++)
				{
					int cellState = 0;
					if (_costs[0, x, y] != float.PositiveInfinity) cellState |= 0x1;
					if (_costs[1, x, y] != float.PositiveInfinity) cellState |= 0x2;
					if (_costs[2, x, y] != float.PositiveInfinity) cellState |= 0x4;
					if (_costs[3, x, y] != float.PositiveInfinity) cellState |= 0x8;

					// Grid index minus offset gives back the ship cell.
					Part part = this.Ship.Parts[x - _pathfinder.XOffset, y - _pathfinder.YOffset, PartRectType.Normal];
					if (part == null || part.Rules.CrewSpeedFactor == 0f)
					{
						cellState |= 0x10;
					}

					switch (cellState)
					{
						case 0x00: sb.Append('X'); break;
						case 0x01: sb.Append('╹'); break;
						case 0x02: sb.Append('╸'); break;
						case 0x03: sb.Append('┛'); break;
						case 0x04: sb.Append('╺'); break;
						case 0x05: sb.Append('┗'); break;
						case 0x06: sb.Append('━'); break;
						case 0x07: sb.Append('┻'); break;
						case 0x08: sb.Append('╻'); break;
						case 0x09: sb.Append('┃'); break;
						case 0x0A: sb.Append('┓'); break;
						case 0x0B: sb.Append('┫'); break;
						case 0x0C: sb.Append('┏'); break;
						case 0x0D: sb.Append('┣'); break;
						case 0x0E: sb.Append('┳'); break;
						case 0x0F: sb.Append('╋'); break;
						case 0x10: sb.Append('x'); break;
						case 0x11: sb.Append('╵'); break;
						case 0x12: sb.Append('╴'); break;
						case 0x13: sb.Append('┘'); break;
						case 0x14: sb.Append('╶'); break;
						case 0x15: sb.Append('└'); break;
						case 0x16: sb.Append('─'); break;
						case 0x17: sb.Append('┴'); break;
						case 0x18: sb.Append('╷'); break;
						case 0x19: sb.Append('│'); break;
						case 0x1A: sb.Append('┐'); break;
						case 0x1B: sb.Append('┤'); break;
						case 0x1C: sb.Append('┌'); break;
						case 0x1D: sb.Append('├'); break;
						case 0x1E: sb.Append('┬'); break;
						case 0x1F: sb.Append('┼'); break;
						default: sb.Append('?'); break;
					}
				}

				sb.AppendLine();
			}

			Logger.Log(sb.ToString());
		}
		#endregion
		#region trivial update
		protected override void Update(SceneRoot root)
		{
			// Clears the pathfinder's cache once per update; does nothing before the first part
			// exists.
			if (_pathfinder != null)
			{
				_pathfinder.ClearCache();
			}
		}
		#endregion
		#region event members
		private void OnPartAdded(Part part)
		{
			// Grown by one cell on each side because AddCosts writes costs into the ring of cells
			// bordering the part. Only parts crew can move through get their own costs; neighbors
			// added later take 0.5 divided by this part's speed factor for the step into it, which
			// is infinite when that factor is zero.
			this.EnlargeToFit(part.Rect.Inflate(1, 1));
			if (part.GetCrewSpeedFactor(0) > 0)
			{
				this.AddCosts(part);
			}
		}
		private void OnPartRemoving(Part part)
		{
			// Paths are released before the costs are reset, so their traffic is taken out while
			// the part's entry costs still hold the values it was added to.
			this.RemovePaths(part);
			this.RemoveCosts(part);
		}
		private void OnDoorModified(Door door)
		{
			// A door changes the walls between two cells, so both parts are fully removed and
			// re-added, which also releases any path through either part. If both cells belong to
			// one part, it is removed and added twice.
			Part part0 = this.Ship.Parts[door.Location.Cell, PartRectType.Normal];
			Part part1 = this.Ship.Parts[door.Location.OppositeCell, PartRectType.Normal];
			if (part0 != null) this.OnPartRemoving(part0);
			if (part1 != null) this.OnPartRemoving(part1);
			if (part0 != null) this.OnPartAdded(part0);
			if (part1 != null) this.OnPartAdded(part1);
		}
		#endregion
		#region workhorse methods
		/// <summary>
		/// The first call sizes both arrays to the rect plus the margin. Later calls do nothing
		/// while the current bounds contain the rect; otherwise the bounds grow on the crossed
		/// sides, old values are copied in shifted, and a new pathfinder is built over the new
		/// array. Example: bounds starting at x -3 growing for a rect starting at -5 get a new left
		/// of -10, so offsetX is 7 and old column 0 (cell -3) lands in column 7, which is -3 plus
		/// the new XOffset of 10.
		/// </summary>
		private void EnlargeToFit(IntRect rect)
		{
			if (_pathfinder == null || _costs == null)
			{
				// If this is the case, it is the very first crew part being added. Let's create the path finder here.
				IntRect bounds = IntRect.FromEdges(rect.Left - EXTEND_EDGE_BY, rect.Top - EXTEND_EDGE_BY, rect.Right + EXTEND_EDGE_BY, rect.Bottom + EXTEND_EDGE_BY);
				_costs = new Fast3DArray<float>(4, bounds.Width, bounds.Height);
				_traffic = new Fast3DArray<float>(4, bounds.Width, bounds.Height);
				this.CreatePathfinder(bounds);
			}
			else
			{
				IntRect curBounds;
				IntRect intCurBounds = curBounds = this.GetCurBounds();
				if (intCurBounds.Contains(rect) == false)
				{
					// We must enlarge.
					IntRect newBounds = ExtendRect(curBounds, rect);
					int offsetX = curBounds.X - newBounds.X;
					int offsetY = curBounds.Y - newBounds.Y;

					// New array is bigger. Copy the old values in.
					Fast3DArray<float>
						costs = new Fast3DArray<float>(4, newBounds.Width, newBounds.Height),
						traffic = new Fast3DArray<float>(4, newBounds.Width, newBounds.Height);
					for (int y = 0; y < curBounds.Height; y++)
					{
						int yy = y + offsetY;
						for (int x = 0; x < curBounds.Width; x++)
						{
							int xx = x + offsetX;
							costs[0, xx, yy] = _costs[0, x, y];
							costs[1, xx, yy] = _costs[1, x, y];
							costs[2, xx, yy] = _costs[2, x, y];
							costs[3, xx, yy] = _costs[3, x, y];
							traffic[0, xx, yy] = _traffic[0, x, y];
							traffic[1, xx, yy] = _traffic[1, x, y];
							traffic[2, xx, yy] = _traffic[2, x, y];
							traffic[3, xx, yy] = _traffic[3, x, y];
						}
					}

					// Save the results.
					_costs = costs;
					_traffic = traffic;
					this.CreatePathfinder(newBounds);
				}
			}
		}
		/// <summary>
		/// Rebuilds the covered ship-cell rect from the pathfinder offsets and the array sizes.
		/// </summary>
		private IntRect GetCurBounds()
		{
			return new IntRect(-_pathfinder.XOffset, -_pathfinder.YOffset, _costs.Height, _costs.Depth);
		}
		/// <summary>
		/// Moves each edge that newRect crosses to EXTEND_EDGE_BY beyond newRect's matching edge
		/// and leaves the others. Example: current Left -3 and Right 11 with a new rect from -5 to
		/// 4 give Left -10 and Right 11.
		/// </summary>
		private static IntRect ExtendRect(IntRect curRect, IntRect newRect)
		{
			// If we are extending to the left...
			if (newRect.Left < curRect.Left)
			{
				curRect.Left = newRect.Left - EXTEND_EDGE_BY;
			}
			// If we are extending to the top...
			if (newRect.Top < curRect.Top)
			{
				curRect.Top = newRect.Top - EXTEND_EDGE_BY;
			}
			// If we are extending to the right...
			if (newRect.Right > curRect.Right)
			{
				curRect.Right = newRect.Right + EXTEND_EDGE_BY;
			}
			// If we are extending to the bottom...
			if (newRect.Bottom > curRect.Bottom)
			{
				curRect.Bottom = newRect.Bottom + EXTEND_EDGE_BY;
			}
			return curRect;
		}
		/// <summary>
		/// Grid index equals ship cell minus the bounds origin, hence the negated offsets. The
		/// pathfinder is built over whatever _costs holds now, so it must be rebuilt after the
		/// array is replaced.
		/// </summary>
		private void CreatePathfinder(IntRect bounds)
		{
			_pathfinder = new AStarGridPathfinder(_costs)
			{
				XOffset = -bounds.X,
				YOffset = -bounds.Y,
				CrossFactor = 0f, // No diagonals allowed
			};
		}
		/// <summary>
		/// Each step's cost has two halves: 0.5 over this part's traffic-free speed, plus 0.5 over
		/// the other cell's part speed under traffic. Example: speed 1 stepping into a neighbor
		/// with speed 0.5 and no traffic costs 0.5 + 1 = 1.5. The first loop sets the four outgoing
		/// costs of every cell in the part; the edge loops set the step from each bordering cell
		/// into the part.
		/// </summary>
		private void AddCosts(Part part)
		{
			IntRect rect = part.Rect;
			float myBaseCost = 0.5f / part.GetCrewSpeedFactor(0);

			for (int y = rect.Top; y < rect.Bottom; y++)
			{
				int pfY = y + _pathfinder.YOffset;
				for (int x = rect.Left; x < rect.Right; x++)
				{
					int pfX = x + _pathfinder.XOffset;

					// In order of TravelDirection enum...
					_costs[0, pfX, pfY] = myBaseCost + this.GetHalfTravelCost(part, x, y - 1, TravelDirection.Up);
					_costs[1, pfX, pfY] = myBaseCost + this.GetHalfTravelCost(part, x - 1, y, TravelDirection.Left);
					_costs[2, pfX, pfY] = myBaseCost + this.GetHalfTravelCost(part, x + 1, y, TravelDirection.Right);
					_costs[3, pfX, pfY] = myBaseCost + this.GetHalfTravelCost(part, x, y + 1, TravelDirection.Down);
				}
			}

			// Update top and bottom edges
			int xTop = rect.Top - 1, yBottom = rect.Bottom;
			int pfTopY = xTop + _pathfinder.YOffset, pfBottomY = yBottom + _pathfinder.YOffset;
			for (int x = rect.Left; x < rect.Right; x++)
			{
				int pfX = x + _pathfinder.XOffset;

				// Here the traffic-free half belongs to the part being entered and the traffic
				// half to the bordering cell being left.
				_costs[3, pfX, pfTopY] = myBaseCost + this.GetHalfTravelCost(part, x, xTop, TravelDirection.Down);
				_costs[0, pfX, pfBottomY] = myBaseCost + this.GetHalfTravelCost(part, x, yBottom, TravelDirection.Up);
			}

			// Update left and right edges
			int xLeft = rect.Left - 1, xRight = rect.Right;
			int pfLeftX = xLeft + _pathfinder.XOffset, pfRightX = xRight + _pathfinder.XOffset;
			for (int y = rect.Top; y < rect.Bottom; y++)
			{
				int pfY = y + _pathfinder.YOffset;

				_costs[2, pfLeftX, pfY] = myBaseCost + this.GetHalfTravelCost(part, xLeft, y, TravelDirection.Right);
				_costs[1, pfRightX, pfY] = myBaseCost + this.GetHalfTravelCost(part, xRight, y, TravelDirection.Left);
			}
		}
		private float GetHalfTravelCost(Part sourcePart, int x, int y, TravelDirection dir)
		{
			return GetHalfTravelCost(sourcePart, new IntVector2D(x, y), dir);
		}
		/// <summary>
		/// Half of a step's cost for the part at cell, using traffic stored at that cell for the
		/// opposite of dir. Returns infinity when no part is there or sourcePart is walled against
		/// it; a null sourcePart skips the wall test.
		/// </summary>
		private float GetHalfTravelCost(Part sourcePart, IntVector2D cell, TravelDirection dir)
		{
			Part destPart = this.Ship.Parts[cell, PartRectType.Normal];
			if (destPart != null && (sourcePart == null || !sourcePart.IsWalledAgainst(destPart, cell)))
			{
				int x = cell.X + _pathfinder.XOffset;
				int y = cell.Y + _pathfinder.YOffset;
				float trafficSpeedMod = _traffic[(int)dir.Opposite(), x, y];
				return 0.5f / destPart.GetCrewSpeedFactor(trafficSpeedMod);
			}
			else
			{
				// The cell is unpassable.
				return float.PositiveInfinity;
			}
		}
		/// <summary>
		/// Sets only the costs of stepping into the part from its bordering cells to infinity; the
		/// part's own cells keep their outgoing costs and _traffic is untouched.
		/// </summary>
		private void RemoveCosts(Part part)
		{
			// Removes the cost along entering the four edges of the cell.

			IntRect rect = part.Rect;
			int yTop = rect.Top - 1, yBottom = rect.Bottom;
			int xTopY = yTop + _pathfinder.YOffset, xBottomY = yBottom + _pathfinder.YOffset;
			for (int x = rect.Left; x < rect.Right; x++)
			{
				int xx = x + _pathfinder.XOffset;

				_costs[3, xx, xTopY] = float.PositiveInfinity;
				_costs[0, xx, xBottomY] = float.PositiveInfinity;
			}

			int xLeft = rect.Left - 1, xRight = rect.Right;
			int xLeftX = xLeft + _pathfinder.XOffset, xRightX = xRight + _pathfinder.XOffset;
			for (int y = rect.Top; y < rect.Bottom; y++)
			{
				int yy = y + _pathfinder.YOffset;

				_costs[2, xLeftX, yy] = float.PositiveInfinity;
				_costs[1, xRightX, yy] = float.PositiveInfinity;
			}
		}
		/// <summary>
		/// Paths at a cell are copied to a pooled list first because ReleasePath removes them from
		/// the collection being read. A path crossing several cells of the part is released at the
		/// first one and is no longer listed at the rest.
		/// </summary>
		private void RemovePaths(Part part)
		{
			using (TempList<CrewPath> pathsToRemove = TempList<CrewPath>.Alloc())
			{
				foreach (IntVector2D cell in part.GetCells(PartRectType.Normal))
				{
					pathsToRemove.AddRange(_pathsByCell[cell]);
					foreach (CrewPath path in pathsToRemove)
					{
						this.ReleasePath(path);
					}
					pathsToRemove.Clear();
				}
			}
		}
		/// <summary>
		/// A path's total traffic is split evenly over two updates per step, one at each end.
		/// Example: 3 cells and a total of 6 give 4 updates of 1.5, with the middle cell getting
		/// two. Paths of zero or one cell change nothing.
		/// </summary>
		private void AddPathTraffic(CrewPath path, float trafficDelta)
		{
			// Cost is applied to outbound.
			// The cost is instead displayed about half the way into the cell.
			if (path.Path.Count > 1)
			{
				trafficDelta /= ((path.Path.Count - 1) * 2);
			}
			else
			{
				trafficDelta = 0f;
			}

			for (int cellIndex = 0; cellIndex < path.Path.Count - 1; cellIndex++)
			{
				int nextCellIndex = cellIndex + 1;
				IntVector2D c0 = path.Path[cellIndex];
				IntVector2D c1 = path.Path[nextCellIndex];
				TravelDirection dir = Crewman.DirectionFromVector(c1 - c0);

				this.UpdateCellTraffic(c0, dir, trafficDelta);
				this.UpdateCellTraffic(c1, dir, trafficDelta);
			}
		}
		/// <summary>
		/// Raises _traffic for dir at the cell, computes that cell's half cost for the opposite
		/// direction before and after, and adds the difference to two steps: leaving the cell in
		/// the opposite direction, and leaving its neighbor at dir back into the cell. Traffic
		/// along a path thus changes the cost of moving against it.
		/// </summary>
		private void UpdateCellTraffic(IntVector2D cell, TravelDirection dir, float trafficDelta)
		{
			try
			{
				int x = cell.X + _pathfinder.XOffset;
				int y = cell.Y + _pathfinder.YOffset;
				TravelDirection oppositeDir = dir.Opposite();

				// Since trafficking occurs on the immediate region the path governs, in some cases (i.e. path turns), we might be
				// calculating the trafficking twice...

				float prevCost = this.GetHalfTravelCost(null, cell, oppositeDir);
				_traffic[(int)dir, x, y] += trafficDelta;
				float newCost = this.GetHalfTravelCost(null, cell, oppositeDir);
				float costIncrement = newCost - prevCost;
				// Infinity minus infinity is NaN; it is turned back into infinity so a blocked
				// step stays blocked.
				if (float.IsNaN(costIncrement)) costIncrement = float.PositiveInfinity;

				// Update the pathfinding values to reflect the new traffic.
				_costs[(int)oppositeDir, x, y] += costIncrement;
				IntVector2D adjCell = cell.AtDirection(dir);				
				int adjX = adjCell.X + _pathfinder.XOffset;
				int adjY = adjCell.Y + _pathfinder.YOffset;
				_costs[(int)oppositeDir, adjX, adjY] += costIncrement;
			}
			catch
			{
				// Any exception is logged with the cell, the direction and both array sizes, then
				// rethrown unchanged.
				Logger.Log("Debugging info for UpdateCellTraffic crash...");
				Logger.Log(string.Format("cell: {0}", cell));
				Logger.Log(string.Format("dir: {0}", dir));
				Logger.Log(string.Format("_traffic dimensions: {0} x {1} x {2}", _traffic.Width, _traffic.Height, _traffic.Depth));
				Logger.Log(string.Format("_costs dimensions: {0} x {1} x {2}", _costs.Width, _costs.Height, _costs.Depth));
				throw;
			}
		}
		/// <summary>
		/// Override mode ignores the cost grid and speeds: a neighbor counts if it has a part not
		/// walled against overrideCellType at this cell, yielded left, right, up, down. Otherwise a
		/// neighbor counts when the cell's stored step cost toward it is finite, yielded up, left,
		/// right, down.
		/// </summary>
		private IEnumerable<IntVector2D> GetAdjacentPassableCells(IntVector2D cell, PartRules overrideCellType = null)
		{
			if (overrideCellType != null)
			{
				// Slow but totally effective method.
				// Really, the overrideCellType belongs to the cell 'cell'. Set that first.
				IntVector2D
					left = new IntVector2D(cell.X - 1, cell.Y),
					right = new IntVector2D(cell.X + 1, cell.Y),
					up = new IntVector2D(cell.X, cell.Y - 1),
					down = new IntVector2D(cell.X, cell.Y + 1);
				Part
					leftPart = this.Ship.Parts[left, PartRectType.Normal],
					rightPart = this.Ship.Parts[right, PartRectType.Normal],
					upPart = this.Ship.Parts[up, PartRectType.Normal],
					downPart = this.Ship.Parts[down, PartRectType.Normal];
				if (leftPart != null && leftPart.IsWalledAgainst(overrideCellType, cell) == false) yield return left;
				if (rightPart != null && rightPart.IsWalledAgainst(overrideCellType, cell) == false) yield return right;
				if (upPart != null && upPart.IsWalledAgainst(overrideCellType, cell) == false) yield return up;
				if (downPart != null && downPart.IsWalledAgainst(overrideCellType, cell) == false) yield return down;
			}
			else
			{
				int x = cell.X + _pathfinder.XOffset;
				int y = cell.Y + _pathfinder.YOffset;
				float
					upCost = _costs[0, x, y],
					leftCost = _costs[1, x, y],
					rightCost = _costs[2, x, y],
					downCost = _costs[3, x, y];
				if (upCost != float.PositiveInfinity) yield return new IntVector2D(cell.X, cell.Y - 1);
				if (leftCost != float.PositiveInfinity) yield return new IntVector2D(cell.X - 1, cell.Y);
				if (rightCost != float.PositiveInfinity) yield return new IntVector2D(cell.X + 1, cell.Y);
				if (downCost != float.PositiveInfinity) yield return new IntVector2D(cell.X, cell.Y + 1);
			}
		}
		#endregion		
	}
}
