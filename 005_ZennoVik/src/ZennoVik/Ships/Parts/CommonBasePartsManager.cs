/*
 * Tracks the parts placed on a ship's cell grid and keeps several lookups in step: an ordered
 * list, a cell-to-part map, a category multimap and a spatial tree of part rectangles in
 * ship-local coordinates. Subclasses change the set through AddPart and RemovePart, which update
 * every lookup together with mass, total cost and the forward-facing part, then mark the cached
 * bounds stale. BoundingRect and BoundingCircle rebuild those caches lazily on their next read.
 * Queries by cell, rectangle, category or shape read the lookups, with world-space shapes first
 * transformed into ship space. Listeners hear of changes through before/after part events and
 * through handlers registered for single grid cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Scene.Dim2;

namespace ZennoVik.Ships.Parts
{
    /// <summary>
    /// Provides a base class for components that manage parts for a ship.
    /// </summary>
    /// <typeparam name="TPart">The type of part the management.</typeparam>
    internal abstract class CommonBasePartsManager<TPart> : ShipComponent, IEnumerable<TPart>
        where TPart : CommonBasePart
    {
        /// <summary>
        /// One reusable result buffer per thread, so the collection-filling shape query allocates
        /// no new list each call; because the field is static in a generic class, each TPart type
        /// gets its own buffer.
        /// </summary>
        [ThreadStatic]
        private static List<Geo<TPart, Rect>> _threadGeoList;

        /// <summary>
        /// Keeps parts sorted by column and then row of their Location, which fixes the order of
        /// enumeration and of the integer indexer.
        /// </summary>
        private readonly OrderedSet<TPart> _parts = new OrderedSet<TPart>(CompareParts);
        /// <summary>
        /// Has one entry for every cell a part covers, so a multi-cell part appears under several
        /// keys; a cell that is already taken makes Dictionary.Add throw inside AddPart.
        /// </summary>
        private readonly Dictionary<IntVector2D, TPart> _partsByCell = new Dictionary<IntVector2D, TPart>();
        private readonly MultiDictionary<string, TPart> _partsByCategory = new MultiDictionary<string, TPart>(false);
        private readonly GeoTree<TPart, Rect> _partsTree = new GeoTree<TPart, Rect>();
        /// <summary>
        /// Holds the key that AddGetKey returned for each part, because the tree is removed from by
        /// key rather than by part.
        /// </summary>
        private readonly Dictionary<TPart, int> _partsTreeKeys = new Dictionary<TPart, int>();

        /// <summary>
        /// Each value is a multicast delegate that combines every handler registered for that cell.
        /// </summary>
        private readonly Dictionary<IntVector2D, Action<IntVector2D>> _cellAddedHandlers = new Dictionary<IntVector2D, Action<IntVector2D>>();
        private readonly Dictionary<IntVector2D, Action<IntVector2D>> _cellRemovedHandlers = new Dictionary<IntVector2D, Action<IntVector2D>>();

        /// <summary>
        /// Both flags are set together on every add and remove because the circle is centred on the
        /// rectangle's center and must be rebuilt whenever the rectangle is.
        /// </summary>
        private bool _needsReBoundRect;
        private bool _needsReBoundCircle;

        public event Action<TPart> PartAdding;
        public event Action<TPart> PartAdded;
        public event Action<TPart> PartRemoving;
        public event Action<TPart> PartRemoved;
        public event EventHandler<EventArgs> PartsChanging;
        public event EventHandler<EventArgs> PartsChanged;

        public int Count { get { return _parts.Count; } }

        /// <summary>
        /// Returns null (the default for the reference type) when no part covers the cell.
        /// </summary>
        public TPart this[IntVector2D cell]
        {
            get
            {
                TPart part;
                _partsByCell.TryGetValue(cell, out part);
                return part;
            }
        }

        public TPart this[int column, int row]
        {
            get { return this[new IntVector2D(column, row)]; }
        }

        /// <summary>
        /// Index order follows CompareParts, so index 0 is the part with the lowest column and then
        /// the lowest row.
        /// </summary>
        public TPart this[int index]
        {
            get { return _parts[index]; }
        }

        public IntRect? BoundingRect
        {
            get
            {
                // Rebuilds as the union of every part rectangle; with no parts the loop never runs
                // and the result stays null.
                if (_needsReBoundRect)
                {
                    p_boundingRect = null;
                    foreach (TPart part in this)
                    {
                        if (!p_boundingRect.HasValue)
                            p_boundingRect = part.Rect;
                        else
                            p_boundingRect = p_boundingRect.Value.Union(part.Rect);
                    }
                    _needsReBoundRect = false;
                }

                return p_boundingRect;
            }
        }
        private IntRect? p_boundingRect;

        /// <summary>
        /// Smallest circle centred on LocalCenter that holds every corner of every part rectangle;
        /// null when there are no parts.
        /// </summary>
        public Circle? BoundingCircle
        {
            get
            {
                if (_needsReBoundCircle)
                {
                    if (Count == 0)
                        p_boundingCircle = null;
                    else
                    {
                        // For example, one part whose rectangle runs from (0,0) to (2,2) gives
                        // center (1,1), and each corner lies sqrt(2) away, so the radius is about
                        // 1.414.
                        Vector2D center = LocalCenter;
                        float maxSquared = 0;
                        foreach (Vector2D point in GetBoundingPoints())
                        {
                            float sq = (center - point).MagnitudeSquared;
                            maxSquared = Math.Max(sq, maxSquared);
                        }
                        p_boundingCircle = new Circle(center, (float)Math.Sqrt(maxSquared));
                    }

                    _needsReBoundCircle = false;
                }

                return p_boundingCircle;
            }
        }
        private Circle? p_boundingCircle;

        /// <summary>
        /// Falls back to 0 when there are no parts, so callers never have to deal with a null
        /// circle.
        /// </summary>
        public float BoundingRadius
        {
            get
            {
                Circle? c = BoundingCircle;
                return c.HasValue ? c.Value.Radius : 0;
            }
        }

        public float Mass { get; private set; }

        public Vector2D LocalCenter
        {
            get
            {
                // Guards the .Value below, which would throw on the null BoundingRect of an empty
                // manager.
                if (_parts.Count <= 0)
                    return Vector2D.Zero;
                return ((Rect)BoundingRect.Value).Center;
            }
        }

        public Vector2D WorldCenter
        {
            get { return Node.TransformPointToWorld(LocalCenter); }
        }

        public TPart ForwardFacingPart { get; private set; }

        public int TotalCost { get; private set; }

        protected CommonBasePartsManager(bool enableNetworking = false)
            : base(enableNetworking) { }

        /// <summary>
        /// Only the running mass total changes; the center argument is not used. RemovePart passes
        /// a negative mass to subtract a part.
        /// </summary>
        public void AddArbitraryMass(float mass, Vector2D center)
        {
            Mass += mass;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public IEnumerator<TPart> GetEnumerator()
        {
            return _parts.GetEnumerator();
        }

        public bool HasPart(TPart part)
        {
            if (part == null)
                throw new ArgumentNullException("part");
            return _parts.Contains(part);
        }

        public bool HasPartAt(IntVector2D cell)
        {
            return _partsByCell.ContainsKey(cell);
        }

        public bool HasPartAt(int column, int row)
        {
            return HasPartAt(new IntVector2D(column, row));
        }

        /// <summary>
        /// Right and Bottom are exclusive, so a rect with zero width or height checks no cells and
        /// returns false.
        /// </summary>
        public bool HasPartAt(IntRect rect)
        {
            for (int x = rect.Left; x < rect.Right; x++)
            {
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    if (HasPartAt(x, y))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks only the ring of cells that share an edge, not the diagonal corners: for Left=2,
        /// Right=4, Top=1, Bottom=3 it probes (2,0),(3,0),(2,3),(3,3) above and below, then
        /// (1,1),(1,2),(4,1),(4,2) to the sides.
        /// </summary>
        public bool HasPartAdjacentTo(IntRect rect)
        {
            for (int x = rect.Left; x < rect.Right; x++)
            {
                if (HasPartAt(x, rect.Top - 1))
                    return true;
                if (HasPartAt(x, rect.Bottom))
                    return true;
            }
            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                if (HasPartAt(rect.Left - 1, y))
                    return true;
                if (HasPartAt(rect.Right, y))
                    return true;
            }
            return false;
        }

        public TPart GetPartUnderWorldPoint(Vector2D worldPoint)
        {
            return GetPartUnderShipPoint(Node.TransformPointFromWorld(worldPoint));
        }

        /// <summary>
        /// Converts the ship-space point to a grid cell and returns null if no part covers that
        /// cell.
        /// </summary>
        public TPart GetPartUnderShipPoint(Vector2D shipPoint)
        {
            return this[Ships.Ship.GetCellFromShipLoc(shipPoint)];
        }

        public bool IntersectsWithLocalShape(IShape localShape)
        {
            if (localShape == null)
                throw new ArgumentNullException("localShape");
            return _partsTree.FindIntersectsWith(localShape).Any();
        }
        /// <summary>
        /// Results come lazily from the tree query, so the shape is tested when the sequence is
        /// enumerated, not when this method returns.
        /// </summary>
        public IEnumerable<TPart> FindIntersectsWithLocalShape(IShape localShape)
        {
            if (localShape == null)
                throw new ArgumentNullException("localShape");
            return _partsTree.FindIntersectsWith(localShape)
                .Select(geo => geo.Object);
        }
        public void FindIntersectsWithLocalShape(IShape localShape, ICollection<TPart> found)
        {
            if (localShape == null)
                throw new ArgumentNullException("localShape");
            if (found == null)
                throw new ArgumentNullException("found");
            // The shared per-thread buffer is filled by the tree, copied into the caller's
            // collection, then cleared so the next call on this thread starts empty.
            List<Geo<TPart, Rect>> geoList = GetGeoList();
            _partsTree.FindIntersectsWith(localShape, geoList);
            for (int i = 0; i < geoList.Count; i++)
                found.Add(geoList[i].Object);
            geoList.Clear();
        }

        public bool IntersectsWithWorldShape(IShape worldShape)
        {
            if (worldShape == null)
                throw new ArgumentNullException("worldShape");
            // The tree stores part rectangles in ship-local coordinates, so a world shape is moved
            // into that space before the query; the other world-shape overloads work the same way.
            IShape localShape = Ship.TransformShapeFromWorld(worldShape);
            return IntersectsWithLocalShape(localShape);
        }
        public IEnumerable<TPart> FindIntersectsWithWorldShape(IShape worldShape)
        {
            if (worldShape == null)
                throw new ArgumentNullException("worldShape");
            IShape localShape = Ship.TransformShapeFromWorld(worldShape);
            return FindIntersectsWithLocalShape(localShape);
        }
        public void FindIntersectsWithWorldShape(IShape worldShape, ICollection<TPart> found)
        {
            if (worldShape == null)
                throw new ArgumentNullException("worldShape");
            IShape localShape = Ship.TransformShapeFromWorld(worldShape);
            FindIntersectsWithLocalShape(localShape, found);
        }

        public IEnumerable<IntVector2D> GetOccupiedCells()
        {
            return _partsByCell.Keys;
        }

        /// <summary>
        /// Is true only if every listed category has at least one part; an empty argument list
        /// gives true.
        /// </summary>
        public bool HasPrerequisitCategories(params string[] categories)
        {
            if (categories == null)
                throw new ArgumentNullException("categories");
            return categories.All(category => _partsByCategory.ContainsKey(category));
        }

        public IEnumerable<TPart> GetPartsInCategory(string category)
        {
            return _partsByCategory[category];
        }

        /// <summary>
        /// Several handlers on the same cell are chained into one delegate, and each runs when a
        /// part covering that cell is added.
        /// </summary>
        public void RegisterCellAddedHandler(IntVector2D cell, Action<IntVector2D> handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");
            Action<IntVector2D> existing;
            if (_cellAddedHandlers.TryGetValue(cell, out existing))
                _cellAddedHandlers[cell] = existing + handler;
            else
                _cellAddedHandlers.Add(cell, handler);
        }

        /// <summary>
        /// Drops the dictionary entry once the last handler is removed, so the map never holds null
        /// delegates; an unknown cell or handler is ignored.
        /// </summary>
        public void UnregisterCellAddedHandler(IntVector2D cell, Action<IntVector2D> handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");
            Action<IntVector2D> existing;
            if (_cellAddedHandlers.TryGetValue(cell, out existing))
            {
                existing -= handler;
                if (existing != null)
                    _cellAddedHandlers[cell] = existing;
                else
                    _cellAddedHandlers.Remove(cell);
            }
        }

        public void RegisterCellRemovedHandler(IntVector2D cell, Action<IntVector2D> handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");
            Action<IntVector2D> existing;
            if (_cellRemovedHandlers.TryGetValue(cell, out existing))
                _cellRemovedHandlers[cell] = existing + handler;
            else
                _cellRemovedHandlers.Add(cell, handler);
        }

        public void UnregisterCellRemovedHandler(IntVector2D cell, Action<IntVector2D> handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");
            Action<IntVector2D> existing;
            if (_cellRemovedHandlers.TryGetValue(cell, out existing))
            {
                existing -= handler;
                if (existing != null)
                    _cellRemovedHandlers[cell] = existing;
                else
                    _cellRemovedHandlers.Remove(cell);
            }
        }

        /// <summary>
        /// Raises PartAdding and PartsChanging first, then updates the list, ship components, tree,
        /// cell map, categories, forward part, mass and cost, and marks the bounds stale. After
        /// that it runs the optional callback, raises PartAdded and PartsChanged, and finally calls
        /// the cell-added handlers for each covered cell. Listeners of the added events therefore
        /// already see every lookup updated.
        /// </summary>
        protected void AddPart(TPart part, Action onAddedBeforeEvents = null)
        {
            if (part == null)
                throw new ArgumentNullException("part");
            // A part may join only while it has no ship; RemovePart later requires part.Ship to
            // equal this manager's Ship.
            if (part.Ship != null)
                throw new InvalidOperationException("The specified part already belongs to a ship.");

            // Invoke adding
            InvokePartAdding(part);

            // Add to "parts" collections
            _parts.Add(part);
            Ship.Components.Add(part);
            // The returned key is stored so that RemovePart can take this exact entry out of the
            // tree.
            int key = _partsTree.AddGetKey(part, part.Rect);
            _partsTreeKeys.Add(part, key);

            // Add to occupied cells
            foreach (IntVector2D cell in part.GetCells())
                _partsByCell.Add(cell, part);

            // Add to categories if applicable
            foreach (string category in part.Rules.TypeCategories)
                _partsByCategory.Add(category, part);

            // Handle the ship forward facing part
            if (ForwardFacingPart == null && part.Rules.IsShipForward)
                ForwardFacingPart = part;

            // Add this part's mass
            AddArbitraryMass(part.Mass, ((Rect)part.Rect).Center);

            // Add building cost
            TotalCost += part.Rules.Cost;

            // Invalidate bounding rectangle calculations
            _needsReBoundRect = true;
            _needsReBoundCircle = true;

            // Invoke "onAddedBeforeEvents"
            if (onAddedBeforeEvents != null)
                onAddedBeforeEvents();

            // Invoke added
            InvokePartAdded(part);

            // Invoke any cell event handlers
            InvokeCellAddedHandlersFor(part);
        }

        /// <summary>
        /// Raises the removing events, then undoes AddPart's bookkeeping in roughly reverse order
        /// and marks the bounds stale. Unlike adding, the cell handlers run before PartRemoved and
        /// PartsChanged.
        /// </summary>
        protected void RemovePart(TPart part, Action onRemovedBeforeEvents = null)
        {
            if (part == null)
                throw new ArgumentNullException("part");
            // Rejects parts whose Ship is not this manager's ship, which also covers parts that
            // were never added.
            if (part.Ship != Ship)
                throw new InvalidOperationException("The specified part does not belong to the ship.");

            // Invoke removing
            InvokePartRemoving(part);

            // Remove building cost
            TotalCost -= part.Rules.Cost;

            // Remove this part's mass
            AddArbitraryMass(-part.Mass, ((Rect)part.Rect).Center);

            // Handle the ship forward facing part
            if (ForwardFacingPart == part)
                ForwardFacingPart = null;

            // Remove from categories if applicable
            foreach (string category in part.Rules.TypeCategories)
                _partsByCategory.Remove(category, part);

            // Remove from occupied cells
            foreach (IntVector2D cell in part.GetCells())
                _partsByCell.Remove(cell);

            // Remove from "parts" collections
            int key = _partsTreeKeys[part];
            // The key must be read before its entry is removed, because the tree is indexed by
            // key.
            _partsTreeKeys.Remove(part);
            _partsTree.Remove(key);
            Ship.Components.Remove(part);
            _parts.Remove(part);

            // Invalidate bounding rectangle calculations
            _needsReBoundRect = true;
            _needsReBoundCircle = true;

            // Invoke "onRemovedBeforeEvents"
            if (onRemovedBeforeEvents != null)
                onRemovedBeforeEvents();

            // Invoke any cell event handlers
            InvokeCellRemovedHandlersFor(part);

            // Invoke removed
            InvokePartRemoved(part);
        }

        /// <summary>
        /// Parts are changed only through AddPart and RemovePart, so there is no work to do each
        /// frame.
        /// </summary>
        protected override void Update(SceneRoot root) { }

        /// <summary>
        /// Yields the four corners of each part rectangle, one part after another, and
        /// BoundingCircle measures its radius against these points.
        /// </summary>
        private IEnumerable<Vector2D> GetBoundingPoints()
        {
            foreach (TPart part in this)
            {
                IntRect rect = part.Rect;
                yield return rect.TopLeft;
                yield return rect.TopRight;
                yield return rect.BottomLeft;
                yield return rect.BottomRight;
            }
        }

        private static List<Geo<TPart, Rect>> GetGeoList()
        {
            List<Geo<TPart, Rect>> list = _threadGeoList;
            if (list == null)
                _threadGeoList = list = new List<Geo<TPart, Rect>>();
            return list;
        }

        /// <summary>
        /// Compares column first and then row, so parts at (1,5) and (2,0) sort with (1,5) first;
        /// two parts with the same Location compare as equal.
        /// </summary>
        private static int CompareParts(TPart p1, TPart p2)
        {
            int cmp;
            if ((cmp = p1.Location.X.CompareTo(p2.Location.X)) != 0)
                return cmp;
            if ((cmp = p1.Location.Y.CompareTo(p2.Location.Y)) != 0)
                return cmp;
            return 0;
        }

        /// <summary>
        /// Raises the event for the single part before the general PartsChanging event; each event
        /// is skipped when it has no subscribers.
        /// </summary>
        private void InvokePartAdding(TPart part)
        {
            if (PartAdding != null)
                PartAdding(part);
            if (PartsChanging != null)
                PartsChanging(this, EventArgs.Empty);
        }
        private void InvokePartAdded(TPart part)
        {
            if (PartAdded != null)
                PartAdded(part);
            if (PartsChanged != null)
                PartsChanged(this, EventArgs.Empty);
        }
        private void InvokePartRemoving(TPart part)
        {
            if (PartRemoving != null)
                PartRemoving(part);
            if (PartsChanging != null)
                PartsChanging(this, EventArgs.Empty);
        }
        private void InvokePartRemoved(TPart part)
        {
            if (PartRemoved != null)
                PartRemoved(part);
            if (PartsChanged != null)
                PartsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A part covering several cells can trigger several handlers, one for each covered cell
        /// that has a registration, in the order GetCells yields them.
        /// </summary>
        private void InvokeCellAddedHandlersFor(TPart part)
        {
            Action<IntVector2D> handler;
            foreach (IntVector2D cell in part.GetCells())
            {
                if (_cellAddedHandlers.TryGetValue(cell, out handler))
                    handler(cell);
            }
        }
        private void InvokeCellRemovedHandlersFor(TPart part)
        {
            Action<IntVector2D> handler;
            foreach (IntVector2D cell in part.GetCells())
            {
                if (_cellRemovedHandlers.TryGetValue(cell, out handler))
                    handler(cell);
            }
        }
    }
}
