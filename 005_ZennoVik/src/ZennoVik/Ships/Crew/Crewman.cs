/*
 * Simulates one crew member aboard a ship: it moves along waypoints from its DestinationHandler,
 * slows when other crew block its way, opens the doors it passes through, and writes its sprite
 * quads into the ship renderer's crew quad buffer. Each Update runs the JobHandler first, then
 * moves, rotates, picks an animation, resolves the held door and refreshes quads if they are
 * dirty. Moving fires LocationChanged, which recomputes CurrentCell, whose change looks up
 * CurrentPart, which notifies the parts left and entered. Quads can only be written after
 * OnShipComponentAttaching has allocated a slot range, and that range is released on detach.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Logging;
using Halfling.Pooling;
using Halfling.Scene.Dim2;
using Halfling.Timing;
using Serialization = Halfling.Serialization;
using ZennoVik.Doodads;
using ZennoVik.Ships.Crew.Jobs;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Crew {
    /// <summary>
    /// The crewman owns its DestinationHandler and JobHandler. It is itself the
    /// IGeometryRefreshable that it registers with the ship renderer.
    /// </summary>
    internal class Crewman : ShipComponent, Serialization.Generic.IGenericSerializable, IGeometryRefreshable {
        public event EventHandler<EventArgs> LocationChanged;
        public event EventHandler<EventArgs> RotationChanged;
        public event EventHandler<EventArgs> CurrentCellChanged;
        public event EventHandler<EventArgs> CurrentPartChanged;

        /// <summary>
        /// Starts at int.MinValue and is raised with Interlocked.Increment, so the first crewman
        /// gets int.MinValue + 1. IDs stay unique and ordered by creation even when crewmen are
        /// built on several threads.
        /// </summary>
        private static int s_curSequenceID = int.MinValue;

        /// <summary>
        /// Starts true, so SetNeedsUpdateQuads never reaches Ship.Renderer before the first
        /// UpdateQuads. That matters because during construction the crewman is not yet attached to
        /// a ship.
        /// </summary>
        private bool                    _needsUpdateQuads   = true;
        private CrewmanAnimation        _curAnim            = CrewmanAnimation.Idle;
        private float                   _curAnimStartTime;
        private float                   _curAnimSpeed       = 1.0f;
        /// <summary>
        /// The location and rotation at the start of the last step. They are packed into the quads
        /// and used by GetLerpedLocation to estimate positions between updates.
        /// </summary>
        private Vector2D                _lerpFromCenter;
        private Direction               _lerpFromRot;
        private int                     _numCarriedAmmoSprites;
        /// <summary>
        /// Both handlers are created in the constructor and are never replaced. The JobHandler
        /// receives the same DestinationHandler that Update queries.
        /// </summary>
        private readonly DestinationHandler _destHandler;
        private readonly JobHandler     _jobHandler;
        private Direction               _targetRot;
        
        /// <summary>
        /// The first index of this crewman's block in Ship.Renderer.CrewQuads. The body quad sits
        /// at this index, followed by MaxCarriedAmmoSprites ammo slots. The renderer may move the
        /// block later through OnNewQuadsStartIndex.
        /// </summary>
        private int                     _quadsStartIndex;

        private Vector2D                p_location;
        private Direction               p_rotation;
        private Vector2D?               p_overrideApparentLocation;
        private Direction?              p_overrideApparentRotation;
        private IntVector2D             p_currentCell;
        private Part                    p_currentPart;
        private Door                    p_currentHeldDoor;
        private CarriedAmmo             p_carriedAmmo;

        /// <summary>
        /// The ID is assigned once, when the instance is created, and is never reset. A crewman
        /// loaded from a save therefore gets a fresh ID.
        /// </summary>
        public int SequenceID { get; }                  = Interlocked.Increment(ref s_curSequenceID);
        public CrewRules Rules { get; }
        public Vector2D Location {
            get        { return p_location; }
        }
        public Direction Rotation {
            get        { return p_rotation; }
        }
        /// <summary>
        /// When set, the override replaces Location in UpdateQuads and zeroes the lerp offset. The
        /// crewman is then drawn exactly there, without interpolation, while its real Location
        /// keeps driving the simulation.
        /// </summary>
        public Vector2D? OverrideApparentLocation {
            get        { return p_overrideApparentLocation; }
            set {
                if (value != p_overrideApparentLocation) {
                    p_overrideApparentLocation = value;
                    SetNeedsUpdateQuads(false);
                }
            }
        }
        public Direction? OverrideApparentRotation {
            get        { return p_overrideApparentRotation; }
            set {
                if (value != p_overrideApparentRotation) {
                    p_overrideApparentRotation = value;
                    SetNeedsUpdateQuads(false);
                }
            }
        }
        public IntVector2D CurrentCell {
            get        { return p_currentCell; }
            // Raises CurrentCellChanged only on an actual change, so moving within one cell never
            // triggers a part lookup.
            private set {
                if (value != p_currentCell) {
                    p_currentCell = value;
                    CurrentCellChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public Part CurrentPart {
            get        { return p_currentPart; }
            // Leaving the old part is announced before entering the new one. Setting null, as on
            // detach, only notifies the old part.
            private set {
                if (p_currentPart != value) {
                    p_currentPart?.OnCrewmanLeft(this);
                    p_currentPart = value;
                    p_currentPart?.OnCrewmanEntered(this);
                    CurrentPartChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public Door CurrentHeldDoor {
            get        { return p_currentHeldDoor; }
            // Closing the previous door before opening the new one means a crewman holds at most
            // one door open. Assigning the same door each frame does nothing.
            private set {
                if (p_currentHeldDoor != value) {
                    p_currentHeldDoor?.Close();
                    p_currentHeldDoor = value;
                    p_currentHeldDoor?.Open();
                }
            }
        }
        public TravelDirection TravelDirection { get; private set; }
        public Job Job {
            get        { return _jobHandler.Job; }
        }

        [Serialization.Serial]
        public CarriedAmmo CarriedAmmo {
            get        { return p_carriedAmmo; }
            set {
                // The quantity is clamped to between 0 and MaxCarried for the ammo type before the
                // comparison. Assigning an over-full value is therefore stored as a full load and
                // never raises an error.
                AmmoRules ar = Rules.ShipRules.Ammo[value.Type];
                value.Quantity = Mathx.Clamp(value.Quantity, 0, ar.MaxCarried);
                if (value != p_carriedAmmo) {
                    p_carriedAmmo = value;
                    SetNeedsUpdateQuads(true);
                    // For example, with MaxCarried 10 and MaxCarriedSprites 3, a quantity of 4
                    // gives ceil(0.4 × 3) = 2 ammo sprites. A quantity of 0 gives 0 sprites.
                    _numCarriedAmmoSprites = (int)Math.Ceiling((this.CarriedAmmo.Quantity / (float)ar.MaxCarried) * ar.MaxCarriedSprites);
                }
            }
        }
        /// <summary>
        /// Each crewman starts with a random phase in the range from 0 to 1. The update spans of
        /// different crewmen are therefore staggered rather than all aligned.
        /// </summary>
        public double NextUpdateAt { get; set; } = App.Rand.Double(0, 1);
        /// <summary>
        /// Recomputed on every assignment and every Update. It is float.MinValue while the crewman
        /// has no job.
        /// </summary>
        public float UnassignJobPriority { get; private set; }

        /// <summary>
        /// Handlers and event hookups are created before SetLocation and SetRotation, because those
        /// raise events that the handlers here depend on. UpdateAnimation(0) starts the crewman in
        /// the Idle or Carry animation.
        /// </summary>
        public Crewman(CrewRules rules, Vector2D loc, Direction rot) {
            if (rules == null)  { throw new ArgumentNullException("rules"); }

            Rules = rules;

            _destHandler = new DestinationHandler(this);
            _jobHandler = new JobHandler(this, _destHandler);
            _jobHandler.JobAssigned += OnJobAssigned;

            this.LocationChanged += OnLocationChanged;
            this.CurrentCellChanged += OnCurrentCellChanged;

            // Setting _targetRot to the initial rotation keeps the first Update from turning
            // toward a default direction when the crewman is not moving.
            _targetRot = rot;
            UpdateAnimation(0.0f);
            SetLocation(loc, false, false);
            SetRotation(rot, false, false);
        }
        /// <summary>
        /// The chained constructor reads ShipRulesID, Location and Rotation first, which are the
        /// same three keys WriteTo writes. The remaining state comes from ReadFrom.
        /// </summary>
        public Crewman(Serialization.Generic.GenericSerialReader reader, int id, IDictionary<int, Crewman> crewById) :
            this(ZennoVikApp.Rules.GetShipRules(reader.Read<string>("ShipRulesID")).Crew,
                 reader.Read<Vector2D>("Location"),
                 reader.Read<Direction>("Rotation")) {
            if (reader == null) { throw new ArgumentNullException("reader"); }

            // The crewman is registered under its saved id before ReadFrom runs. The id is the
            // caller's key and is separate from SequenceID.
            if (crewById != null)  { crewById.Add(id, this); }
            ReadFrom(reader);
        }
        public Crewman(Serialization.Generic.GenericSerialReader reader)
            : this(reader, 0, null) {
        }

        public void OnAssigned(Job job) {
            _jobHandler.OnAssigned(job);
            this.UnassignJobPriority = job.GetUnassignPriorityFor(this);
        }
        public void OnUnassigned() {
            _jobHandler.OnUnassigned();
        }

        /// <summary>
        /// With lerpFromPrevious, the old location becomes the interpolation start, and the
        /// renderer data can animate the step. Without it, the start equals the new value, so the
        /// crewman appears there at once.
        /// </summary>
        public void SetLocation(Vector2D value, bool lerpFromPrevious, bool queueGeometryRefresh) {
            if (lerpFromPrevious) {
                _lerpFromCenter = p_location;
            } else {
                _lerpFromCenter = value;
            }
            if (value != p_location) {
                p_location = value;
                SetNeedsUpdateQuads(queueGeometryRefresh);
                LocationChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public void SetRotation(Direction value, bool lerpFromPrevious, bool queueGeometryRefresh) {
            if (lerpFromPrevious) {
                _lerpFromRot = p_rotation;
            } else {
                _lerpFromRot = value;
            }
            if (value != p_rotation) {
                p_rotation = value;
                SetNeedsUpdateQuads(queueGeometryRefresh);
                RotationChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// The movement budget is BaseSpeed × dt × the part's speed factor. It is spent along
        /// successive waypoints, so one frame can pass several corners.
        /// </summary>
        public void Update(double curCrewTime, float dt) {
            #region Logging
            try {
            #endregion Logging
            _jobHandler.Update();

            bool arrived;
            Vector2D oldLoc = this.Location;
            Vector2D curLoc = oldLoc;
            // arrived is set by the DestinationHandler and stops the walk loop. Arrive is called
            // only after the new location and rotation have been applied.
            Vector2D nextLoc = _destHandler.GetNextLocation(curLoc, out arrived);
            Vector2D nextLocDelta = nextLoc - curLoc;
            // Congestion is tested once per frame against the first segment only. It changes only
            // the speed factor and never stops the crewman outright.
            bool congested = IsCongested(nextLocDelta, dt);
            float speedFactor = CurrentPart.GetCrewSpeedFactor(congested ? 1 : 0);
            float movesleft = Rules.BaseSpeed * dt * speedFactor;
            // For example, with BaseSpeed 2, dt 0.5 and factor 1, the budget is 1. A waypoint 0.4
            // away is reached with 0.6 left over, then the crewman moves 0.6 toward the next
            // waypoint and the loop breaks.
            while (curLoc != nextLoc && !arrived) {
                float deltaMag = nextLocDelta.Magnitude;
                if (deltaMag < movesleft) {
                    curLoc = nextLoc;
                    movesleft -= deltaMag;
                    nextLoc = _destHandler.GetNextLocation(curLoc, out arrived);
                    nextLocDelta = nextLoc - curLoc;
                } else {
                    // The leftover budget is not carried into the next frame. The location ends
                    // partway along the current segment.
                    curLoc += nextLocDelta.Normalize() * movesleft;
                    break;
                }
            }
            // The direction comes from the last segment examined, which may differ from the path
            // already walked this frame.
            this.TravelDirection = DirectionFromVector(nextLocDelta);
            SetLocation(curLoc, true, false);
            // The target rotation is the movement angle offset by a quarter turn (π/2). When
            // standing still, the previous target is kept, so the crewman does not snap to a
            // default facing.
            _targetRot = (nextLocDelta == Vector2D.Zero) ? _targetRot : nextLocDelta.Direction - 1.5707964f;
            SetRotation(this.Rotation.RotateToward(_targetRot, (float)Rules.RotationSpeed * dt), true, false);
            // Passing 0 when the next waypoint equals the starting location chooses a non-walking
            // animation. Otherwise the walk or carry cycle speeds up with the part's speed factor.
            UpdateAnimation(oldLoc == nextLoc ? 0.0f : speedFactor);
            if (arrived) {
                _destHandler.Arrive();
            }
            
            // The door is computed after the final position and TravelDirection are known.
            // Ship.Doors is looked up only when a door location was found.
            DoorLocation? heldDoor = GetHeldDoor(this.TravelDirection, curLoc, Rules.DoorOpenDistance, Rules.DoorCloseDistance);
            this.CurrentHeldDoor = (heldDoor != null) ? Ship.Doors[heldDoor.Value] : null;

            // Recomputing every frame lets the unassign priority follow the crewman's changing
            // situation, not only the moment of assignment.
            this.UnassignJobPriority = this.Job?.GetUnassignPriorityFor(this) ?? float.MinValue;

            if (_needsUpdateQuads) {
                UpdateQuads((float)curCrewTime);
            }
            #region Logging
            } catch (NullReferenceException) {
                Logger.Log("Useful logging info for NullReferenceException...");
                Logger.Log("Ship: " + (Ship?.ToString() ?? "NULL"));
                Logger.Log("Game: " + (Game?.ToString() ?? "NULL"));
                Logger.Log("_jobHandler: " + (_jobHandler?.ToString() ?? "NULL"));
                Logger.Log("_destHandler: " + (_destHandler?.ToString() ?? "NULL"));
                Logger.Log("CurrentPart: " + (CurrentPart?.ToString() ?? "NULL"));
                Logger.Log("Ship.Parts[CurrentCell]: " + (Ship?.Parts[CurrentCell, PartRectType.Normal]?.ToString() ?? "NULL"));

                // The bare throw rethrows the original NullReferenceException with its stack
                // intact, after the context above has been logged.
                throw;
            }
            #endregion
        }
        public void UpdateCurrentPart() {
            this.CurrentPart = Ship.Parts[CurrentCell, PartRectType.Normal];
        }

        public void OnNewQuadsStartIndex(int newStartIndex) {
            _quadsStartIndex = newStartIndex;
        }

        /// <summary>
        /// The Deadman is built while the crewman is still attached, before RemoveCrewman detaches
        /// it. The detach path then unassigns its job and releases its door and quads.
        /// </summary>
        public void Kill() {
            Game.Children.Add(new Deadman(this));
            Ship.Crew.RemoveCrewman(this, true);
        }
        public void DrawPath(Color color) {
            _destHandler.DrawPath(color);
        }

        /// <summary>
        /// The first three keys must stay in step with the reader constructor, which reads them
        /// before ReadFrom is called.
        /// </summary>
        public override void WriteTo(Serialization.Generic.GenericSerialWriter writer, Halfling.Serialization.ProgressTracker pt = null) {
            writer.Write("ShipRulesID", this.Rules.ShipRules.ID);
            writer.Write("Location", this.Location);
            writer.Write("Rotation", this.Rotation);
            base.WriteTo(writer, pt);
        }

        /// <summary>
        /// The renderer may call every registered object, so the check ensures only this crewman's
        /// own ship can trigger a rebuild. Clean quads are left alone.
        /// </summary>
        void IGeometryRefreshable.RefreshGeometry(Ship callingShip) {
            if (callingShip == this.Ship && _needsUpdateQuads) {
                UpdateQuads(Ship.Crew.CrewTime);
            }
        }

        /// <summary>
        /// The dominant axis decides the direction, and an exact tie counts as None. For example,
        /// (3, -1) gives Right, (1, 1) gives None and (0, 0) gives None.
        /// </summary>
        public static TravelDirection DirectionFromVector(Vector2D v) {
            float absX = Math.Abs(v.X), absY = Math.Abs(v.Y);
            if (absX > absY) {
                if (v.X < 0) {
                    return TravelDirection.Left;
                } else if (v.X > 0) {
                    return TravelDirection.Right;
                } else {
                    return TravelDirection.None;
                }
            } else if (absX < absY) {
                if (v.Y < 0) {
                    return TravelDirection.Up;
                } else if (v.Y > 0) {
                    return TravelDirection.Down;
                } else {
                    return TravelDirection.None;
                }
            } else {
                return TravelDirection.None;
            }
        }
        public static bool AreDirectionsCongesting(TravelDirection dir1, TravelDirection dir2) {
            // A horizontal mover congests only with another horizontal mover. Vertical pairs are
            // handled by the other branch.
            if (dir1 == TravelDirection.Left || dir1 == TravelDirection.Right) {
                return dir2 == TravelDirection.Left || dir2 == TravelDirection.Right;
            } else {
                return (dir1 == 0 || dir1 == TravelDirection.Down) && (dir2 == TravelDirection.Up || dir2 == TravelDirection.Down);
            }
        }

        /// <summary>
        /// A refresh is queued only on the change from clean to dirty. While the flag is already
        /// set, a second call neither registers again nor queues a refresh when the first call did
        /// not.
        /// </summary>
        private void SetNeedsUpdateQuads(bool queueGeometryRefresh) {
            if (!_needsUpdateQuads) {
                _needsUpdateQuads = true;
                if (queueGeometryRefresh) {
                    Ship.Renderer.RegisterGeometryRefresh(this);
                }
            }
        }
        /// <summary>
        /// Within the current cell, the door ahead is opened once the crewman is within openDist of
        /// the edge it is heading to. Otherwise the door just passed is kept while within closeDist
        /// of the edge behind it. Beyond both distances, no door is held.
        /// </summary>
        private static DoorLocation? GetHeldDoor(TravelDirection travelDir, Vector2D loc, float openDist, float closeDist) {
            switch (travelDir) {
                case TravelDirection.Left: {
                    // For example, moving Left at X = 4.1 with openDist 0.2, the distance 0.1 to
                    // the left edge is within range. The vertical door of the crewman's own cell
                    // is returned.
                    if (loc.X - Math.Floor(loc.X) <= openDist) {
                        return new DoorLocation(Ship.GetCellFromShipLoc(loc), DoorOrientation.Vertical);
                    } else if (Math.Ceiling(loc.X) - loc.X <= closeDist) {
                        return new DoorLocation(Ship.GetCellFromShipLoc(loc) + new IntVector2D(1, 0), DoorOrientation.Vertical);
                    } else {
                        return null;
                    }
                }
                case TravelDirection.Right: {
                    if (Math.Ceiling(loc.X) - loc.X <= openDist) {
                        return new DoorLocation(Ship.GetCellFromShipLoc(loc) + new IntVector2D(1, 0), DoorOrientation.Vertical);
                    } else if (loc.X - Math.Floor(loc.X) <= closeDist) {
                        return new DoorLocation(Ship.GetCellFromShipLoc(loc), DoorOrientation.Vertical);
                    } else {
                        return null;
                    }
                }
                case TravelDirection.Up: {
                    if (loc.Y - Math.Floor(loc.Y) <= openDist) {
                        return new DoorLocation(Ship.GetCellFromShipLoc(loc), DoorOrientation.Horizontal);
                    } else if (Math.Ceiling(loc.Y) - loc.Y <= closeDist) {
                        return new DoorLocation(Ship.GetCellFromShipLoc(loc) + new IntVector2D(0, 1), DoorOrientation.Horizontal);
                    } else {
                        return null;
                    }
                }
                case TravelDirection.Down: {
                    if (Math.Ceiling(loc.Y) - loc.Y <= openDist) {
                        return new DoorLocation(Ship.GetCellFromShipLoc(loc) + new IntVector2D(0, 1), DoorOrientation.Horizontal);
                    } else if (loc.Y - Math.Floor(loc.Y) <= closeDist) {
                        return new DoorLocation(Ship.GetCellFromShipLoc(loc), DoorOrientation.Horizontal);
                    } else {
                        return null;
                    }
                }
                default: {
                    return null;
                }
            }
        }
        /// <summary>
        /// An exception is thrown if no part lies under the crewman at attach time. Quads are
        /// allocated before the first refresh is registered, so UpdateQuads always has a valid
        /// index.
        /// </summary>
        protected override void OnShipComponentAttaching(Ship ship) {
            CurrentPart = ship.Parts[CurrentCell, PartRectType.Normal];
            if (CurrentPart == null) {
                Logger.Log("Current cell: " + CurrentCell);
                Logger.Log("Current location: " + Location);
                throw new Exception("Internal error: Unexpectedly not standing on a part.");
            }

            // The renderer decides where the block starts. The index is stored so later writes and
            // the release on detach use the same range.
            _quadsStartIndex = ship.Renderer.AllocCrewQuads(this);

            ship.Renderer.RegisterGeometryRefresh(this);
        }
        /// <summary>
        /// The job is unassigned and the part and door are cleared before the quads are released.
        /// Those setters notify the part and close the door while the ship is still reachable.
        /// </summary>
        protected override void OnShipComponentDetached(Ship ship) {
            Job?.UnassignCrewman(this);
            this.CurrentPart = null;
            this.CurrentHeldDoor = null;

            ship.Renderer.ReleaseCrewQuads(this, _quadsStartIndex);

            ship.Renderer.UnregisterGeometryRefresh(this);
        }

        /// <summary>
        /// This keeps CurrentCell in step with every location change, including those made in the
        /// constructor.
        /// </summary>
        private void OnLocationChanged(object sender, EventArgs e) {
            this.CurrentCell = Ship.GetCellFromShipLoc(this.Location);
        }
        /// <summary>
        /// Before attachment, Ship is null and only the cell is recorded. The part is looked up in
        /// OnShipComponentAttaching instead.
        /// </summary>
        private void OnCurrentCellChanged(object sender, EventArgs e) {
            if (this.Ship != null) {
                UpdateCurrentPart();
                if (CurrentPart == null) {
                    Logger.Log("Current cell: " + CurrentCell);
                    Logger.Log("Current location: " + Location);
                    throw new Exception("Internal error: Unexpectedly not standing on a part.");
                }
            }
        }
        /// <summary>
        /// Carried ammo is dropped unless the new job is an AmmoFetchJob for the same ammo type.
        /// </summary>
        private void OnJobAssigned(object sender, EventArgs e) {
            if (this.CarriedAmmo.Quantity > 0) {
                AmmoFetchJob afj = this.Job as AmmoFetchJob;
                if (afj == null || afj.AmmoTypeIndex != this.CarriedAmmo.Type) {
                    this.CarriedAmmo = CarriedAmmo.None;
                }
            }
        }

        /// <summary>
        /// Carrying takes precedence over walking, then operating a working part, then idling.
        /// Operate and Idle always run at speed 1. The start time is shifted so the new cycle
        /// continues from the old one's phase.
        /// </summary>
        private void UpdateAnimation(float speedFactor) {
            CrewmanAnimation newAnim;
            float newAnimDur;
            if (this.CarriedAmmo.Quantity > 0) {
                newAnim = CrewmanAnimation.Carry;
                // With a speed factor of 0 this division yields infinity. The guard after the
                // phase calculation then resets the start time to 0.
                newAnimDur = Rules.CarrySprite.AnimationDuration / speedFactor;
            } else if (speedFactor > 0.0f) {
                newAnim = CrewmanAnimation.Walk;
                newAnimDur = Rules.WalkSprite.AnimationDuration / speedFactor;
            } else if (Job is PartCrewJob && CurrentPart.IsOperational) {
                newAnim = CrewmanAnimation.Operate;
                speedFactor = 1.0f;
                newAnimDur = (float)Rules.OperateSprite.AnimationDuration;
            } else {
                newAnim = CrewmanAnimation.Idle;
                speedFactor = 1.0f;
                newAnimDur = (float)Rules.IdleSprite.AnimationDuration;
            }
            // The restart runs only on a change of animation or speed. Repeated calls with the
            // same state keep the cycle running undisturbed.
            if (newAnim != _curAnim || _curAnimSpeed != speedFactor) {
                float curTime = (float)(Game?.Clock.Time ?? 0);
                float oldAnimDur;
                switch (_curAnim) {
                    case CrewmanAnimation.Walk: {
                        oldAnimDur = Rules.WalkSprite.AnimationDuration / _curAnimSpeed;
                        break;
                    }
                    case CrewmanAnimation.Carry: {
                        oldAnimDur = Rules.CarrySprite.AnimationDuration / _curAnimSpeed;
                        break;
                    }
                    case CrewmanAnimation.Operate: {
                        oldAnimDur = Rules.OperateSprite.AnimationDuration / _curAnimSpeed;
                        break;
                    }
                    case CrewmanAnimation.Idle: {
                        oldAnimDur = Rules.IdleSprite.AnimationDuration / _curAnimSpeed;
                        break;
                    }
                    default: {
                        throw new NotSupportedException(String.Format("Unknown CrewAnimation '{0}'.", _curAnim));
                    }
                }
                // For example, an old duration of 1.0 and 2.25 elapsed give progress 0.25. With a
                // new duration of 0.5, the start becomes curTime − 0.125, so the new cycle resumes
                // a quarter of the way through.
                float progress = ((curTime - _curAnimStartTime) % oldAnimDur) / oldAnimDur;
                _curAnimStartTime = curTime - progress * newAnimDur;
                // This catches non-finite results from an infinite or zero duration. Without it,
                // the start time would poison every later progress calculation.
                if (Single.IsInfinity(_curAnimStartTime) || Single.IsNaN(_curAnimStartTime)) {
                    _curAnimStartTime = 0.0f;
                }

                _curAnim = newAnim;
                _curAnimSpeed = speedFactor;
                SetNeedsUpdateQuads(false);
            }
        }
        /// <summary>
        /// The base quad for the current animation is copied from the rules, then placed at the
        /// apparent location and rotation and written to the renderer buffer. The ammo quads
        /// follow, and the dirty flag is cleared last.
        /// </summary>
        private void UpdateQuads(float curCrewTime) {
            AtlasQuad s = Ship.Renderer.CrewQuads[_quadsStartIndex];
            switch (_curAnim) {
                case CrewmanAnimation.Walk: {
                    s = Rules.BaseWalkQuad;
                    break;
                }
                case CrewmanAnimation.Carry: {
                    s = Rules.BaseCarryQuad;
                    break;
                }
                case CrewmanAnimation.Operate: {
                    s = Rules.BaseOperateQuad;
                    break;
                }
                case CrewmanAnimation.Idle: {
                    s = Rules.BaseIdleQuad;
                    break;
                }
                default: {
                    throw new NotSupportedException(String.Format("Unknown CrewAnimation '{0}'.", _curAnim));
                }
            }
            Vector2D loc = this.OverrideApparentLocation ?? this.Location;
            Direction rot = this.OverrideApparentRotation ?? this.Rotation;
            // Zero offsets are used whenever an override is active, so overridden crewmen are
            // drawn without interpolating from their last step.
            Vector2D lerpFromCenterOffset = (!OverrideApparentLocation.HasValue) ? _lerpFromCenter - loc : Vector2D.Zero;
            float lerpFromRotOffset = (float)((!OverrideApparentRotation.HasValue) ? rot.AngleTo(_lerpFromRot) : 0.0f);
            UpdateQuad(ref s, loc, rot, lerpFromCenterOffset, lerpFromRotOffset, curCrewTime);
            // Dividing the interval by the speed makes playback faster. A factor of 2 halves the
            // interval of each vertex.
            s.V1.AnimInterval /= _curAnimSpeed;
            s.V2.AnimInterval /= _curAnimSpeed;
            s.V3.AnimInterval /= _curAnimSpeed;
            s.V4.AnimInterval /= _curAnimSpeed;
            s.V1.AnimStartTime = _curAnimStartTime;
            s.V2.AnimStartTime = _curAnimStartTime;
            s.V3.AnimStartTime = _curAnimStartTime;
            s.V4.AnimStartTime = _curAnimStartTime;
            Ship.Renderer.CrewQuads[_quadsStartIndex] = s;

            // Every ammo slot in the block is rewritten on each update. Slots beyond the current
            // sprite count are cleared, so dropped ammo leaves no stale sprites.
            for (int i = 0; i < Rules.ShipRules.MaxCarriedAmmoSprites; i++) {
                int curQS = _quadsStartIndex + 1 + i;
                if (i < _numCarriedAmmoSprites) {
                    AtlasQuad b = Ship.Renderer.CrewQuads[curQS];
                    b = Rules.ShipRules.Ammo[CarriedAmmo.Type].BaseAmmoQuads[i];
                    UpdateQuad(ref b, loc, rot, lerpFromCenterOffset, lerpFromRotOffset, curCrewTime);
                    Ship.Renderer.CrewQuads[curQS] = b;
                } else {
                    Ship.Renderer.CrewQuads[curQS] = default(AtlasQuad);
                }
            }

            _needsUpdateQuads = false;
        }
        /// <summary>
        /// The quad is rotated about the origin before being translated to loc, so the rotation
        /// stays about the crewman's own center. Z holds the crew time, Center packs the location
        /// and the rotation offset, and SpriteUV carries the location offset.
        /// </summary>
        private static void UpdateQuad(ref AtlasQuad quad, Vector2D loc, Direction rot, Vector2D lerpFromCenterOffset, float lerpFromRotOffset, float curCrewTime) {
            quad.RotateAround(Vector2D.Zero, rot);
            quad.V1.Location += loc;
            quad.V2.Location += loc;
            quad.V3.Location += loc;
            quad.V4.Location += loc;
            quad.V1.Location.Z = curCrewTime;
            quad.V2.Location.Z = curCrewTime;
            quad.V3.Location.Z = curCrewTime;
            quad.V4.Location.Z = curCrewTime;
            quad.V1.Center = new Vector3D(loc, lerpFromRotOffset);
            quad.V2.Center = new Vector3D(loc, lerpFromRotOffset);
            quad.V3.Center = new Vector3D(loc, lerpFromRotOffset);
            quad.V4.Center = new Vector3D(loc, lerpFromRotOffset);
            quad.V1.SpriteUV = lerpFromCenterOffset;
            quad.V2.SpriteUV = lerpFromCenterOffset;
            quad.V3.SpriteUV = lerpFromCenterOffset;
            quad.V4.SpriteUV = lerpFromCenterOffset;
        }

        /// <summary>
        /// A segment of length checkDist is cast ahead in the direction of movement. Crew in the
        /// cells it crosses are tested when their TravelDirection is congesting, they lie ahead of
        /// this crewman, and their estimated position falls within the combined radius.
        /// </summary>
        private bool IsCongested(Vector2D nextLocDelta, float dt) {
            float moveSpeed = Rules.BaseSpeed * dt;
            // For example, BaseSpeed 2, dt 0.5 and CongestedRadius 0.3 give a move of 1 and a
            // check distance of (1 + 0.3) × 2 = 2.6.
            float checkDist = (moveSpeed + Rules.CongestedRadius) * 2.0f;
            // This radius grows with the current part's speed factor, so faster parts need more
            // room ahead.
            float congestionRadius = moveSpeed * CurrentPart.Rules.CrewSpeedFactor + Rules.CongestedRadius;
            Segment nextMovement = new Segment(Location, Location + nextLocDelta.Normalize() * checkDist);
            using (TempList<IntVector2D> raytracePath = TempList<IntVector2D>.Alloc()) {
                nextMovement.Raytrace(raytracePath);
                for (int i = 0; i < raytracePath.Count; i++) {
                    IntVector2D curCell = raytracePath[i];
                    ReadOnlyCollection<Crewman> crew = Ship.Crew.GetCrewAt(curCell);
                    for (int j = 0, numCrew = crew.Count; j < numCrew; j++) {
                        Crewman otherCrew = crew[j];
                        if (otherCrew != this && AreDirectionsCongesting(this.TravelDirection, otherCrew.TravelDirection)) {
                            // The other crewman's position is estimated at this crewman's
                            // NextUpdateAt, not at its own. Both are then compared at the same
                            // crew time.
                            Vector2D otherCrewLerpedLoc = otherCrew.GetLerpedLocation(this.NextUpdateAt);
                            Vector2D distToOther = otherCrewLerpedLoc - this.Location;
                            // A positive projection means the other crewman is ahead along this
                            // crewman's movement. Crew beside or behind never count as congestion.
                            float projDist = nextLocDelta.Dot(distToOther);
                            if (projDist > 0) {
                                float radiusSum = congestionRadius + otherCrew.Rules.CongestedRadius;
                                // A negative dot means the other crewman's last step moved it
                                // toward this crewman. Only in that case is its per-update travel
                                // added to the radius.
                                if ((otherCrew.Location - otherCrew._lerpFromCenter).Dot(distToOther) < 0) {
                                    /* Because we look at updates in the order...
                                       A = None at NextUpdateAt - 1.0
                                       B = None at NextUpdateAt - 1.0
                                       A = None at NextUpdateAt
                                       B = None at NextUpdateAt
                                       ...we could previously have a situation where:
                                       A was in [1.0, 2.0] and saw ...B in [0.8, 1.8] congested, so it stops.
                                       B was in [0.8, 1.8] and saw ...A in [1.0, 2.0] not congested yet, so it moves...
                                       causing A and B to collide in [2.0, 2.8]. So when other crewman is moving towards this
                                       currently frozen crewman, we extend the congest radius to encompass the max distance
                                       that other crewman could travel this turn.
                                       In the above example, this means B will see A as congested for one extra turn, which is
                                       basically inevitable. But we don't want B to also see A as congested for two extra turns
                                       (i.e. in turn NextUpdateAt - 1.0).
                                       During the second update for NextUpdateAt - 1.0, A will report that it's at [0.0, 1.0)
                                       and congested (due to the collision above in turn NextUpdateAt... edge case), but B
                                       will have already updated so A's congest signal will arrive too late to be registered.
                                     */
                                    radiusSum += otherCrew.Rules.BaseSpeed
                                                 * otherCrew.CurrentPart.Rules.CrewSpeedFactor
                                                 * dt;
                                }
                                // Squared magnitudes are compared, so no square root is taken.
                                if (distToOther.MagnitudeSquared <= radiusSum.Squared()) {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// The result is interpolated between the start of the last step and the current Location,
        /// using where curCrewTime falls within this crewman's update span.
        /// </summary>
        private Vector2D GetLerpedLocation(double curCrewTime) {
            // Each crewman gets exactly one update in the span (NextUpdateAt - 1, NextUpdateAt]
            float lerpFactor = (float)Mathx.InverseLerp(NextUpdateAt - 1, NextUpdateAt, curCrewTime);
            // For example, with NextUpdateAt 5.4 and curCrewTime 4.9, the factor is 0.5 and the
            // point lies halfway along the last step.
            return Vector2D.Lerp(_lerpFromCenter, Location, lerpFactor);
        }

        /// <summary>
        /// Each value selects a base quad and a sprite duration from CrewRules. Any value added
        /// here also needs a case in UpdateAnimation and UpdateQuads, which otherwise throw
        /// NotSupportedException.
        /// </summary>
        private enum CrewmanAnimation {
            Walk,
            Carry,
            Operate,
            Idle
        }
    }
}
