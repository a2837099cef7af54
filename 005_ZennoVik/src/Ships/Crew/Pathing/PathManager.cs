/*
 * Keeps a per-ship grid of directional step costs and foot traffic that crew pathfinding runs on,
 * and hands out and takes back crew paths. The ship's part and door events resize the grid, seed
 * or block costs for each part, and release any live path that crosses a changed part. Each path
 * found adds traffic along its steps, and that traffic raises the step costs for later searches
 * until the path is released. A per-frame counter limits how many searches may run; Update resets
 * it and clears the pathfinder cache. All grid arrays are indexed in grid space, which is
 * ship-cell space shifted by the pathfinder's XOffset and YOffset.
 */
using System;
using System.Collections.Generic;

using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Pathfinding;
using Halfling.Scene.Dim2;

using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Ships.Crew.Pathing
{
    class PathManager : ShipComponent
    {
        /// <summary>
        /// Margin in cells added on every side whenever the grid is created or grown, so each new
        /// part does not force a reallocation.
        /// </summary>
        private const int EXTEND_EDGE_BY = 10;

        private AStarGridPathfinder _pathfinder;
        /// <summary>
        /// Step cost per grid cell and direction; slot 0 is up, 1 left, 2 right, 3 down, as
        /// AddCosts fills them. PositiveInfinity marks a blocked step.
        /// </summary>
        private float[,,] _costs;
        /// <summary>
        /// Traffic per grid cell and direction, in the same layout and size as _costs; EnlargeToFit
        /// always replaces both together.
        /// </summary>
        private float[,,] _traffic;

        private readonly List<CrewPath> _paths = new List<CrewPath>();
        /// <summary>
        /// Maps each cell to every live path that passes through it, so the paths crossing a
        /// removed or changed part can be found and released.
        /// </summary>
        private readonly MultiDictionary<IntVector2D, CrewPath> _pathsByCell = new MultiDictionary<IntVector2D, CrewPath>(true);
        /// <summary>
        /// Reused buffer for RemovePaths; ReleasePath edits _pathsByCell, so the paths of a cell
        /// are copied here before they are released.
        /// </summary>
        private readonly List<CrewPath> _tempPaths = new List<CrewPath>();

        private int _searchesThisFrame;

        public CrewRules Rules
        {
            get { return Ship.Rules.Crew; }
        }

        public bool DidReachSearchLimit
        {
            get { return _searchesThisFrame >= Rules.MaxPathSearchesPerFrame; }
        }

        public bool DidReachMaxIterations
        {
            // Reports true while no pathfinder exists, which is the state before the first part is
            // added.
            get { return _pathfinder == null || _pathfinder.DidReachMaxIterations; }
        }

        public PathManager(Ship ship)
            : base(false)
        {
            // Puts this component in the path-search update bucket, where Update resets the
            // per-frame search counter.
            UpdateBucket = ObjectUpdateBucket.PathSearchUpdate;

            ship.Parts.PartAdded += OnPartAdded;
            ship.Parts.PartRemoving += OnPartRemoving;
            ship.Doors.DoorAdded += OnDoorModified;
            ship.Doors.DoorRemoved += OnDoorModified;
        }

        public CrewPath FindPath(IntVector2D start, IntVector2D end, bool limitSearchesPerFrame)
        {
            IntRect startRect = new IntRect(start.X, start.Y, 1, 1);
            IntRect endRect = new IntRect(end.X, end.Y, 1, 1);

            return FindPath(startRect, endRect, limitSearchesPerFrame);
        }

        public CrewPath FindPath(IntVector2D start, Destination end, bool limitSearchesPerFrame)
        {
            switch (end.Type)
            {
                case DestinationType.Point:
                    IntVector2D endCell = Ship.GetCellFromShipLoc(end.Point);
                    return FindPath(start, endCell, limitSearchesPerFrame);

                case DestinationType.Rect:
                    return FindPath(start, end.Rect, limitSearchesPerFrame);

                default:
                    throw new NotSupportedException("Unknown DestinationType '" + end.Type + "'.");
            }
        }

        public CrewPath FindPath(IntRect start, IntVector2D end, bool limitSearchesPerFrame)
        {
            IntRect endRect = new IntRect(end.X, end.Y, 1, 1);

            return FindPath(start, endRect, limitSearchesPerFrame);
        }

        public CrewPath FindPath(IntVector2D start, IntRect end, bool limitSearchesPerFrame)
        {
            IntRect startRect = new IntRect(start.X, start.Y, 1, 1);

            return FindPath(startRect, end, limitSearchesPerFrame);
        }

        /// <summary>
        /// Returns null when no part has been added yet, when the frame's search budget is used up,
        /// when no part lies at either rect's Location, or when the two parts are not contiguous. A
        /// search is counted against the budget before those part checks run, so a rejected request
        /// still uses a slot. A found path is recorded by cell and adds traffic, so the caller must
        /// pass it to ReleasePath once it is no longer needed.
        /// </summary>
        public CrewPath FindPath(IntRect start, IntRect end, bool limitSearchesPerFrame)
        {
            if (_pathfinder == null)
            {
                return null;
            }

            if (limitSearchesPerFrame)
            {
                if (_searchesThisFrame >= Rules.MaxPathSearchesPerFrame)
                {
                    return null;
                }
                _searchesThisFrame++;
            }

            Part startPart = Ship.Parts[start.Location];
            Part endPart = Ship.Parts[end.Location];

            if(startPart == null || endPart == null)
            {
                return null;
            }

            if(!Ship.PathContiguity.ArePartsContiguous(startPart, endPart))
            {
                return null;
            }

            // The contiguity check above comes first, so a null result here counts as a failure
            // and throws.
            CompletedGridPath res = _pathfinder.FindShortestPath(start, end, int.MaxValue);

            if (res == null)
            {
                throw new InvalidOperationException("Pathfind operation failed!");
            }

            var crewPath = new CrewPath(res);
            _paths.Add(crewPath);

            foreach (var cell in res.Path)
            {
                _pathsByCell.Add(cell, crewPath);
            }

            AddPathTraffic(crewPath, Rules.TotalPathTrafficIncrease);
            return crewPath;
        }

        /// <summary>
        /// Returns false when the path is unknown or was already released, so a second release does
        /// nothing. Otherwise it takes back the same total traffic that FindPath added, removes the
        /// path from every cell index and tells the path it was released.
        /// </summary>
        public bool ReleasePath(CrewPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if(_paths.Remove(path))
            {
                AddPathTraffic(path, -Rules.TotalPathTrafficIncrease);

                foreach(var cell in path.Path)
                {
                    _pathsByCell.Remove(cell, path);
                }

                path.OnReleased();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Yields the crew on each cell reachable from the origin, in the order the pathfinder
        /// reports the cells. It yields nothing until a pathfinder exists.
        /// </summary>
        public IEnumerable<Crewman> SearchCrewFrom(IntRect searchOrigin, int maxSearchIterations = int.MaxValue)
        {
            if (_pathfinder != null)
            {
                foreach (var cell in _pathfinder.FindAllShortestDistances(searchOrigin, null, maxSearchIterations))
                {
                    var crewAt = Ship.Crew.GetCrewAt(cell.Node);

                    foreach (var member in crewAt)
                    {
                        yield return member;
                    }
                }
            }
        }

        public IEnumerable<Part> SearchPartsFrom(IntRect searchOrigin, int maxSearchIterations = int.MaxValue)
        {
            if (_pathfinder != null)
            {
                // A part covers several cells, so the set makes each part come out once, at the
                // first of its cells that the search reaches.
                var encountered = new HashSet<Part>();
                foreach (var cell in _pathfinder.FindAllShortestDistances(searchOrigin, null, maxSearchIterations))
                {
                    var part = Ship.Parts[cell.Node];

                    if (!encountered.Add(part))
                    {
                        continue;
                    }

                    yield return part;
                }
            }
        }

        //Searches from the origin cell, passing through the origin part at overrideOriginType (essentially pretending
        //that the search origin cells are that type of part)
        public IEnumerable<Pair<IntVector2D, int>> BreadthFirstPassabilitySearch(IntVector2D searchOrigin, int maxBreadthExpansions, Predicate<IntVector2D> allowCell = null, PartRules overrideOriginType = null)
        {
            return BreadthFirstPassabilitySearch(new IntRect(searchOrigin, IntVector2D.One), maxBreadthExpansions, allowCell, overrideOriginType);
        }

        /// <summary>
        /// Yields each reachable cell once, paired with its ring number: the origin cells are ring
        /// 0, their new neighbours ring 1, and so on. With maxBreadthExpansions 2, rings 0, 1 and 2
        /// are yielded and the loop stops when iter reaches 3. Cells rejected by allowCell are
        /// neither yielded nor expanded, but the origin cells are always yielded.
        /// </summary>
        public IEnumerable<Pair<IntVector2D, int>> BreadthFirstPassabilitySearch(IntRect searchOrigin, int maxBreadthExpansions, Predicate<IntVector2D> allowCell = null, PartRules overrideOriginType = null)
        {
            var closed = new HashSet<IntVector2D>();
            var curOpen = new Queue<IntVector2D>();
            var nextOpen = new Queue<IntVector2D>();

            foreach (var start in searchOrigin)
            {
                curOpen.Enqueue(start);
                // Cells are marked closed when queued rather than when dequeued, so a cell reached
                // from two neighbours in one ring is only queued once.
                closed.Add(start);
            }

            int iter = 0;
            while (iter <= maxBreadthExpansions && curOpen.Count > 0)
            {
                while (curOpen.Count > 0)
                {
                    IntVector2D cell = curOpen.Dequeue();
                    yield return new Pair<IntVector2D, int>(cell, iter);

                    // Origin cells test walls against overrideOriginType when one is given; all
                    // other cells use the cost grid, where an infinite cost means the step is
                    // blocked.
                    foreach (IntVector2D adj in GetAdjacentPassableCells(cell, searchOrigin.Contains(cell) ? overrideOriginType : null))
                    {
                        //We handle wall checking during adjacent testing
                        if (!closed.Contains(adj))
                        {
                            if (allowCell == null || allowCell(adj))
                            {
                                closed.Add(adj);
                                nextOpen.Enqueue(adj);
                            }
                        }
                    }
                }

                //Swap current and next queues
                var temp = curOpen;
                curOpen = nextOpen;
                nextOpen = temp;

                iter++;
            }
        }

        /// <summary>
        /// A cell counts as passable only if a part covers it and that part gives crew a speed
        /// factor above zero.
        /// </summary>
        public bool IsPassable(IntVector2D cell)
        {
            Part part = Ship.Parts[cell];
            return part != null && part.GetCrewSpeedFactor() > 0f;
        }

        //This is provided as a debug, in order to easily check passability and congestion.
        public void DrawCongestionOverlays()
        {
            var prev = App.Renderer.WorldTransform;
            App.Renderer.WorldTransform = Node.WorldTransform;

            App.Renderer.SetToMaterial(null);

            var goodColor = new Color(0.0f, 1.0f, 0.0f, 0.5f);
            var badColor = new Color(1.0f, 0.0f, 0.0f, 0.5f);
            // Walks the whole grid, converting each grid index back to a ship cell by subtracting
            // the offset, and skips cells with no part.
            for (int cellX = 0; cellX < _traffic.GetLength(0); cellX++)
            {
                int trueX = (cellX - _pathfinder.XOffset);
                for (int cellY = 0; cellY < _traffic.GetLength(1); cellY++)
                {
                    int trueY = (cellY - _pathfinder.YOffset);

                    var part = Ship.Parts[trueX, trueY];
                    if (part == null)
                    {
                        continue;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        float traffic = _traffic[cellX, cellY, i];
                        // Traffic 0 gives green, traffic 1 gives red, and 0.5 gives the colour
                        // halfway between them.
                        Color color = Color.Lerp(goodColor, badColor, traffic);
                        Vector2D pos;

                        switch ((TravelDirection)((byte)i))
                        {
                            case TravelDirection.Up:
                                pos = new Vector2D(trueX + 0.5f, trueY + 0.25f);
                                break;

                            case TravelDirection.Left:
                                pos = new Vector2D(trueX + 0.25f, trueY + 0.5f);
                                break;

                            case TravelDirection.Right:
                                pos = new Vector2D(trueX + 0.75f, trueY + 0.5f);
                                break;

                            case TravelDirection.Down:
                                pos = new Vector2D(trueX + 0.5f, trueY + 0.75f);
                                break;

                            default:
                                throw new NotSupportedException("Unknown TravelDirection '" + (TravelDirection)((byte)i) + "'.");
                        }

                        // A third-of-a-cell square rotated by pi/4 and set a quarter cell toward
                        // the side its direction slot names, so the four markers of a cell do not
                        // overlap.
                        var quad = new Quad(new Rect(Vector2D.Zero, new Vector2D(0.33f, 0.33f)) { Center = pos }, (float)Math.PI / 4, color);
                        App.Renderer.Draw(ref quad);
                    }
                }
            }

            // Puts back the world transform saved at the start so later drawing is not shifted
            // into ship space.
            App.Renderer.WorldTransform = prev;
        }

        protected override void Update(SceneRoot root)
        {
            // Starts the next frame's search budget from zero; FindPath only counts against it
            // when limitSearchesPerFrame is set.
            _searchesThisFrame = 0;

            if (_pathfinder != null)
            {
                _pathfinder.ClearCache();
            }
        }

        #region Event Handlers

        private void OnPartAdded(Part part)
        {
            // Grows by one extra cell on each side because AddCosts also writes into the row and
            // column just outside the part.
            EnlargeToFit(part.Rect.Inflate(1, 1));

            // Parts crew cannot cross get no costs seeded, but they still get the status events
            // below so a later revival can seed them.
            if (part.GetCrewSpeedFactor() > 0)
            {
                AddCosts(part);
            }

            part.OperationDestroyed += OnPartOperationStatusChanged;
            part.OperationRevived += OnPartOperationStatusChanged;
        }

        private void OnPartRemoving(Part part)
        {
            // Paths are released before costs are blocked so that their traffic is taken out while
            // the part's grid entries are still in place.
            RemovePaths(part);
            RemoveCosts(part);

            part.OperationDestroyed -= OnPartOperationStatusChanged;
            part.OperationRevived -= OnPartOperationStatusChanged;
        }

        /// <summary>
        /// A revived part with a positive speed factor gets its costs seeded again; otherwise every
        /// path through it is released and entry into it is blocked.
        /// </summary>
        private void OnPartOperationStatusChanged(object sender, EventArgs e)
        {
            var part = (Part)sender;

            if (part.GetCrewSpeedFactor() > 0)
            {
                AddCosts(part);
            }
            else
            {
                RemovePaths(part);
                RemoveCosts(part);
            }
        }

        /// <summary>
        /// A door changes the walls between its two cells, so both parts are fully removed and then
        /// added back, which releases paths through them and recomputes their costs. Both removals
        /// run before either addition so each part is re-seeded against its neighbour's current
        /// state. Removal unsubscribes the status events and addition subscribes them again,
        /// leaving one subscription per part.
        /// </summary>
        private void OnDoorModified(DoorLocation obj)
        {
            //Call the Part events for both
            Part cellPart = Ship.Parts[obj.Cell];
            Part otherPart = Ship.Parts[obj.OppositeCell];

            if (cellPart != null)
            {
                OnPartRemoving(cellPart);
            }

            if (otherPart != null)
            {
                OnPartRemoving(otherPart);
            }

            if (cellPart != null)
            {
                OnPartAdded(cellPart);
            }

            if (otherPart != null)
            {
                OnPartAdded(otherPart);
            }
        }

        #endregion

        #region CostMap Handling

        /// <summary>
        /// The first call creates both grids and the pathfinder around the rect plus the margin.
        /// Later calls only reallocate when the rect falls outside the current bounds, copying old
        /// values into the new arrays and building a new pathfinder over them.
        /// </summary>
        private void EnlargeToFit(IntRect rect)
        {
            if (_pathfinder == null || _costs == null)
            {
                IntRect bounds = IntRect.FromEdges(rect.Left - EXTEND_EDGE_BY, rect.Top - EXTEND_EDGE_BY
                    , rect.Right + EXTEND_EDGE_BY, rect.Bottom + EXTEND_EDGE_BY);
                _costs = new float[bounds.Width, bounds.Height, 4];
                _traffic = new float[bounds.Width, bounds.Height, 4];
                CreatePathfinder(bounds);
            }
            else
            {
                IntRect curBounds = GetCurBounds();
                if (!curBounds.Contains(rect))
                {
                    //Need to resize the map
                    IntRect newBounds = ExtendRect(curBounds, rect);
                    // With current bounds starting at X -11 and new bounds at X -21, deltaX is 10,
                    // so old grid column 0 lands in new column 10.
                    int deltaX = curBounds.X - newBounds.X;
                    int deltaY = curBounds.Y - newBounds.Y;

                    var newCosts = new float[newBounds.Width, newBounds.Height, 4];
                    var newTraffic = new float[newBounds.Width, newBounds.Height, 4];
                    for (int x = 0; x < curBounds.Width; x++)
                    {
                        int xDest = x + deltaX;
                        for (int y = 0; y < curBounds.Height; y++)
                        {
                            int yDest = y + deltaY;

                            newCosts[xDest, yDest, 0] = _costs[x, y, 0];
                            newCosts[xDest, yDest, 1] = _costs[x, y, 1];
                            newCosts[xDest, yDest, 2] = _costs[x, y, 2];
                            newCosts[xDest, yDest, 3] = _costs[x, y, 3];

                            newTraffic[xDest, yDest, 0] = _traffic[x, y, 0];
                            newTraffic[xDest, yDest, 1] = _traffic[x, y, 1];
                            newTraffic[xDest, yDest, 2] = _traffic[x, y, 2];
                            newTraffic[xDest, yDest, 3] = _traffic[x, y, 3];
                        }
                    }

                    _costs = newCosts;
                    _traffic = newTraffic;
                    CreatePathfinder(newBounds);
                }
            }
        }

        /// <summary>
        /// CreatePathfinder stores the negated bounds origin as the offsets, so negating them again
        /// gives back the bounds in ship cells.
        /// </summary>
        private IntRect GetCurBounds()
        {
            return new IntRect(-_pathfinder.XOffset, -_pathfinder.YOffset, _costs.GetLength(0), _costs.GetLength(1));
        }

        /// <summary>
        /// Only the sides the new rect crosses are moved, and each moved side gets the margin: with
        /// the current Right at 20 and the new rect's Right at 25, the result's Right is 35.
        /// </summary>
        private static IntRect ExtendRect(IntRect curRect, IntRect newRect)
        {
            if (newRect.Left < curRect.Left)
            {
                curRect.Left = newRect.Left - EXTEND_EDGE_BY;
            }

            if (newRect.Top < curRect.Top)
            {
                curRect.Top = newRect.Top - EXTEND_EDGE_BY;
            }

            if (newRect.Right > curRect.Right)
            {
                curRect.Right = newRect.Right + EXTEND_EDGE_BY;
            }

            if (newRect.Bottom > curRect.Bottom)
            {
                curRect.Bottom = newRect.Bottom + EXTEND_EDGE_BY;
            }

            return curRect;
        }

        /// <summary>
        /// The offsets turn ship cells into grid indices: with bounds starting at X -11, ship cell
        /// -11 maps to grid column 0.
        /// </summary>
        private void CreatePathfinder(IntRect bounds)
        {
            _pathfinder = new AStarGridPathfinder(_costs)
            {
                XOffset = -bounds.X,
                YOffset = -bounds.Y
            };
        }

        /// <summary>
        /// Each step costs half the time of leaving the current cell plus half the time of entering
        /// the neighbour. With a speed factor of 1 on both sides and no traffic, a step costs 0.5 +
        /// 0.5 = 1. Steps into a missing or walled-off neighbour cost PositiveInfinity.
        /// </summary>
        private void AddCosts(Part part)
        {
            IntRect rect = part.Rect;

            float baseCost = 0.5f / part.GetCrewSpeedFactor();

            //Seed inward
            for (int x = rect.Left; x < rect.Right; x++)
            {
                int xGridDest = x + _pathfinder.XOffset;
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    int yGridDest = y + _pathfinder.YOffset;

                    _costs[xGridDest, yGridDest, 0] = baseCost + GetHalfTravelCost(part, x, y - 1, TravelDirection.Up);
                    _costs[xGridDest, yGridDest, 1] = baseCost + GetHalfTravelCost(part, x - 1, y, TravelDirection.Left);
                    _costs[xGridDest, yGridDest, 2] = baseCost + GetHalfTravelCost(part, x + 1, y, TravelDirection.Right);
                    _costs[xGridDest, yGridDest, 3] = baseCost + GetHalfTravelCost(part, x, y + 1, TravelDirection.Down);
                }
            }

            //Seed outwards into the row/column adjacent to the part.
            int prevRow = rect.Top - 1;
            int nextRow = rect.Bottom;

            int prevRowGrid = prevRow + _pathfinder.YOffset;
            int nextRowGrid = nextRow + _pathfinder.YOffset;

            for (int x = rect.Left; x < rect.Right; x++)
            {
                int xGridDest = x + _pathfinder.XOffset;

                _costs[xGridDest, prevRowGrid, 3] = baseCost + GetHalfTravelCost(part, x, prevRow, TravelDirection.Down);
                _costs[xGridDest, nextRowGrid, 0] = baseCost + GetHalfTravelCost(part, x, nextRow, TravelDirection.Up);
            }

            int prevCol = rect.Left - 1;
            int nextCol = rect.Right;

            int prevColGrid = prevCol + _pathfinder.XOffset;
            int nextColGrid = nextCol + _pathfinder.XOffset;

            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                int yGridDest = y + _pathfinder.YOffset;

                _costs[prevColGrid, yGridDest, 2] = baseCost + GetHalfTravelCost(part, prevCol, y, TravelDirection.Right);
                _costs[nextColGrid, yGridDest, 1] = baseCost + GetHalfTravelCost(part, nextCol, y, TravelDirection.Left);
            }
        }

        private float GetHalfTravelCost(Part sourcePart, int x, int y, TravelDirection dir)
        {
            IntVector2D source = new IntVector2D(x, y);
            return GetHalfTravelCost(sourcePart, source, dir);
        }

        /// <summary>
        /// Returns the half cost of entering cell, using the traffic recorded there in the
        /// direction opposite to dir. A null sourcePart skips the wall test, which
        /// UpdateCellTraffic relies on.
        /// </summary>
        private float GetHalfTravelCost(Part sourcePart, IntVector2D cell, TravelDirection dir)
        {
            Part cellPart = Ship.Parts[cell];
            if (cellPart != null)
            {
                if (sourcePart == null || !sourcePart.IsWalledAgainst(cellPart, cell))
                {
                    int crossGridX = cell.X + _pathfinder.XOffset;
                    int crossGridY = cell.Y + _pathfinder.YOffset;

                    float traffic = _traffic[crossGridX, crossGridY, (byte)dir.Opposite()];
                    return 0.5f / cellPart.GetCrewSpeedFactor(traffic);
                }
            }

            return float.PositiveInfinity;
        }

        /// <summary>
        /// Only steps entering the part from outside are set to PositiveInfinity; that alone cuts
        /// the part off from the rest of the grid.
        /// </summary>
        private void RemoveCosts(Part part)
        {
            IntRect rect = part.Rect;

            //Block entry into the part from the row/column adjacent to it.
            int prevRow = rect.Top - 1;
            int nextRow = rect.Bottom;

            int prevRowGrid = prevRow + _pathfinder.YOffset;
            int nextRowGrid = nextRow + _pathfinder.YOffset;

            for (int x = rect.Left; x < rect.Right; x++)
            {
                int xGridDest = x + _pathfinder.XOffset;

                _costs[xGridDest, prevRowGrid, 3] = float.PositiveInfinity;
                _costs[xGridDest, nextRowGrid, 0] = float.PositiveInfinity;
            }

            int prevCol = rect.Left - 1;
            int nextCol = rect.Right;

            int prevColGrid = prevCol + _pathfinder.XOffset;
            int nextColGrid = nextCol + _pathfinder.XOffset;

            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                int yGridDest = y + _pathfinder.YOffset;

                _costs[prevColGrid, yGridDest, 2] = float.PositiveInfinity;
                _costs[nextColGrid, yGridDest, 1] = float.PositiveInfinity;
            }
        }

        /// <summary>
        /// Releasing a path removes it from every cell it crosses, so a path found at one cell is
        /// not found again at a later cell of the part.
        /// </summary>
        private void RemovePaths(Part part)
        {
            foreach (var cell in part.GetCells())
            {
                _tempPaths.AddRange(_pathsByCell[cell]);

                foreach (var path in _tempPaths)
                {
                    ReleasePath(path);
                }

                _tempPaths.Clear();
            }
        }

        /// <summary>
        /// The total delta is split evenly over both ends of every step: a five-cell path has four
        /// steps and eight updates, so each update gets delta / 8 and the sum equals the total.
        /// </summary>
        private void AddPathTraffic(CrewPath path, float trafficDelta)
        {
            if (path.Path.Count > 1)
            {
                trafficDelta /= (path.Path.Count - 1) * 2;
            }
            else
            {
                trafficDelta = 0f;
            }

            //If there are one or fewer steps, traffic will remain 0.
            for (int i = 0; i < path.Path.Count - 1; i++)
            {
                IntVector2D cur = path.Path[i];
                IntVector2D next = path.Path[i + 1];
                TravelDirection dir = Crewman.DirectionFromVector(next - cur);

                UpdateCellTraffic(cur, dir, trafficDelta);
                UpdateCellTraffic(next, dir, trafficDelta);
            }
        }

        /// <summary>
        /// The traffic change is turned into a cost change by reading the half cost before and
        /// after, and that difference is added to the steps entering this cell and entering its
        /// neighbour in dir.
        /// </summary>
        private void UpdateCellTraffic(IntVector2D cell, TravelDirection dir, float trafficDelta)
        {
            //We change the foot traffic first.
            int cellGX = cell.X + _pathfinder.XOffset;
            int cellGY = cell.Y + _pathfinder.YOffset;
            TravelDirection opp = dir.Opposite();
            float preTraffic = GetHalfTravelCost(null, cell, opp);
            _traffic[cellGX, cellGY, (byte)dir] += trafficDelta;
            float postTraffic = GetHalfTravelCost(null, cell, opp);

            float travelCostDelta = postTraffic - preTraffic;
            // When both readings are infinite the difference is NaN; treating it as infinite keeps
            // a blocked step blocked instead of turning its cost into NaN.
            if (float.IsNaN(travelCostDelta))
            {
                travelCostDelta = float.PositiveInfinity;
            }

            _costs[cellGX, cellGY, (byte)opp] += travelCostDelta;

            //For front traffic we use the same delta, but the address is the neighbor of the cell, or AtDirection(dir)
            IntVector2D adj = cell.AtDirection(dir);
            int adjGX = adj.X + _pathfinder.XOffset;
            int adjGY = adj.Y + _pathfinder.YOffset;
            _costs[adjGX, adjGY, (byte)opp] += travelCostDelta;
        }

        /// <summary>
        /// With an override type, walls are tested as if the cell were that part type, and a
        /// neighbour only needs a part to exist; otherwise the cell's own cost slots decide, and
        /// any finite cost counts as passable.
        /// </summary>
        private IEnumerable<IntVector2D> GetAdjacentPassableCells(IntVector2D cell, PartRules overrideCellType = null)
        {
            if(overrideCellType != null)
            {
                IntVector2D left = new IntVector2D(cell.X - 1, cell.Y);
                IntVector2D right = new IntVector2D(cell.X + 1, cell.Y);
                IntVector2D top = new IntVector2D(cell.X, cell.Y - 1);
                IntVector2D bottom = new IntVector2D(cell.X, cell.Y + 1);

                Part p0 = Ship.Parts[left];
                Part p1 = Ship.Parts[right];
                Part p2 = Ship.Parts[top];
                Part p3 = Ship.Parts[bottom];

                if (p0 != null && !p0.IsWalledAgainst(overrideCellType, cell))
                {
                    yield return left;
                }

                if (p1 != null && !p1.IsWalledAgainst(overrideCellType, cell))
                {
                    yield return right;
                }

                if (p2 != null && !p2.IsWalledAgainst(overrideCellType, cell))
                {
                    yield return top;
                }

                if (p3 != null && !p3.IsWalledAgainst(overrideCellType, cell))
                {
                    yield return bottom;
                }
            }
            else
            {
                int gridX = cell.X + _pathfinder.XOffset;
                int gridY = cell.Y + _pathfinder.YOffset;

                float cUp = _costs[gridX, gridY, 0];
                float cLeft = _costs[gridX, gridY, 1];
                float cRight = _costs[gridX, gridY, 2];
                float cDown = _costs[gridX, gridY, 3];

                if (cUp != float.PositiveInfinity)
                {
                    yield return new IntVector2D(cell.X, cell.Y - 1);
                }

                if (cLeft != float.PositiveInfinity)
                {
                    yield return new IntVector2D(cell.X - 1, cell.Y);
                }
                if (cRight != float.PositiveInfinity)
                {
                    yield return new IntVector2D(cell.X + 1, cell.Y);
                }

                if (cDown != float.PositiveInfinity)
                {
                    yield return new IntVector2D(cell.X, cell.Y + 1);
                }
            }
        }

        #endregion
    }
}
