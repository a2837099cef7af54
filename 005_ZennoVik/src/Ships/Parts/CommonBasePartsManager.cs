using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Crew;
using Halfling.Scene.Dim2;
using ZennoVik.Game.Cameras;
using ZennoVik.Game;
using ZennoVik.Ships.Blueprints;
using Microsoft.Scripting.Actions;

namespace ZennoVik.Ships.Parts
{
    /// <summary>
    /// A class that acts as a manager for starship parts,
    /// providing methods for associating parts with cells of the grid 
    /// and methods for finding the parts given their location.
    /// </summary>
    [SerializationEnabled]
    internal abstract class CommonBasePartsManager<TPart> : ShipComponent, IEnumerable<TPart>, IViewTarget
        where TPart : CommonBasePart
    {
        public event Action<TPart> PartAdding;
        public event Action<TPart> PartAdded;
        public event Action<TPart> PartRemoving;
        public event Action<TPart> PartRemoved;
        public event EventHandler<EventArgs> PartsChanging;
        public event EventHandler<EventArgs> PartsChanged;

        readonly OrderedSet<TPart> _parts = new OrderedSet<TPart>(CompareParts);
        readonly Dictionary<IntVector2D, TPart> _partsByCell = new Dictionary<IntVector2D, TPart>();
        readonly Dictionary<PartCategory, HashSet<TPart>> _partsByCategory = new Dictionary<PartCategory, HashSet<TPart>>();

        event Action<IViewTarget> IViewTarget.FocusCanceled
        {
            add { Ship.FocusCanceled += value; }
            remove { Ship.FocusCanceled -= value; }
        }

        public int Count => _parts.Count;
        public TPart this[IntVector2D cell, PartRectType rectToCheck = PartRectType.Normal]
        {
            get
            {
                TPart part;
                if (!_partsByCell.TryGetValue(cell, out part)) return null;

                switch (rectToCheck)
                {
                case PartRectType.Normal:
                    return part;

                case PartRectType.Physical:
                    if (!part.PhysicalRect.Contains(cell)) return null;
                    return part;

                case PartRectType.Selection:
                    if (!part.SelectionRect.Contains(cell)) return null;
                    return part;

                default:
                    throw new NotSupportedException($"Unknown {nameof(PartRectType)} '{rectToCheck}'.");
                }
            }
        }
        public TPart this[int column, int row, PartRectType rectToCheck = PartRectType.Normal] =>
            this[new IntVector2D(column, row), rectToCheck];
        public TPart this[int index] => _parts[index];

        public IntRect? BoundingRect => _cachedBoundingRect.Value;
        public Circle? BoundingCircle => _cachedBoundingCircle.Value;
        public float BoundingRadius => (BoundingCircle?.Radius ?? 0);
        public float Mass { get; private set; }
        public Vector2D LocalCenter => (BoundingCircle?.Center ?? Vector2D.Zero);
        public Vector2D WorldCenter => Node.TransformPointToWorld(LocalCenter);
        public TPart ForwardFacingPart { get; private set; }
        public int TotalMoneyValue { get; private set; }
        public int TotalCrewCapacity { get; private set; }

        bool IViewTarget.Exists => (Game != null && Count > 0);
        Vector2D IViewTarget.LinearVelocity => (Vector2D)Ship.Physics.Body.LinearVelocity;

        private readonly Cached<IntRect?> _cachedBoundingRect;
        private readonly Cached<Circle?> _cachedBoundingCircle;

        #region Initialization
        protected CommonBasePartsManager()
        {
            _cachedBoundingRect = new Cached<IntRect?>(CalculateBoundingRect);
            _cachedBoundingCircle = new Cached<Circle?>(CalculateBoundingCircle);
        }
        #endregion

        /// <summary>
        /// Gets save data for all the parts in this collection.
        /// </summary>
        public PartSaveData[] GetSaveData()
        {
            PartSaveData[] data = new PartSaveData[Count];
            int i = 0;
            foreach (TPart part in this)
                data[i++] = new PartSaveData(part);

            return data;
        }

        /// <summary>
        /// Adds or removes an amount of mass from the ship to/from the total,
        /// without having to add an actual physical part. This is meant to be
        /// used to account for equipment or crew that were not physically implemented.
        /// </summary>
        /// <param name="mass">The mass to add.</param>
        public void AddArbitraryMass(float mass)
        {
            Mass += mass;
        }

        #region Enumeration Methods
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<TPart> GetEnumerator()
        {
            return _parts.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Gets whether this part exists in this collection.
        /// </summary>
        /// <param name="part">The part.</param>
        public bool HasPart(TPart part)
        {
            if (part == null) throw new ArgumentNullException(nameof(part));
            return _parts.Contains(part);
        }

        /// <summary>
        /// Gets whether the grid cell at the specified location has a part.
        /// </summary>
        /// <param name="cell">The cell to check.</param>
        /// <param name="rectToCheck">Whether to use the bounding rect or the physical rect of the parts for checking.</param>
        public bool HasPartAt(IntVector2D cell, PartRectType rectToCheck = PartRectType.Normal)
        {
            return this[cell, rectToCheck] != null;
        }

        /// <summary>
        /// Gets whether the grid cell at the specified location has a part.
        /// </summary>
        /// <param name="column">The cell's column.</param>
        /// <param name="row">The cell's row.</param>
        /// <param name="rectToCheck">Whether to use the bounding rect or the physical rect of the parts for checking.</param>
        public bool HasPartAt(int column, int row, PartRectType rectToCheck = PartRectType.Normal)
        {
            return HasPartAt(new IntVector2D(column, row), rectToCheck);
        }

        /// <summary>
        /// Gets whether any of the grid cells within the given bounds have a part.
        /// </summary>
        /// <param name="rect">The bounds to check.</param>
        /// <param name="rectToCheck">Whether to use the bounding rect or the physical rect of the parts for checking.</param>
        public bool HasPartAt(IntRect rect, PartRectType rectToCheck = PartRectType.Normal)
        {
            for (int x = rect.Left; x < rect.Right; x++)
            {
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    if (HasPartAt(x, y, rectToCheck)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets whether there are any parts adjacent to the given rect.
        /// </summary>
        /// <param name="rect">The rect to consider.</param>
        /// <param name="rectToCheck">The part rect to check.</param>
        /// <param name="adjacency">The type of adjacency to check.</param>
        public bool HasPartAdjacentTo(IntRect rect, PartRectType rectToCheck = PartRectType.Normal, AdjacencyFlags adjacency = AdjacencyFlags.Sides)
        {
            foreach (IntVector2D cell in rect.GetAdjacentCells(adjacency))
            {
                if (this[cell, rectToCheck] != null) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns an enumerable of the parts that are adjacent to given rect.
        /// </summary>
        /// <param name="rect">The rect to consider.</param>
        /// <param name="rectToCheck">The part rect to check.</param>
        /// <param name="adjacency">The type of adjacency to check.</param>
        public IEnumerable<TPart> GetAdjacentParts(IntRect rect, PartRectType rectToCheck = PartRectType.Normal, AdjacencyFlags adjacency = AdjacencyFlags.Sides)
        {
            TPart prevPart = null;
            foreach (IntVector2D cell in rect.GetAdjacentCells(adjacency))
            {
                TPart part = this[cell, rectToCheck];
                if (part != null && part != prevPart)
                {
                    prevPart = part;
                    yield return part;
                }
            }
        }

        /// <summary>
        /// Gets the part on the grid if it exists, based on specifications 
        /// that can be used to ensure it's what you're expecting.
        /// </summary>
        /// <param name="rules">The rules of the part.</param>
        /// <param name="loc">The location of the part.</param>
        /// <param name="rot">The rotation of the part.</param>
        /// <param name="rectToCheck">Whether to use the bounding rect or the physical rect of the parts to determine which part to return.</param>
        /// <returns>The part if it's found; otherwise, null.</returns>
        public TPart GetExactPart(PartRules rules, IntVector2D loc, int rot, PartRectType rectToCheck = PartRectType.Normal)
        {
            if (rules == null) throw new ArgumentNullException(nameof(rules));
            TPart part = this[loc, rectToCheck];
            if (part != null &&
                part.Rules == rules &&
                part.Location == loc &&
                part.Rotation == rot)
            {
                return part;
            }
            return null;
        }

        /// <summary>
        /// Gets the part on the grid that would occupy the specified world point.
        /// </summary>
        /// <param name="worldPoint">A point in world coordinates.</param>
        /// <param name="rectToCheck">Whether to use the bounding rect or the physical rect of the parts to determine which part to return.</param>
        public TPart GetPartUnderWorldPoint(Vector2D worldPoint, PartRectType rectToCheck = PartRectType.Normal)
        {
            return GetPartUnderShipPoint(Node.TransformPointFromWorld(worldPoint), rectToCheck);
        }

        /// <summary>
        /// Gets the part on the grid that would occupy the specified ship point.
        /// </summary>
        /// <param name="shipPoint">A point in ship coordinates.</param>
        /// <param name="rectToCheck">Whether to use the bounding rect or the physical rect of the parts to determine which part to return.</param>
        public TPart GetPartUnderShipPoint(Vector2D shipPoint, PartRectType rectToCheck = PartRectType.Normal)
        {
            return this[Ship.GetCellFromShipLoc(shipPoint), rectToCheck];
        }

        /// <summary>
        /// Returns a list of all grid cells that have parts.
        /// </summary>
        /// <param name="rectType">Whether to use the bounding rect or the physical rect of the parts.</param>
        public IEnumerable<IntVector2D> GetOccupiedCells(PartRectType rectType)
        {
            if (rectType == PartRectType.Normal)
                return _partsByCell.Keys;

            return _partsByCell.Keys.Where(cell => _partsByCell[cell].GetRect(rectType).Contains(cell));
        }

        /// <summary>
        /// Returns an enumerable that contains all of the parts that are 
        /// in the specified part category.
        /// </summary>
        /// <param name="category">The category to get parts for.</param>
        public IReadOnlyCollection<TPart> GetPartsInCategory(PartCategory category)
        {
            if (!_partsByCategory.TryGetValue(category, out HashSet<TPart> set))
                _partsByCategory.Add(category, set = new HashSet<TPart>());
            return set;
        }

        /// <summary>
        /// Returns an enumerable that contains all of the parts that are 
        /// in the specified part category and match the specified
        /// predicate function.
        /// </summary>
        /// <param name="category">The category to get parts for.</param>
        /// <param name="predicate">The predicate function to match.</param>
        public IEnumerable<TPart> GetPartsInCategory(PartCategory category, Predicate<TPart> predicate)
        {
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));

            if (_partsByCategory.TryGetValue(category, out HashSet<TPart> parts))
                foreach (TPart part in parts)
                    if (predicate(part)) yield return part;
        }

        /// <summary>
        /// Returns the count of all parts that are in the specified part category.
        /// </summary>
        /// <param name="category">The category to get parts for.</param>
        public int CountPartsInCategory(PartCategory category)
        {
            if (_partsByCategory.TryGetValue(category, out HashSet<TPart> parts))
                return parts.Count;
            return 0;
        }

        /// <summary>
        /// Gets whether any of the parts in this ship are in the specified category.
        /// </summary>
        /// <param name="category">The category to get parts for.</param>
        public bool HasPartsInCategory(PartCategory category)
        {
            return (_partsByCategory.TryGetValue(category, out HashSet<TPart> parts) && parts.Count > 0);
        }

        /// <summary>
        /// Gets whether any of the parts in this ship are in the specified category
        /// and match the specified predicate function.
        /// </summary>
        /// <param name="category">The category to get parts for.</param>
        /// <param name="predicate">The predicate function to match.</param>
        public bool HasPartsInCategory(PartCategory category, Predicate<TPart> predicate)
        {
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));

            if (_partsByCategory.TryGetValue(category, out HashSet<TPart> parts))
                foreach (TPart part in parts)
                    if (predicate(part)) return true;

            return false;
        }

        /// <summary>
        /// Gets whether this ship has parts in every one of the given categories.
        /// </summary>
        /// <param name="categories">The categories to get parts for.</param>
        public bool HasPartsInCategories(params PartCategory[] categories)
        {
            if (categories == null) throw new ArgumentNullException(nameof(categories));
            for (int i = 0; i < categories.Length; i++)
            {
                if (!HasPartsInCategory(categories[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Derived classes should override this method to handle AI and tactics.
        /// </summary>
        /// <param name="root">The scene root.</param>
        protected override void Update(SceneRoot root) { }

        #region Helper Functions
        private IntRect? CalculateBoundingRect()
        {
            IntRect? boundingRect = null;
            foreach (TPart part in this)
            {
                if (!boundingRect.HasValue)
                    boundingRect = part.Rect;
                else boundingRect = IntRect.BoundRects(boundingRect.Value, part.Rect);
            }
            return boundingRect;
        }

        private Circle? CalculateBoundingCircle()
        {
            if (Count == 0)
                return null;
            return Circle.BoundPoints(GetBoundingPoints(), 0.0001f);
        }

        private IEnumerable<Vector2D> GetBoundingPoints()
        {
            foreach (TPart part in this)
            {
                IntRect rect;
                IntVector2D corner;

                rect = part.Rect;
                corner = rect.TopLeft;
                if (this[corner.X - 1, corner.Y - 1, PartRectType.Normal] == null &&
                    this[corner.X - 1, corner.Y, PartRectType.Normal] == null &&
                    this[corner.X, corner.Y - 1, PartRectType.Normal] == null)
                    yield return (Vector2D)corner;

                corner = rect.TopRight;
                if (this[corner.X, corner.Y - 1, PartRectType.Normal] == null &&
                    this[corner.X, corner.Y, PartRectType.Normal] == null &&
                    this[corner.X - 1, corner.Y - 1, PartRectType.Normal] == null)
                    yield return (Vector2D)corner;

                corner = rect.BottomLeft;
                if (this[corner.X - 1, corner.Y, PartRectType.Normal] == null &&
                    this[corner.X - 1, corner.Y - 1, PartRectType.Normal] == null &&
                    this[corner.X, corner.Y, PartRectType.Normal] == null)
                    yield return (Vector2D)corner;

                corner = rect.BottomRight;
                if (this[corner.X, corner.Y, PartRectType.Normal] == null &&
                    this[corner.X, corner.Y - 1, PartRectType.Normal] == null &&
                    this[corner.X - 1, corner.Y, PartRectType.Normal] == null)
                    yield return (Vector2D)corner;
            }
        }

        /// <summary>
        /// Finalizes the addition of this part to the manager's internal 
        /// collections and raises all the appropriate events.
        /// </summary>
        /// <param name="part">The part to add.</param>
        /// <param name="onAddedBeforeEvents">An action that allows derived types provide custom behavior between the part's addition and the raising of its events.</param>
        protected void AddPart(TPart part, Action onAddedBeforeEvents = null)
        {
            if (part == null) throw new ArgumentNullException(nameof(part));
            if (part.Ship != null) throw new InvalidOperationException("The specified part already belongs to a ship.");

            PartAdding?.Invoke(part);
            PartsChanging?.Invoke(this, EventArgs.Empty);

            // Add the part to collections.
            _parts.Add(part);
            Ship.Components.Add(part);
            foreach (IntVector2D cell in part.GetCells())
            {
                _partsByCell.Add(cell, part);
            }
            foreach (PartCategory category in part.Rules.TypeCategories)
            {
                if (!_partsByCategory.TryGetValue(category, out HashSet<TPart> set))
                    _partsByCategory.Add(category, set = new HashSet<TPart>());
                set.Add(part);
            }

            // Update statistics.
            if (ForwardFacingPart == null && part.Rules.IsShipForward)
                ForwardFacingPart = part;
            AddArbitraryMass(part.Mass);
            TotalMoneyValue += part.Rules.Cost;
            TotalCrewCapacity += part.Rules.CrewCapacity;

            // Prepare to raise the events.
            _cachedBoundingRect.Invalidate();
            _cachedBoundingCircle.Invalidate();
            onAddedBeforeEvents?.Invoke();

            PartAdded?.Invoke(part);
            PartsChanged?.Invoke(this, EventArgs.Empty);

            // Inform all adjacent parts that this part has been added.
            foreach (TPart adjPart in GetAdjacentParts(part.Rect, PartRectType.Normal, AdjacencyFlags.All))
            {
                adjPart.OnAdjacentPartAdded(part);
            }
        }

        /// <summary>
        /// Finalizes the removal of a part to the manager's internal 
        /// collections and raises all the appropriate events.
        /// </summary>
        /// <param name="part">The part to remove.</param>
        /// <param name="onRemovedBeforeEvents">An action that allows derived types provide custom behavior between the part's removal and the raising of its events.</param>
        protected void RemovePart(TPart part, Action onRemovedBeforeEvents = null)
        {
            if (part == null) throw new ArgumentNullException(nameof(part));
            if (part.Ship != Ship) throw new InvalidOperationException("The specified part does not belong to the ship.");

            PartRemoving?.Invoke(part);
            PartsChanging?.Invoke(this, EventArgs.Empty);

            // Update statistics.
            TotalMoneyValue -= part.Rules.Cost;
            TotalCrewCapacity -= part.Rules.CrewCapacity;
            AddArbitraryMass(-part.Mass);
            if (ForwardFacingPart == part)
                ForwardFacingPart = null;

            // Remove the part from collections.
            foreach (PartCategory category in part.Rules.TypeCategories)
                _partsByCategory[category].Remove(part);
            foreach (IntVector2D cell in part.GetCells())
                _partsByCell.Remove(cell);
            Ship.Components.Remove(part);
            _parts.Remove(part);

            _cachedBoundingRect.Invalidate();
            _cachedBoundingCircle.Invalidate();
            onRemovedBeforeEvents?.Invoke();

            // Inform all adjacent parts that this part has been removed.
            foreach (TPart adjPart in GetAdjacentParts(part.Rect, PartRectType.Normal, AdjacencyFlags.All))
            {
                adjPart.OnAdjacentPartRemoved(part);
            }

            // Raise the event that the part was removed.
            PartRemoved?.Invoke(part);
            PartsChanged?.Invoke(this, EventArgs.Empty);
        }

        private static int CompareParts(TPart p1, TPart p2)
        {
            int cmpX;
            cmpX = p1.Location.X.CompareTo(p2.Location.X);
            if (cmpX == 0)
                return p1.Location.Y.CompareTo(p2.Location.Y);
            return cmpX;
        }
        #endregion
    }
}
