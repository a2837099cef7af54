/*
 * Defines a turret weapon and the serialized rules that configure it. The rules set the firing
 * arc, the rotation speed, the spawn offset and the aiming tolerance, and after loading they size
 * the coverage renderer from the arc and the emitter range. While running, the weapon manager
 * calls AcquireTarget to choose an enemy part and AdjustAim to turn the turret toward where that
 * part is predicted to be, limited to the arc. The inherited TryFire then consults IsReadyToFire.
 * The turret's rotation relative to the ship is stored in a serialized wrapper, and any change to
 * it invalidates the cached rotation.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using ZennoVik.Game;
using ZennoVik.Ships.Commands;

namespace ZennoVik.Ships.Parts.Weapons
{
    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType(TypeName = "TurretWeapon")]
    class TurretWeaponRules : BaseEmitterWeaponRules
    {
        /// <summary>
        /// Full width of the allowed arc, centred on the mount's own rotation, so a 90° arc spans
        /// -45° to +45° around it (see GetLocalArc).
        /// </summary>
        [Serial]
        public Angle FiringArc;

        /// <summary>
        /// Offset in the turret's own frame; GetLocalSpawnLoc rotates it by the current turret
        /// rotation and adds it to Location.
        /// </summary>
        [Serial]
        public Vector2D SpawnLoc;

        /// <summary>
        /// Angle per unit of clock time. AdjustAim multiplies it by the frame's delta time to get
        /// the largest turn allowed in one step, and it also sets the auto-rotate sweep rate.
        /// </summary>
        [Serial]
        public Angle RotateSpeed;

        /// <summary>
        /// Largest angular distance between the current rotation and the direction to the predicted
        /// target at which IsAimingAtTarget still returns true.
        /// </summary>
        [Serial]
        public Angle FireThresholdAngle;

        [Serial]
        public CircleRenderer CoverageSectorArc;

        /// <summary>
        /// Upper bound on random ray casts per AcquireTarget call; with zero the random search
        /// never runs.
        /// </summary>
        [Serial]
        public int TargetSearchTriesPerFrame;

        public TurretWeaponRules() : base()
        {
        }

        public override IEnumerable<Type> ComponentTypes
        {
            get
            {
                foreach (Type t in base.ComponentTypes)
                {
                    yield return t;
                }
                yield return typeof(TurretWeapon);
            }
        }

        public override PartComponent CreateComponent(Part part)
        {
            return new TurretWeapon(part, this);
        }

        /// <summary>
        /// Runs the base step first, then overwrites the renderer's arc and thickness so they
        /// always match FiringArc and the emitter's Range.
        /// </summary>
        public override void AfterReflectiveDeserialize()
        {
            base.AfterReflectiveDeserialize();
            // The arc starts at -FiringArc/2 and is FiringArc wide, so it is centred on zero;
            // DrawCoverageArea supplies the turret's rotation through its transform.
            this.CoverageSectorArc.Arc = new Arc(-FiringArc / 2.0f, FiringArc);
            this.CoverageSectorArc.Thickness = this.Emitter.Range;
        }
    }

    class TurretWeapon : BaseEmitterWeapon
    {
        /// <summary>
        /// Direction AdjustAim last aimed for; it is refreshed every AdjustAim call.
        /// </summary>
        private Direction _desiredShipRelativeRot;
        /// <summary>
        /// Current target, or null when there is none; AcquireTarget revalidates it before reuse.
        /// </summary>
        private ITarget _target;
        /// <summary>
        /// True for fixtures on ships that are not enemies of this ship; passed as the filter to
        /// RayCastAny in IsPathToTargetBlocked. It casts Body.UserData to Ship, so it expects every
        /// fixture it sees to belong to a ship.
        /// </summary>
        private readonly Func<FarseerPhysics.Dynamics.Fixture, Vector2D, bool> _isFriendlyFixture;

        [Serial(ForceReflective = true, Alias = "ShipRelativeRotation")]
        private readonly Wrapper<Direction> _shipRelativeRot = new Wrapper<Direction>();

        public TurretWeapon(Part part, TurretWeaponRules rules) : base(part, rules)
        {
            this.Rules = rules;
            // Starts at the mount's rotation, because base.GetRotation bypasses this class's
            // override.
            this._shipRelativeRot.Value = base.GetRotation();
            // Any assignment to the wrapper's value, including from AdjustAim, invalidates the
            // cached rotation.
            this._shipRelativeRot.ValueChanged += (a, b) => { this.InvalidateRotation(); };
            this._desiredShipRelativeRot = this._shipRelativeRot.Value;
            this._isFriendlyFixture = (f, p) => { return !((Ship)f.Body.UserData).IsEnemiesWith(this.Ship); };
        }

        public TurretWeaponRules Rules { get; }

        /// <summary>
        /// A point is covered when it lies in the local sector and, if LOS is requested, the first
        /// Cat1 fixture on the world ray from Location to the point is absent or belongs to another
        /// ship. Only this ship's own hull counts as blocking.
        /// </summary>
        public override bool IsInCoverage(Vector2D localPoint, bool checkLOS, bool useIdealRange)
        {
            Sector localSector = this.GetLocalSector(useIdealRange);
            if (!localSector.Contains(localPoint))
            {
                return false;
            }

            if (checkLOS)
            {
                var segment = new Segment(this.Ship.Physics.TransformPointToWorld(Location), this.Ship.Physics.TransformPointToWorld(localPoint));
                Vector2D worldImpact;
                var fixture = this.Game.PhysicsWorld.RayCastFirst(segment.Point1, segment.Point2, out worldImpact, FarseerPhysics.Dynamics.Category.Cat1);
                try
                {
                    return (fixture == null || !ReferenceEquals((Ship)fixture.Body.UserData, this.Ship));
                }
                catch
                {
                    // Logs whether the hit fixture lacked a body, then rethrows, so failures still
                    // reach the caller.
                    Halfling.Logging.Logger.Log("Fixture's body is null: " + (fixture.Body == null));
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Same test as the point overload, but the sector only has to intersect the circle, and
        /// LOS is checked only toward the circle's centre.
        /// </summary>
        public override bool IsInCoverage(Circle localCircle, bool checkLOS, bool useIdealRange)
        {
            bool intersectsCircle = this.GetLocalSector(useIdealRange).IntersectsWith(localCircle);
            if (!intersectsCircle)
            {
                return false;
            }

            if (checkLOS)
            {
                var segment = new Segment(this.Ship.Physics.TransformPointToWorld(Location), this.Ship.Physics.TransformPointToWorld(localCircle.Center));
                Vector2D worldImpact;
                var fixture = this.Game.PhysicsWorld.RayCastFirst(segment.Point1, segment.Point2, out worldImpact, FarseerPhysics.Dynamics.Category.Cat1);
                return (fixture == null || !ReferenceEquals((Ship)fixture.Body.UserData, this.Ship));
            }
            return true;
        }

        public override bool IsTargetting(ITarget target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));

            return ReferenceEquals(target, this._target);
        }

        public override void AcquireTarget()
        {
            // An attack command's part target wins over any other target, provided it is valid.
            var attackCmd = this.Ship.Commands.CurrentCommand as AttackCommand;
            if (attackCmd != null && this.IsTargetValid(attackCmd.PartTarget))
            {
                this._target = attackCmd.PartTarget;
                return;
            }

            // A still-valid current target is kept. Otherwise the target is cleared and a new one
            // is searched for.
            if (this.IsTargetValid(this._target)) return;
            this._target = null;
            Sector worldSector = this.GetWorldSector(false);
            using (var candidates = Halfling.Pooling.TempRouletteWheel<Ship>.Alloc())
            {
                using (var temp = Halfling.Pooling.TempList<Ship>.Alloc())
                {
                    // Collects enemy ships that intersect the full-range world sector into a
                    // pooled list.
                    this.Game.Ships.FindIntersectingWith(worldSector, temp, false, s2 => s2.IsEnemiesWith(this.Ship));
                    // Weighted by bounding radius, so a ship with radius 20 is picked twice as
                    // often as one with radius 10.
                    foreach (Ship ship in temp) candidates.Add(ship, ship.Parts.BoundingRadius);
                }
                if (candidates.Count <= 0)
                {
                    return;
                }

                // Stops as soon as a target is found or the try budget is spent; each try costs
                // one ray cast.
                for (int index = 0; index < this.Rules.TargetSearchTriesPerFrame && this._target == null; ++index)
                {
                    Ship ship = candidates.PickRandom(Halfling.App.Rand).Object;
                    // Directions from the sector's centre that cover the picked ship's bounding
                    // circle. When FromCircleTangents gives null, all directions are used.
                    Arc other = Arc.FromCircleTangents(worldSector.Circle.Center, new Circle(ship.WorldCenter, ship.Parts.BoundingRadius)) ?? Arc.ThreeSixty;
                    Arc? intersection = worldSector.Arc.FindIntersection(other);
                    if (!intersection.HasValue)
                    {
                        continue;
                    }

                    // Casts along a random direction inside both the sector's arc and the ship's
                    // arc, out to the sector's radius.
                    Direction tryDir = Halfling.App.Rand.Direction(intersection.Value);
                    var p1 = worldSector.Circle.Center;
                    var p2 = worldSector.Circle.Center + Vector2D.FromAngle((float)tryDir) * worldSector.Circle.Radius;
                    Vector2D impact;
                    FarseerPhysics.Dynamics.Fixture fixture = this.Game.PhysicsWorld.RayCastFirst(p1, p2, out impact, FarseerPhysics.Dynamics.Category.Cat1);
                    // The first hit may be a different ship from the one picked; it is accepted
                    // only if it is an enemy and the part hit passes IsTargetValid.
                    if (fixture == null) continue;
                    var s2 = (Ship)fixture.Body.UserData;
                    if (this.Ship.IsEnemiesWith(s2))
                    {
                        Part part = s2.Physics.GetContactPart(fixture, impact);
                        if (this.IsTargetValid(part))
                        {
                            this._target = part;
                        }
                    }
                }
            }
        }

        public override void AdjustAim()
        {
            this._desiredShipRelativeRot = this.GetDesiredRotation();
            var oldRot = (Direction)this._shipRelativeRot;
            // The turn per step is limited. For example, a RotateSpeed of 90°/s with a delta time
            // of 0.1 turns at most 9°. The result is then clamped to the arc.
            Direction newRot = oldRot.RotateToward(this._desiredShipRelativeRot, this.Rules.RotateSpeed * this.Ship.Game.Clock.DeltaTime);
            newRot = newRot.Clamp(this.GetLocalArc());
            // Assigns only on change, so an unchanged rotation raises no invalidation.
            if (newRot != oldRot)
                this._shipRelativeRot.Value = newRot;
        }

        public override void DrawCoverageArea(Vector2D shipLoc, Direction shipRot, Color colorFactor)
        {
            var relRot = this.Rotation + shipRot;
            // The turret position is taken relative to the bounding-circle centre, rotated by
            // shipRot and moved to shipLoc. The sector is then drawn at the turret's rotation,
            // tinted by colorFactor.
            Vector2D relCenter = this.Ship.Parts.BoundingCircle.Value.Center;
            var relLoc = (this.Location - relCenter).Rotate(shipRot) + shipLoc;
            using (Halfling.App.Graphics.PushTransform(Matrix.Translation(relLoc) * Matrix.RotationZ((float)relRot)))
            {
                Halfling.App.Graphics.SetToMaterial(this.Rules.CoverageSectorArc);
                var graphics = Halfling.App.Graphics;
                graphics.Color *= colorFactor;
                this.Rules.CoverageSectorArc.DrawQuads(Halfling.App.Graphics);
            }
        }

        public sealed override Vector2D GetWorldSpawnLoc()
        {
            return this.Ship.Physics.Body.GetWorldPoint(this.GetLocalSpawnLoc());
        }

        public sealed override Direction GetWorldSpawnDir()
        {
            // Body rotation plus the turret's ship-relative rotation.
            return this.Ship.Physics.Body.Rotation + this.Rotation;
        }

        public override void ReadFrom(Halfling.Serialization.Generic.GenericSerialReader reader)
        {
            base.ReadFrom(reader);
            // Invalidates after loading so that values derived from the restored rotation are
            // recomputed.
            this.InvalidateRotation();
        }

        /// <summary>
        /// With AutoFire, the turret fires whenever the base is ready, whatever the target or aim.
        /// Otherwise it also needs a live target and an aim within FireThresholdAngle of that
        /// target's predicted position.
        /// </summary>
        protected override bool IsReadyToFire()
        {
            if (this.Ship.Weapons.AutoFire)
            {
                return base.IsReadyToFire();
            }

            return (!(this._target == null) && this._target.IsAlive) && (base.IsReadyToFire() && this.IsAimingAtTarget(this.GetPredictedLocalTargetLoc(this._target)));
        }

        private Vector2D GetLocalSpawnLoc()
        {
            return this.Location + this.Rules.SpawnLoc.Rotate(this.Rotation);
        }

        /// <summary>
        /// Priority: a live target, then the auto-rotate sweep, then the mount's rotation.
        /// </summary>
        private Direction GetDesiredRotation()
        {
            if (this._target != null && this._target.IsAlive)
            {
                return this.Location.DirectionTo(this.GetPredictedLocalTargetLoc(this._target));
            }

            if (this.Ship.Weapons.AutoRotate)
            {
                // Sweeps across the local arc. The argument grows by one per FiringArc/RotateSpeed
                // of clock time; for example, a 90° arc at 45°/s gives one unit every 2 time
                // units.
                return this.GetLocalArc().NearEdge + this.GetLocalArc().Width * Halfling.Mathx.PingPong(this.Game.Clock.Time / this.Rules.FiringArc * this.Rules.RotateSpeed, 0.0f, 1f);
            }
            return base.GetRotation();
        }

        /// <summary>
        /// Centred on the mount's rotation rather than the current turret rotation, so the arc does
        /// not move as the turret turns.
        /// </summary>
        private Arc GetLocalArc()
        {
            return new Arc(base.GetRotation() - this.Rules.FiringArc / 2.0f, this.Rules.FiringArc);
        }

        private Sector GetLocalSector(bool useIdealRange)
        {
            Vector2D center = this.Location;
            // The ideal range is used for coverage queries that ask for it; AcquireTarget uses the
            // full Range.
            float radius = useIdealRange ? this.Rules.Emitter.IdealRange : this.Rules.Emitter.Range;
            var circle = new Circle(center, radius);
            Arc arc = this.GetLocalArc();
            return new Sector(circle, arc);
        }

        private Sector GetWorldSector(bool useIdealRange)
        {
            return this.Ship.TransformShapeToWorld<Sector>(this.GetLocalSector(useIdealRange));
        }
        
        /// <summary>
        /// A target is valid when it is alive and an enemy, and its predicted position, measured
        /// from the spawn point, is in range and arc with no blocking path.
        /// </summary>
        private bool IsTargetValid(ITarget target)
        {
            if (target != null && target.IsAlive && target.IsEnemiesWith(this.Ship))
            {
                Vector2D worldTargetLoc = this.Emitter.GetPredictedWorldTargetLoc(target, this.GetWorldSpawnLoc());
                Vector2D localTargetLoc = this.Ship.TransformPointFromWorld(worldTargetLoc);
                return this.IsTargetInRange(localTargetLoc) && this.IsTargetInArc(localTargetLoc) && !this.IsPathToTargetBlocked(worldTargetLoc);
            }
            return false;
        }

        private bool IsTargetInRange(Vector2D localTargetLoc)
        {
            Vector2D center = this.Location;
            // Compares squared distances, which avoids a square root.
            return localTargetLoc.DistanceSquaredTo(center) <= this.Rules.Emitter.Range.Squared();
        }

        private bool IsTargetInArc(Vector2D localTargetLoc)
        {
            // Range and arc are measured from Location, while the path check starts at the spawn
            // point.
            Vector2D center = this.Location;
            Direction dirToTarget = center.DirectionTo(localTargetLoc);
            return this.GetLocalArc().Contains(dirToTarget);
        }

        private bool IsPathToTargetBlocked(Vector2D worldTargetLoc)
        {
            Vector2D spawnLoc = this.GetWorldSpawnLoc();
            Vector2D worldImpactLoc;
            // Blocked when any Cat1 fixture passes the friendly filter between the spawn point and
            // the target.
            FarseerPhysics.Dynamics.Fixture fixture = this.Game.PhysicsWorld.RayCastAny(spawnLoc, worldTargetLoc, out worldImpactLoc, FarseerPhysics.Dynamics.Category.Cat1, this._isFriendlyFixture);
            return fixture != null;
        }

        private bool IsAimingAtTarget(Vector2D localTargetLoc)
        {
            Vector2D center = this.Location;
            Direction dirToTarget = center.DirectionTo(localTargetLoc);
            // Measures from the current rotation, not the desired one.
            return ((Direction)this._shipRelativeRot).AngularDistanceTo(dirToTarget) <= this.Rules.FireThresholdAngle;
        }

        private Vector2D GetPredictedLocalTargetLoc(ITarget target)
        {
            Vector2D worldTargetLoc = this.Emitter.GetPredictedWorldTargetLoc(target, this.GetWorldSpawnLoc());
            return this.Ship.TransformPointFromWorld(worldTargetLoc);
        }

        /// <summary>
        /// Returns the moving turret rotation; base.GetRotation still gives the mount's rotation.
        /// </summary>
        protected override Direction GetRotation()
        {
            return (Direction)this._shipRelativeRot;
        }

        /// <summary>
        /// Does nothing when the attachment's rotation changes, because the turret's rotation is
        /// held in _shipRelativeRot.
        /// </summary>
        protected override void OnAttachedRotationChanged(object sender, EventArgs e)
        {
        }
    }
}
