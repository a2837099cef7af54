/*
 * Builds and maintains the Farseer fixtures for a ship's body from the cells its parts occupy.
 * Part events queue cells in _newCells, but only while a Body exists. Every Update and FixedUpdate
 * then calls ForceUpdateFixtures, which greedily merges runs of matching pending cells into
 * rectangles of at most 10 by 10 and attaches one rectangle fixture per run. Removing a cell
 * dissolves the whole rectangle that contains it and re-queues the surviving cells. Custom circle
 * colliders are attached directly, but their removal is deferred to the next flush. All fixtures
 * are also indexed in a GeoTree in ship-local coordinates for shape-intersection queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Halfling;
using Halfling.Collections;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using Microsoft.Xna.Framework;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships
{
    internal class ShipPhysics : ShipComponent
    {
        /// <summary>
        /// Upper bound, in cells, on the width and height of one merged rectangle fixture.
        /// </summary>
        private const int MAX_FIXTURE_WIDTH = 10;
        private const int MAX_FIXTURE_HEIGHT = 10;

        /// <summary>
        /// Set whenever fixtures are attached or rebuilt, so that ProcessUpdatedParts resets the
        /// body's mass data once per flush rather than once per fixture.
        /// </summary>
        private bool _updatedFixtures;

        /// <summary>
        /// Maps each cell covered by a rectangle fixture to that fixture's info, so each cell
        /// belongs to at most one fixture; Add throws if a cell is already mapped.
        /// </summary>
        private readonly Dictionary<IntVector2D, CellsFixtureInfo> _fixturesByCell = new Dictionary<IntVector2D, CellsFixtureInfo>();
        private readonly Dictionary<object, CustomFixtureInfo> _customFixtures = new Dictionary<object, CustomFixtureInfo>();
        /// <summary>
        /// Custom colliders already detached from their key whose Farseer fixtures are destroyed at
        /// the next ForceUpdateFixtures.
        /// </summary>
        private readonly List<CustomFixtureInfo> _customFixturesToRemove = new List<CustomFixtureInfo>();

        /// <summary>
        /// Spatial index of all fixtures, rectangles and circles alike, in ship-local coordinates,
        /// used by IntersectsWithWorldShape.
        /// </summary>
        private readonly GeoTree<FixtureInfo, IBounded2DShape> _fixtureTree = new GeoTree<FixtureInfo, IBounded2DShape>();

        /// <summary>
        /// Cells waiting to be merged into fixtures, each with its density and collision
        /// categories; cells only merge with neighbours whose stored pair equals theirs.
        /// </summary>
        private readonly Dictionary<IntVector2D, Pair<float, Category>> _newCells = new Dictionary<IntVector2D, Pair<float, Category>>();  

        [Editable]
        public Body Body
        {
            get { return PhysicsWrapper.Body; }
        }

        [Editable]
        public ShipRules Rules
        {
            get { return Ship.Rules; }
        }

        [Editable]
        public PhysicsWrapper PhysicsWrapper { get; }

        /// <summary>
        /// Body position plus the parts' local centre rotated by the body's rotation.
        /// </summary>
        public Vector2D WorldCenter
        {
            get
            {
                Vector2D pos = Body.Position;
                return pos + Ship.Parts.LocalCenter.Rotate(Rotation);
            }
        }
        public Vector2D Location
        {
            get { return Body.Position; }
        }
        public Direction Rotation
        {
            get { return Body.Rotation; }
        }
        /// <summary>
        /// Difference between where the physics body is and where the Ship node is; the Convert
        /// methods below map between these two frames.
        /// </summary>
        public Vector2D LocationOffset
        {
            get { return this.Location - this.Ship.Location; }
        }
        public Angle RotationOffset
        {
            get { return this.Rotation - this.Ship.Rotation; }
        }

        /// <summary>
        /// Both update buckets are set to Physics so that pending fixtures are flushed in step with
        /// the physics updates.
        /// </summary>
        public ShipPhysics(Ship ship)
        {
            this.UpdateBucket = UpdateBuckets.Physics;
            this.FixedUpdateBucket = UpdateBuckets.Physics;

            // The factory reads this.Ship and RootNode, which are only available once this
            // component is attached, so the wrapper must not create its body before then. UserData
            // on the body is the Ship itself.
            this.PhysicsWrapper = new PhysicsWrapper(() =>
                                                     {
                                                         return new Body(RootNode.PhysicsWorld)
                                                                {
                                                                    IsStatic = false,
                                                                    LinearDamping = this.Ship.Rules.LinearDamping,
                                                                    AngularDamping = this.Ship.Rules.AngularDamping,
                                                                    UserData = this.Ship
                                                                };
                                                     })
                                  {
                                      Interpolate = true,
                                      FixedUpdateBucket = FixedUpdateBuckets.Physics,
                                      MaxAbsLinearVelocity = ship.Rules.MaxAbsLinearVelocity,
                                      MaxAbsAngularVelocity = ship.Rules.MaxAbsAngularVelocity
                                  };
            ship.Components.Add(this.PhysicsWrapper);

            // When a body is created every existing part is replayed as added, and before it is
            // destroyed every part is replayed as removed.
            this.PhysicsWrapper.CreatedBody += this.OnCreatedBody;
            this.PhysicsWrapper.DestroyingBody += this.OnDestroyingBody;
            // always attach these; the handlers themselves skip the work while no Body has been created.
            ship.Parts.PartAdded += this.OnPartAdded;
            ship.Parts.PartRemoved += this.OnPartRemoved;
        }

        /// <summary>
        /// Repeatedly takes an arbitrary pending cell as a 1x1 rect and grows it one edge at a
        /// time. An edge grows only if every cell along it is pending with an equal density and
        /// category pair. Growth in a direction stops when that edge fails or the rect hits the
        /// size cap. For example, pending cells (0,0),(1,0),(0,1),(1,1) starting at (0,0) fail left
        /// and up, grow right to width 2 and down to height 2, then stop, giving one 2x2 fixture.
        /// </summary>
        public void ProcessUpdatedParts()
        {
            while (_newCells.Count > 0)
            {
                KeyValuePair<IntVector2D, Pair<float, Category>> firstKeyValue = _newCells.First();
                IntVector2D topLeft = firstKeyValue.Key;
                float density = firstKeyValue.Value.First;
                Category collisionCategories = firstKeyValue.Value.Second;

                IntRect rect = new IntRect(topLeft.X, topLeft.Y, 1, 1);
                bool expandLeft = true, expandUp = true, expandRight = true, expandDown = true;

                while (expandLeft || expandUp || expandRight || expandDown)
                {
                    #region Expand Course

                    if (expandLeft)
                    {
                        // check if left-most side (y += 1) is leftable (expanded course to left is valid)
                        for (int y = rect.Top; y < rect.Bottom; ++y)
                        {
                            KeyValuePair<IntVector2D, Pair<float, Category>> kvp = new KeyValuePair<IntVector2D, Pair<float, Category>>(new IntVector2D(rect.X - 1, y),
                                                                                                                                        firstKeyValue.Value);
                            if (!_newCells.Contains(kvp))
                            {
                                expandLeft = false;
                                break;
                            }
                        }

                        // if all spots were leftable, expand left
                        if (expandLeft)
                        {
                            // Moving Left outward widens the rect by one, so the width check below
                            // sees the new size.
                            --rect.Left;

                            // if we have reached the maximum length of a course for Farseer, don't allow any more expansion
                            if (rect.Width >= MAX_FIXTURE_WIDTH)
                            {
                                expandLeft = false;
                                expandRight = false;
                            }
                        }
                    }

                    if (expandUp)
                    {
                        // check if up-most side (x += 1) is upable (expanded course to up is valid)
                        for (int x = rect.Left; x < rect.Right; ++x)
                        {
                            KeyValuePair<IntVector2D, Pair<float, Category>> kvp = new KeyValuePair<IntVector2D, Pair<float, Category>>(new IntVector2D(x, rect.Y - 1),
                                                                                                                                        firstKeyValue.Value);
                            if (!_newCells.Contains(kvp))
                            {
                                expandUp = false;
                                break;
                            }
                        }

                        // if all spots were upable, expand up
                        if (expandUp)
                        {
                            --rect.Top;

                            // if we have reached the maximum length of a course for Farseer, don't allow any more expansion
                            if (rect.Height >= MAX_FIXTURE_HEIGHT)
                            {
                                expandUp = false;
                                expandDown = false;
                            }
                        }
                    }

                    if (expandRight)
                    {
                        // check if right-most side (y += 1) is rightable (expanded course to right is valid)
                        for (int y = rect.Top; y < rect.Bottom; ++y)
                        {
                            KeyValuePair<IntVector2D, Pair<float, Category>> kvp = new KeyValuePair<IntVector2D, Pair<float, Category>>(new IntVector2D(rect.Right, y),
                                                                                                                                        firstKeyValue.Value);
                            if (!_newCells.Contains(kvp))
                            {
                                expandRight = false;
                                break;
                            }
                        }

                        // if all spots were rightable, expand right
                        if (expandRight)
                        {
                            ++rect.Right;

                            // if we have reached the maximum length of a course for Farseer, don't allow any more expansion
                            if (rect.Width >= MAX_FIXTURE_WIDTH)
                            {
                                expandLeft = false;
                                expandRight = false;
                            }
                        }
                    }

                    if (expandDown)
                    {
                        // check if down-most side (x += 1) is downable (expanded course to down is valid)
                        for (int x = rect.Left; x < rect.Right; ++x)
                        {
                            KeyValuePair<IntVector2D, Pair<float, Category>> kvp = new KeyValuePair<IntVector2D, Pair<float, Category>>(new IntVector2D(x, rect.Bottom),
                                                                                                                                        firstKeyValue.Value);
                            if (!_newCells.Contains(kvp))
                            {
                                expandDown = false;
                                break;
                            }
                        }

                        // if all spots were downable, expand down
                        if (expandDown)
                        {
                            ++rect.Bottom;

                            // if we have reached the maximum length of a course for Farseer, don't allow any more expansion
                            if (rect.Height >= MAX_FIXTURE_HEIGHT)
                            {
                                expandUp = false;
                                expandDown = false;
                            }
                        }
                    }

                    #endregion
                }

                // If an aligned neighbouring fixture exists, it is dissolved back into _newCells
                // and nothing is attached here. This rect's cells stay pending, so a later pass of
                // the outer loop rebuilds the combined area as a single rect.
                if (!this.CombineWithExistingFixture(rect, density, collisionCategories))
                {
                    // Rect coordinates are in cells, so the fixture is centred on the rect's
                    // centre in body-local space with the cell counts as its size.
                    Fixture fixture = FixtureFactory.AttachRectangle(rect.Width, rect.Height, density, ((Rect)rect).Center, this.Body);
                    fixture.CollisionCategories = collisionCategories; // NOTE: modifying the filter data shouldn't cause problems, which is why it is updated here
                    CellsFixtureInfo fixtureInfo = new CellsFixtureInfo(rect, density, fixture);
                    fixture.UserData = fixtureInfo;
                    fixtureInfo.TreeKey = _fixtureTree.AddGetKey(fixtureInfo, (Rect)rect, 0);

                    // Moves each covered cell from pending to owned, which also guarantees the
                    // outer loop terminates for this run.
                    foreach (IntVector2D cell in rect)
                    {
                        _newCells.Remove(cell);
                        _fixturesByCell.Add(cell, fixtureInfo);
                    }
                }

                _updatedFixtures = true;
            }

            if (_updatedFixtures)
            {
                // needed to ensure the center of mass, and thus the shapes created by farseer, are updated
                this.Body.ResetMassData();

                _updatedFixtures = false;
            }
        }

        /// <summary>
        /// The shape is converted into ship-local space and tested against the fixture tree, so the
        /// result reflects queued geometry only after it has been flushed.
        /// </summary>
        public bool IntersectsWithWorldShape(I2DShape worldShape)
        {
            if (worldShape == null)
            {
                throw new ArgumentNullException("worldShape");
            }

            return _fixtureTree.FindIntersectsWith(this.Ship.TransformShapeFromWorld(worldShape),
                                                   uint.MaxValue)
                               .Any();
        }

        /// <summary>
        /// Returns null for fixtures that do not belong to this component, for custom colliders
        /// already removed (their UserData is cleared), and for parts that are no longer on a ship.
        /// </summary>
        public Part GetContactPart(Fixture contactFixture,
                                   Vector2D worldContactPoint)
        {
            if (contactFixture == null)
            {
                throw new ArgumentNullException("contactFixture");
            }
            FixtureInfo fixtureInfo = contactFixture.UserData as FixtureInfo;
            if (fixtureInfo == null)
            {
                return null;
            }
            Vector2D localContactPoint = this.Ship.TransformPointFromWorld(worldContactPoint);
            Part part = fixtureInfo.GetContactPart(localContactPoint,
                                                   this.Ship);

            return part != null && part.Ship != null ? part : null;
        }

        /// <summary>
        /// The circle is given in body-local coordinates. The key must be unique, because the
        /// dictionary Add throws on a duplicate. The fixture is attached immediately, and mass data
        /// is reset at the next flush.
        /// </summary>
        public void AddCustomCollider(object key,
                                      Circle circle,
                                      float density,
                                      Category collisionCategories,
                                      Part part)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }
            Fixture fixture = FixtureFactory.AttachCircle(circle.Radius, density, this.Body, circle.Center);
            fixture.CollisionCategories = collisionCategories;
            CustomFixtureInfo fixtureInfo = new CustomFixtureInfo(part, fixture);
            fixture.UserData = fixtureInfo;
            fixtureInfo.TreeKey = _fixtureTree.AddGetKey(fixtureInfo, circle, 0);
            _customFixtures.Add(key, fixtureInfo);
            _updatedFixtures = true;
        }

        /// <summary>
        /// Throws if the key is unknown. Clearing UserData makes GetContactPart return null for
        /// this fixture straight away, although the fixture itself stays on the body until
        /// ForceUpdateFixtures destroys it.
        /// </summary>
        public void RemoveCustomCollider(object key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            CustomFixtureInfo fixtureInfo = _customFixtures[key];
            fixtureInfo.Fixture.UserData = null;
            _customFixtures.Remove(key);
            _customFixturesToRemove.Add(fixtureInfo);
        }

        /// <summary>
        /// Destroys deferred custom fixtures first, then merges pending cells and resets mass data.
        /// Update and FixedUpdate call this every tick, and callers can call it to apply changes
        /// immediately.
        /// </summary>
        public void ForceUpdateFixtures()
        {
            for (int a = 0; a < _customFixturesToRemove.Count; ++a)
            {
                CustomFixtureInfo fixtureInfo = _customFixturesToRemove[a];
                this.Body.DestroyFixture(fixtureInfo.Fixture);
                _fixtureTree.Remove(fixtureInfo.TreeKey);
            }
            _customFixturesToRemove.Clear();
            this.ProcessUpdatedParts();
        }

        /// <summary>
        /// Stored as the Farseer fixture's UserData so contacts can be traced back to a part;
        /// TreeKey is the handle used to remove the entry from the fixture tree.
        /// </summary>
        private abstract class FixtureInfo
        {
            public readonly Fixture Fixture;

            public int TreeKey;

            public abstract Part GetContactPart(Vector2D localPoint,
                                                Ship ship);

            protected FixtureInfo(Fixture fixture)
            {
                this.Fixture = fixture;
            }
        }

        private class CellsFixtureInfo : FixtureInfo
        {
            public readonly IntRect Rect;
            public readonly float Density;

            public CellsFixtureInfo(IntRect rect,
                                    float density,
                                    Fixture fixture)
                : base(fixture)
            {
                this.Rect = rect;
                this.Density = density;
            }

            /// <summary>
            /// The point is pulled 0.1 inside the rect so that a contact on or just outside an edge
            /// still falls inside a covered cell. For example, with Left 2 and Right 4, x = 4.0
            /// becomes 3.9, which lies in cell 3.
            /// </summary>
            public override Part GetContactPart(Vector2D localPoint,
                                                Ship ship)
            {
                localPoint.X = localPoint.X.Clamp(this.Rect.Left + 0.1f, this.Rect.Right - 0.1f);
                localPoint.Y = localPoint.Y.Clamp(this.Rect.Top + 0.1f, this.Rect.Bottom - 0.1f);
                return ship.Parts.GetPartUnderShipPoint(localPoint, PartRectType.Normal);
            }
        }

        private class CustomFixtureInfo : FixtureInfo
        {
            private readonly Part _part;

            public CustomFixtureInfo(Part part,
                                     Fixture fixture)
                : base(fixture)
            {
                _part = part;
            }

            public override Part GetContactPart(Vector2D localPoint,
                                                Ship ship)
            {
                return _part;
            }
        }

        /// <summary>
        /// Takes a world point, expresses it relative to the Ship node, and returns the world
        /// position of that same local point relative to the physics body; the From variant does
        /// the reverse.
        /// </summary>
        public Vector2D ConvertWorldPointToPhysics(Vector2D point)
        {
            return this.TransformPointToWorld(this.Ship.TransformPointFromWorld(point));
        }
        public Vector2D ConvertWorldPointFromPhysics(Vector2D point)
        {
            return this.Ship.TransformPointToWorld(this.TransformPointFromWorld(point));
        }
        
        /// <summary>
        /// Rotation counterpart of the point conversion: relative to the ship, then re-applied
        /// relative to the body.
        /// </summary>
        public Direction ConvertWorldRotationToPhysics(Direction rot)
        {
            return this.TransformRotationToWorld(this.Ship.TransformRotationFromWorld(rot));
        }
        public Direction ConvertWorldRotationFromPhysics(Direction rot)
        {
            return this.Ship.TransformRotationToWorld(this.TransformRotationFromWorld(rot));
        }

        #region Point

        public Vector2D TransformPointToWorld(Vector2D point)
        {
            return this.PhysicsWrapper.TransformPointToWorld(point);
        }
        public Vector2D TransformPointFromWorld(Vector2D point)
        {
            return this.PhysicsWrapper.TransformPointFromWorld(point);
        }

        #endregion
        #region Shape

        public T TransformShapeToWorld<T>(T shape) where T : IShape
        {
            return this.PhysicsWrapper.TransformShapeToWorld(shape);
        }
        public T TransformShapeFromWorld<T>(T shape) where T : IShape
        {
            return this.PhysicsWrapper.TransformShapeFromWorld(shape);
        }

        #endregion
        #region Vector

        public Vector2D TransformVectorToWorld(Vector2D vector)
        {
            return this.PhysicsWrapper.TransformVectorToWorld(vector);
        }
        public Vector2D TransformVectorFromWorld(Vector2D vector)
        {
            return this.PhysicsWrapper.TransformVectorFromWorld(vector);
        }

        #endregion
        #region Rotation

        public Direction TransformRotationToWorld(Direction rotation)
        {
            return this.PhysicsWrapper.TransformRotationToWorld(rotation);
        }
        public Direction TransformRotationFromWorld(Direction rotation)
        {
            return this.PhysicsWrapper.TransformRotationFromWorld(rotation);
        }

        #endregion

        /// <summary>
        /// Writes the reflective members first and then the body state under four fixed names,
        /// which ReadFrom reads back under the same names.
        /// </summary>
        public override void WriteTo(GenericSerialWriter writer,
                                     ProgressTracker pt = null)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            base.WriteTo(writer, pt);
            writer.Write("Position", this.PhysicsWrapper.Location);
            writer.Write("Rotation", this.PhysicsWrapper.Rotation);
            writer.Write("LinearVelocity", this.PhysicsWrapper.LinearVelocity);
            writer.Write("AngularVelocity", this.PhysicsWrapper.AngularVelocity);
        }

        public override void ReadFrom(GenericSerialReader reader,
                                      ProgressTracker pt = null)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // Position and rotation are applied to the Ship node rather than to the wrapper, while
            // the velocities go directly to the wrapper.
            base.ReadFrom(reader, pt);
            this.Ship.Location = reader.Read<Vector2D>("Position");
            this.Ship.Rotation = reader.Read<Direction>("Rotation");
            this.PhysicsWrapper.LinearVelocity = reader.Read<Vector2D>("LinearVelocity");
            this.PhysicsWrapper.AngularVelocity = reader.Read<Angle>("AngularVelocity");
        }

        protected override void Update(SceneRoot root)
        {
            this.ForceUpdateFixtures();
        }

        protected override void FixedUpdate(FixedUpdater fixedUpdater,
                                            SceneRoot root)
        {
            this.ForceUpdateFixtures();
        }

        private void OnCreatedBody(
            object sender,
            EventArgs e)
        {
            foreach (Part part in this.Ship.Parts)
            {
                this.OnPartAdded(part);
            }
        }

        private void OnDestroyingBody(
            object sender,
            EventArgs e)
        {
            foreach (Part part in this.Ship.Parts)
            {
                this.OnPartRemoved(part);
            }
        }

        /// <summary>
        /// Without a body the cells are skipped; OnCreatedBody replays every part once the body
        /// exists, so nothing is lost. AddCell throws if a cell is already pending.
        /// </summary>
        private void OnPartAdded(Part part)
        {
            if (this.Body != null)
            {
                foreach (IntVector2D cell in part.GetCells(PartRectType.Physical))
                {
                    this.AddCell(cell,
                                 part.Rules.Density,
                                 CollisionCategories.GetCollisionCategoriesFor(part.Rules));
                }
            }
        }

        /// <summary>
        /// Each cell is removed in turn, so cells that were re-queued when their fixture dissolved
        /// are dropped again once their own part is processed.
        /// </summary>
        private void OnPartRemoved(Part part)
        {
            if (this.Body != null)
            {
                foreach (IntVector2D cell in part.GetCells(PartRectType.Physical))
                {
                    this.RemoveCell(cell);
                }
            }
        }

        private void AddCell(IntVector2D cell,
                             float density,
                             Category collisionCategories)
        {
            _newCells.Add(cell, new Pair<float, Category>(density, collisionCategories));
        }

        /// <summary>
        /// Removing one cell dissolves its whole fixture. For example, in a 3x1 fixture over
        /// (0,0),(1,0),(2,0), removing (1,0) re-queues (0,0) and (2,0) with the old density and
        /// category, and they later become two separate fixtures. The final Remove also drops the
        /// cell if it was still only pending.
        /// </summary>
        private void RemoveCell(IntVector2D cell)
        {
            CellsFixtureInfo fixtureInfo;
            if (_fixturesByCell.TryGetValue(cell, out fixtureInfo))
            {
                foreach (IntVector2D otherCell in fixtureInfo.Rect)
                {
                    _fixturesByCell.Remove(otherCell);
                    if (otherCell != cell)
                    {
                        _newCells.Add(otherCell, new Pair<float, Category>(fixtureInfo.Density, fixtureInfo.Fixture.CollisionCategories));
                    }
                }
                Body.DestroyFixture(fixtureInfo.Fixture);
                _fixtureTree.Remove(fixtureInfo.TreeKey);
            }
            _newCells.Remove(cell);
        }

        /// <summary>
        /// Probes one cell just outside each side of the new rect, aligned with its top or left. A
        /// neighbour qualifies only if it shares the full edge (same Y and height, or same X and
        /// width), has equal density and category, and is below the cap. For example, new rect
        /// (3,0,2,2) next to an existing (0,0,3,2) qualifies via probe (2,0), and the next pass
        /// rebuilds the area as (0,0,5,2).
        /// </summary>
        private bool CombineWithExistingFixture(IntRect newFixture,
                                                float density,
                                                Category collisionCategories)
        {
            IntVector2D left = new IntVector2D(newFixture.Left - 1, newFixture.Top);
            CellsFixtureInfo otherFixture;
            if (_fixturesByCell.TryGetValue(left, out otherFixture))
            {
                if (otherFixture.Rect.Width < MAX_FIXTURE_WIDTH &&
                    otherFixture.Density == density &&
                    otherFixture.Rect.Y == newFixture.Y &&
                    otherFixture.Rect.Height == newFixture.Height &&
                    otherFixture.Fixture.CollisionCategories == collisionCategories)
                {
                    ReAddFixture(otherFixture);
                    return true;
                }
            }

            IntVector2D right = new IntVector2D(newFixture.Right, newFixture.Top);
            if (_fixturesByCell.TryGetValue(right, out otherFixture))
            {
                if (otherFixture.Rect.Width < MAX_FIXTURE_WIDTH &&
                    otherFixture.Density == density &&
                    otherFixture.Rect.Y == newFixture.Y &&
                    otherFixture.Rect.Height == newFixture.Height &&
                    otherFixture.Fixture.CollisionCategories == collisionCategories)
                {
                    ReAddFixture(otherFixture);
                    return true;
                }
            }

            IntVector2D up = new IntVector2D(newFixture.Left, newFixture.Top - 1);
            if (_fixturesByCell.TryGetValue(up, out otherFixture))
            {
                if (otherFixture.Rect.Height < MAX_FIXTURE_HEIGHT &&
                    otherFixture.Density == density &&
                    otherFixture.Rect.X == newFixture.X &&
                    otherFixture.Rect.Width == newFixture.Width &&
                    otherFixture.Fixture.CollisionCategories == collisionCategories)
                {
                    ReAddFixture(otherFixture);
                    return true;
                }
            }

            IntVector2D down = new IntVector2D(newFixture.Left, newFixture.Bottom);
            if (_fixturesByCell.TryGetValue(down, out otherFixture))
            {
                if (otherFixture.Rect.Height < MAX_FIXTURE_HEIGHT &&
                    otherFixture.Density == density &&
                    otherFixture.Rect.X == newFixture.X &&
                    otherFixture.Rect.Width == newFixture.Width &&
                    otherFixture.Fixture.CollisionCategories == collisionCategories)
                {
                    ReAddFixture(otherFixture);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Destroys the fixture, removes it from the tree and the cell map, and re-queues all of
        /// its cells with its own density and category so they can merge again.
        /// </summary>
        private void ReAddFixture(CellsFixtureInfo fixture)
        {
            Body.DestroyFixture(fixture.Fixture);
            _fixtureTree.Remove(fixture.TreeKey);
            foreach (IntVector2D cell in fixture.Rect)
            {
                _fixturesByCell.Remove(cell);
                _newCells.Add(cell, new Pair<float, Category>(fixture.Density, fixture.Fixture.CollisionCategories));
            }
        }
    }
}
