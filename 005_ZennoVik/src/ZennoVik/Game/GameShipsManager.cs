using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Geometry.Containers;
using Halfling.Pooling;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Rendering;
using Component = Halfling.Scene.Dim2.Component;

namespace ZennoVik.Game
{
    /// <summary>
    /// Container and manager for the <see cref="Ship"/> objects of a game.
    /// </summary>
    internal class GameShipsManager : IReadOnlyCollection<Ship>
    {
        private readonly List<Ship> _ships = new List<Ship>();

        public event Action<Ship> Adding;
        public event Action<Ship> Added;
        public event Action<Ship> Removing;
        public event Action<Ship> Removed;

        public GameRoot Game { get; }
        public Int32 Count => _ships.Count;

        /// <summary>An enumeration of <see cref="Ship"/> objects in this container with
        /// <see cref="Ship.IsLocalPlayerShip"/> is true.</summary>
        public IEnumerable<Ship> LocalPlayerShips => _ships.Where(s => s.IsLocalPlayerShip);

        public GameShipsManager(GameRoot game)
        {
            if (game == null) throw new ArgumentNullException("game");

            Game = game;

            Game.Components.Add(new CrewQuadUploader(this));
            Game.AfterUpdate += OnAfterUpdate;
        }

        #region Basic container methods

        public void WriteTo(GenericSerialWriter writer)
        {
            if (writer == null) throw new ArgumentNullException("writer");

            writer.Write(_ships);
        }

        public void ReadFrom(GenericSerialReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");

            var ships = reader.Read<Ship[]>();
            foreach (var ship in ships)
            {
                Add(ship);
            }
        }

        /// <summary>
        /// Adds a ship to the container.
        /// </summary>
        /// <param name="ship">The ship to add.</param>
        /// <exception cref="ArgumentNullException">The ship is <c>null</c>.</exception>
        /// <exception cref="InvalidOperationException">The ship is already part of another scene.</exception>
        public void Add(Ship ship)
        {
            if (ship == null) throw new ArgumentNullException("ship");
            if (ship.Root != null)
                throw new InvalidOperationException("The specified ship is already part of another scene.");

            Adding?.Invoke(ship);

            _ships.Add(ship);
            ship.Parent = Game;

            Added?.Invoke(ship);
        }

        /// <summary>
        /// Removes a ship from the container.
        /// </summary>
        /// <param name="ship">The ship to remove.</param>
        /// <param name="dispose">If set to true, <paramref name="ship"/> will be disposed after removal.</param>
        /// <exception cref="ArgumentNullException">The ship is <c>null</c>.</exception>
        /// <exception cref="InvalidOperationException">The ship is not part of this scene.</exception>
        public void Remove(Ship ship, Boolean dispose)
        {
            if (ship == null) throw new ArgumentNullException("ship");
            if (ship.Root != Game)
                throw new InvalidOperationException("The specified ship is not part of this scene.");

            Removing?.Invoke(ship);

            _ships.Remove(ship);
            ship.Parent = null;

            Removed?.Invoke(ship);

            if (dispose)
                ship.Dispose();
        }

        public void DisposeAll()
        {
            foreach (var ship in _ships)
            {
                ship.Dispose();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
            _ships.GetEnumerator();

        public IEnumerator<Ship> GetEnumerator() =>
            _ships.GetEnumerator();

        #endregion
        #region Point-in-shape methods

        /// <summary>
        /// Gets the ships whose shape intersects with <paramref name="worldRect"/>.
        /// </summary>
        /// <param name="worldRect">The rectangle in world coordinates.</param>
        /// <param name="found">Where to write found ships.</param>
        /// <param name="condition">If non-null, also causes a ship to only be found if the condition evaluates
        /// to true for that ship.</param>
        /// <exception cref="ArgumentNullException"><paramref name="found"/> is <c>null</c>.</exception>
        public void FindIntersectingWith(Rect worldRect, ICollection<Ship> found,
            Predicate<Ship> condition = null)
        {
            if (found == null) throw new ArgumentNullException("found");
            
            using (var renderables = TempList<Geo<IRenderableSceneObject, Rect>>.Alloc())
            {
                Polygon optPolygon = null;

                // Find out all renderables the rectangle intersects,
                // then convert every one that is a ship renderer to their ship
                // and perform additional checks on them.

                Game.BoundedRenderables.FindIntersectsWith(worldRect, renderables, 2u);
                for (Int32 i = 0; i < renderables.Count; i++)
                {
                    var renderable = renderables[i];
                    Ship ship = ((ShipRenderer)renderable.Object).Ship;

                    if (condition == null || condition(ship))
                    {
                        if (optPolygon == null)
                            optPolygon = worldRect.ToPolygon();

                        if (ship.Parts.IntersectsWithWorldShape(optPolygon))
                            found.Add(ship);
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets the ships whose shape intersects with <paramref name="worldShape"/>.
        /// </summary>
        /// <param name="worldShape">The shape of some kind in world coordinates.</param>
        /// <param name="found">Where to write found ships.</param>
        /// <param name="approximate">If true, <paramref name="worldShape"/> is treated as a bounding rectangle,
        /// and the production is never accurate. If this is false, accuracy is given. Defaults to false.</param>
        /// <param name="condition">If non-null, also causes a ship to only be found if the condition evaluates
        /// to true for that ship.</param>
        /// <exception cref="ArgumentNullException"><paramref name="found"/> is <c>null</c>.</exception>
        public void FindIntersectingWith(I2DShape worldShape, ICollection<Ship> found, Boolean approximate = false,
            Predicate<Ship> condition = null)
        {
            if (found == null) throw new ArgumentNullException("found");

            using (var renderables = TempList<Geo<IRenderableSceneObject, Rect>>.Alloc())
            {
                // Find out all renderables the rectangle intersects,
                // then convert every one that is a ship renderer to their ship
                // and perform additional checks on them.

                Game.BoundedRenderables.FindIntersectsWith(worldShape, renderables, 2u);
                for (Int32 i = 0; i < renderables.Count; i++)
                {
                    var renderable = renderables[i];
                    Ship ship = ((ShipRenderer)renderable.Object).Ship;
                    
                    if (condition == null || condition(ship))
                    {
                        // If we only need to be approximate, or we need to be accurate
                        // and confirmed the ship parts intersect...
                        if (approximate || ship.Parts.IntersectsWithWorldShape(worldShape))
                            found.Add(ship);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the ship whose shape is under a point.
        /// </summary>
        /// <param name="worldPoint">The point in world coordinates.</param>
        /// <param name="condition">If non-null, also causes a ship to only be found if the condition evaluates
        /// to true for that ship.</param>
        public Ship FindUnderPoint(Vector2D worldPoint, Predicate<Ship> condition = null)
        {
            using (var renderables = TempList<Geo<IRenderableSceneObject, Rect>>.Alloc())
            {
                // Find out all renderables the point intersects, then convert
                // every one that is a ship renderer to their ship, and
                // perform additional checks on them.

                Game.BoundedRenderables.FindIntersectsWith(worldPoint, renderables, 2u);
                for (Int32 i = 0; i < renderables.Count; i++)
                {
                    var renderable = renderables[i];
                    Ship ship = ((ShipRenderer)renderable.Object).Ship;
                    
                    if (condition == null || condition(ship))
                    {
                        if (ship.Parts.IntersectsWithWorldShape(worldPoint))
                            return ship;
                    }
                }
            }

            return null;
        }

        #endregion
        #region On/Offscreen methods

        /// <summary>
        /// Gets the ships that are on the screen.
        /// </summary>
        /// <param name="found">Where to write the found ships.</param>
        /// <param name="condition">If non-null, also causes a ship to only be found if the condition evaluates
        /// to true for that ship.</param>
        /// <exception cref="ArgumentNullException"><paramref name="found"/> is <c>null</c>.</exception>
        public void GetOnScreen(ICollection<Ship> found, Predicate<Ship> condition = null) =>
            FindIntersectingWith(Game.WorldViewRect, found, true, condition);

        /// <summary>
        /// Gets the ships that are off the screen.
        /// </summary>
        /// <param name="found">Where to write the found ships.</param>
        /// <param name="condition">If non-null, also causes a ship to only be found if the condition evaluates
        /// to true for that ship.</param>
        public void GetOffScreen(ICollection<Ship> found, Predicate<Ship> condition = null)
        {
            Int32 len = _ships.Count;
            for (Int32 i = 0; i < len; i++)
            {
                Ship ship = _ships[i];
                Circle shipApproxCircle = new Circle(ship.WorldCenter, ship.Parts.BoundingRadius);

                // Bounding circle approach. Much faster, at small cost of precision.

                // Be permissive. Only if we know 100% for sure it's out of view, do they count
                // as off-screen. Others wise, they are considered on-screen.
                if (condition == null || condition(ship))
                {
                    if (!shipApproxCircle.IntersectsWith(Game.WorldViewRect))
                        found.Add(ship);
                }
            }
        }

        #endregion

        private void OnAfterUpdate(object sender, UpdateEventArgs e)
        {
            CullEmptyShips();
        }

        /// <summary>
        /// Removes and disposes every ship that no longer exists and that the game mode
        /// allows to be culled.
        /// </summary>
        private void CullEmptyShips()
        {
            List<Ship> toRemove = null;

            foreach (Ship ship in _ships.Where(s => !s.Exists && Game.Mode.AllowCullShip(s)))
            {
                if (toRemove == null)
                    toRemove = new List<Ship>();

                toRemove.Add(ship);
            }

            if (toRemove != null)
            {
                foreach (Ship ship in toRemove)
                {
                    Remove(ship, dispose: true);
                }
            }
        }

        /// <summary>
        /// Component for ship renderers to enqueue a request to upload crew renderer quads.
        /// </summary>
        private class CrewQuadUploader : Component
        {
            private readonly GameShipsManager _ships;

            public CrewQuadUploader(GameShipsManager ships)
            {
                _ships = ships;
                UpdateBucket = UpdateBuckets.UploadCrewQuads;
            }

            protected override void Update(SceneRoot root)
            {
                Int32 count = _ships._ships.Count;
                for (Int32 i = 0; i < count; i++)
                {
                    _ships._ships[i].Renderer.CrewQuads.UploadHint();
                }
            }
        }
    }
}
