/*
 * Defines the abstract base for ship orders: each command is bound to one ship and is serialised
 * as that ship plus its reflective fields. Drawing, input and updates go through public wrappers
 * that call overridable Impl hooks, and a non-null AdjustmentCommand takes over drawing and also
 * runs its own UpdateImpl. Subclasses use SetThrusterActivations to turn a target location and
 * optional heading into thruster activation levels, and AdjustDesiredLocForAvoidance to steer that
 * target around other ships first. Widgets registered through AddWidget are drawn and receive
 * input first when widget mode is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Halfling;
using Halfling.Game;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;

using ZennoVik.Game;
using ZennoVik.Ships.Parts.Propulsion;

namespace ZennoVik.Ships.Commands
{
    /// <summary>
    /// Serialised by type name in a "Type" field, and a null command round-trips under the type
    /// name "None".
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    [SerialBaseType(Explicit = true, TypeFieldName = "Type", ValueFieldName = "", AllowNull = true, NullTypeName = "None")]
    abstract class Command : IGenericSerializable, ICloneable<Command>
    {
        /// <summary>
        /// Never null: the first constructor rejects null, and the reader constructor reads it from
        /// the "Ship" entry.
        /// </summary>
        public Ship Ship { get; }
        /// <summary>
        /// Starts at Time.MaxValue for a newly built command and at Time.MinValue after
        /// deserialisation; Clone copies it over.
        /// </summary>
        public Time PlayerTimeGiven { get; set; }
        /// <summary>
        /// When set, it replaces this command in both draw passes, always drawn as pending, and its
        /// UpdateImpl runs after this command's own.
        /// </summary>
        public Command AdjustmentCommand { get; set; }

        /// <summary>
        /// Calls GetCommandRules on every access, with no caching.
        /// </summary>
        public BaseCommandRules Rules
        {
            get { return GetCommandRules(); }
        }

        public abstract Vector2D GetNextCommandOrigin(Vector2D prevCommandOrigin);
        /// <summary>
        /// Clone copies PlayerTimeGiven onto the result afterwards, so implementations only need to
        /// copy their own state.
        /// </summary>
        protected abstract Command CloneSubclass();

        protected abstract BaseCommandRules GetCommandRules();

        /// <summary>
        /// Only AddWidget adds to this list; draw order and input order follow the order of
        /// insertion.
        /// </summary>
        private readonly List<CommandWidget> _widgets = new List<CommandWidget>();

        protected Command(Ship ship)
        {
            if (ship == null)
                throw new ArgumentNullException("ship");

            Ship = ship;
            PlayerTimeGiven = Time.MaxValue;
        }

        /// <summary>
        /// Reads "Ship" before the reflective fields, the same order WriteTo uses when writing.
        /// </summary>
        protected Command(GenericSerialReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            Ship = reader.Read<Ship>("Ship");
            PlayerTimeGiven = Time.MinValue;
            reader.ReflectiveRead(this);
        }

        public virtual bool IsValid()
        {
            return true;
        }

        public virtual bool IsSatisfied()
        {
            return false;
        }

        /// <summary>
        /// If an adjustment command exists, only the adjustment draws here, and isPending is forced
        /// to true for it.
        /// </summary>
        public void DrawUnderlay(Vector2D origin, Vector2D worldMouseLoc, float cameraScale, float pixelToWorldScale, bool widgetMode, bool isPending)
        {
            if (AdjustmentCommand != null)
            {
                AdjustmentCommand.DrawUnderlayImpl(origin, worldMouseLoc, cameraScale, pixelToWorldScale, true);
            }
            else
            {
                DrawUnderlayImpl(origin, worldMouseLoc, cameraScale, pixelToWorldScale, isPending);
            }
        }

        public void DrawOverlay(Vector2D origin, Vector2D worldMouseLoc, float cameraScale, float pixelToWorldScale, bool widgetMode, bool isPending)
        {
            if (AdjustmentCommand != null)
            {
                AdjustmentCommand.DrawOverlayImpl(origin, worldMouseLoc, cameraScale, pixelToWorldScale, true);
            }
            else
            {
                DrawOverlayImpl(origin, worldMouseLoc, cameraScale, pixelToWorldScale, isPending);
            }

            // Widgets are drawn after the overlay, so they paint over it.
            if (widgetMode)
            {
                for (int i = 0; i < _widgets.Count; i++)
                {
                    _widgets[i].Draw(pixelToWorldScale, origin);
                }
            }
        }

        /// <summary>
        /// Widgets get the first chance at input. Every widget is called even after one reports
        /// handled, because the loop ORs the results without breaking. InputImpl runs only if no
        /// widget handled the input. Any of them may set replacementCommand.
        /// </summary>
        public bool Input(
            Vector2D origin, Vector2D worldMouseLoc, float cameraScale, float pixelToWorldScale, 
            bool widgetMode, bool appendMode, ref Command replacementCommand)
        {
            bool handled = false;

            if (widgetMode)
            {
                for (int i = 0; i < _widgets.Count; i++)
                    handled |= _widgets[i].Input(pixelToWorldScale, origin, worldMouseLoc, ref replacementCommand);
            }

            if (!handled)
                handled |= InputImpl(origin, worldMouseLoc, cameraScale, pixelToWorldScale, appendMode, ref replacementCommand);

            return handled;
        }

        /// <summary>
        /// This command updates before its adjustment command.
        /// </summary>
        public void Update()
        {
            UpdateImpl();

            if (AdjustmentCommand != null)
                AdjustmentCommand.UpdateImpl();
        }

        public virtual void RightClickAdjust(Vector2D worldMouseLoc, Vector2D screenMouseLoc, Vector2D originScreenMouseLoc)
        {
        }

        public virtual void SetThrusterActivations()
        {
        }

        /// <summary>
        /// The write order, "Ship" and then the reflective fields, must match the reader
        /// constructor.
        /// </summary>
        public virtual void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write("Ship", Ship);
            writer.ReflectiveWrite(this, progressTracker);
        }

        public Command Clone()
        {
            Command command = CloneSubclass();
            command.PlayerTimeGiven = PlayerTimeGiven;
            return command;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public virtual void OnAssigned()
        {
        }

        public virtual void OnUnassigned()
        {
        }

        public virtual void OnShipPartsChanged(Vector2D centerAdjust)
        {
        }

        public virtual bool AlreadySatisfiesContext(CommandContext context)
        {
            return false;
        }

        protected virtual void DrawUnderlayImpl(Vector2D origin, Vector2D worldMouseLoc, float cameraScale, float pixelToWorldScale, bool isPending)
        {
        }

        protected virtual void DrawOverlayImpl(Vector2D origin, Vector2D worldMouseLoc, float cameraScale, float pixelToWorldScale, bool isPending)
        {
        }

        protected virtual bool InputImpl(
            Vector2D origin, Vector2D worldMouseLoc, float cameraScale, float pixelToWorldScale, 
            bool appendMode, ref Command replacementCommand)
        {
            return false;
        }

        protected virtual void UpdateImpl()
        {
        }

        /// <summary>
        /// Non-MoveCommand entries are filtered out, and the lazy sequence is handed to
        /// MoveCommand.SeparateMoveCommands.
        /// </summary>
        public static void SeparateCommands(IEnumerable<Command> commands, Vector2D center)
        {
            if (commands == null)
                throw new ArgumentNullException("commands");

            IEnumerable<MoveCommand> mcs = commands.Select(c => c as MoveCommand).Where(mc => mc != null);
            MoveCommand.SeparateMoveCommands(mcs, center);
        }

        /// <summary>
        /// adjustPosition is a hysteresis flag owned by the caller. While false, the ship turns so
        /// its strongest thrust axis faces the target. While true, it holds desiredRot, or its
        /// current rotation if desiredRot is null. The method ends by flipping the flag based on
        /// distance, so the caller must pass the same variable on every call.
        /// </summary>
        protected void SetThrusterActivations(Vector2D desiredLoc, Direction? desiredRot, ref bool adjustPosition, Vector2D extraSRV = new Vector2D(), bool allowOvershoot = false)
        {
            if (float.IsNaN(extraSRV.X))
                throw new ArgumentException("extraSRV.X cannot be NaN.");
            if (float.IsNaN(extraSRV.Y))
                throw new ArgumentException("extraSRV.Y cannot be NaN.");
            if (float.IsNaN(desiredLoc.X))
                throw new ArgumentException("desiredLoc.x cannot be NaN.");
            if (float.IsNaN(desiredLoc.Y))
                throw new ArgumentException("desiredLoc.y cannot be NaN.");
            if (desiredRot.HasValue && float.IsNaN(desiredRot.Value))
                throw new ArgumentException("desiredRot cannot be NaN.");

            // World-space vector from the ship's centre to the target.
            Vector2D offset = desiredLoc - Ship.Physics.WorldCenter;

            if (float.IsNaN(offset.X))
                throw new Exception("wrpOffset.x is NaN.");
            if (float.IsNaN(offset.Y))
                throw new Exception("wrpOffset.y is NaN.");

            // sinA holds the cosine and cosA the sine of -rotation, so the expressions below
            // rotate world vectors into the ship frame. Example: with rotation π/2, sinA=0 and
            // cosA=-1, so world offset (1,0) becomes (0,-1).
            float rotAngle = -Ship.Physics.Rotation;

            float sinA = (float)Math.Cos(rotAngle);
            float cosA = (float)Math.Sin(rotAngle);

            Vector2D shipRelativeOffset = new Vector2D(
                offset.X * sinA - offset.Y * cosA,
                offset.X * cosA + offset.Y * sinA);

            if (float.IsNaN(shipRelativeOffset.X))
                throw new Exception("srpOffset.x is NaN.");
            if (float.IsNaN(shipRelativeOffset.Y))
                throw new Exception("srpOffset.y is NaN.");

            // The ternary binds as adjustPosition ? (desiredRot ?? current rotation) : best
            // movement direction toward the offset.
            Direction rotTarg = adjustPosition ? desiredRot ?? Ship.Physics.Rotation : GetBestMovementDirection(offset.Direction);
            Angle rotOffset = Ship.Physics.Rotation.AngleTo(rotTarg);

            if (float.IsNaN(rotOffset))
                throw new Exception("rotOffset is NaN.");

            // Packs linear velocity into X/Y and angular velocity into Z.
            Vector3D curWRV = new Vector3D(Ship.Physics.Body.LinearVelocity, Ship.Physics.Body.AngularVelocity);

            if (float.IsNaN(curWRV.X))
                throw new Exception("curWRV.X is NaN.");
            if (float.IsNaN(curWRV.Y))
                throw new Exception("curWRV.Y is NaN.");
            if (float.IsNaN(curWRV.Z))
                throw new Exception("curWRV.Z is NaN.");

            // Same rotation as the offset; angular velocity in Z is not affected by the frame
            // change.
            Vector3D curSRV = new Vector3D(
                curWRV.X * sinA - curWRV.Y * cosA,
                curWRV.X * cosA + curWRV.Y * sinA,
                curWRV.Z);

            if (float.IsNaN(curSRV.X))
                throw new Exception("curSRV.X is NaN.");
            if (float.IsNaN(curSRV.Y))
                throw new Exception("curSRV.Y is NaN.");
            if (float.IsNaN(curSRV.Z))
                throw new Exception("curSRV.Z is NaN.");

            // extraSRV is removed here and added back when the desired velocity is handed to the
            // thrusters, so braking is planned relative to that extra velocity.
            curSRV -= extraSRV;

            // Acceleration available when thrusting against the current velocity, reduced by an
            // estimate of damping on each axis.
            Vector3D srvAccelByStatusQuo = Ship.Thrusters.GetAccelerations(-curSRV);
            srvAccelByStatusQuo.X -= ApproximateDampingDeceleration(shipRelativeOffset.X, curSRV.X, Ship.Rules.LinearDamping);
            srvAccelByStatusQuo.Y -= ApproximateDampingDeceleration(shipRelativeOffset.Y, curSRV.Y, Ship.Rules.LinearDamping);
            srvAccelByStatusQuo.Z -= ApproximateDampingDeceleration(rotOffset, curSRV.Z, Ship.Rules.AngularDamping);

            Vector2D offsetOffset = shipRelativeOffset;
            // Stopping distance is v²/(2a) with an opposing a, and rotation always subtracts it.
            // Example: v=4, a=-2 gives -(16)/(-4)=4 units needed to stop. A zero acceleration
            // yields 0, which avoids a division by zero.
            Angle rotDumpOffset = rotOffset - (srvAccelByStatusQuo.Z != 0 ? -(curSRV.Z * curSRV.Z) / (2 * srvAccelByStatusQuo.Z) : 0);

            // With allowOvershoot, linear braking distance is ignored, so the ship keeps its speed
            // through the target.
            if (!allowOvershoot)
            {
                offsetOffset -= new Vector2D(
                    srvAccelByStatusQuo.X != 0 ? -(curSRV.X * curSRV.X) / (2 * srvAccelByStatusQuo.X) : 0,
                    srvAccelByStatusQuo.Y != 0 ? -(curSRV.Y * curSRV.Y) / (2 * srvAccelByStatusQuo.Y) : 0);
            }

            // Desired velocity is proportional to the remaining distance after braking, scaled by
            // the ship's rule factors.
            Vector3D desiredSRV = new Vector3D(
                offsetOffset.X * Ship.Rules.VelocityCalculateFactor,
                offsetOffset.Y * Ship.Rules.VelocityCalculateFactor,
                rotDumpOffset * Ship.Rules.AngularVelocityCalculateFactor);
            Ship.Thrusters.CalculateDesiredSRV(desiredSRV + extraSRV);

            // Activation levels are computed first and only then committed.
            Ship.Thrusters.CommitActivationLevels();

            IntRect? shipBounds = Ship.Parts.BoundingRect;
            // A ship with no parts gets a zero-size rect, so shipSize is 0 and the target counts
            // as reached only at distance 0.
            Rect shipMaxBounds = shipBounds.HasValue ? (Rect)shipBounds.GetValueOrDefault() : new Rect(Ship.Physics.WorldCenter, Vector2D.Zero);
            float shipSize = Math.Max(shipMaxBounds.Width, shipMaxBounds.Height);

            float yDist = Math.Abs(shipRelativeOffset.Y);
            float xDist = Math.Abs(shipRelativeOffset.X);
            // Chebyshev distance in the ship frame: the larger of the per-axis distances.
            float rDist = Math.Max(xDist, yDist);

            // Because the reached and reset ratios differ, the flag does not flicker near a single
            // threshold.
            if (!adjustPosition && rDist <= shipSize * Ship.Rules.TargetReachedDistanceSizeRatio)
            {
                adjustPosition = true;
            }
            else if (adjustPosition && rDist >= shipSize * Ship.Rules.TargetResetDistanceSizeRatio)
            {
                adjustPosition = false;
            }
        }

        protected void AdjustDesiredLocForAvoidance(ref Vector2D desiredLoc, bool isExplicitLoc, Ship ignoreShip = null)
        {
            Vector2D actualDesiredLoc = desiredLoc;

            Vector2D wc = Ship.Physics.WorldCenter;
            Vector2D wlv = Ship.Physics.PhysicsWrapper.LinearVelocity;

            // Non-significant ships lighter than this mass are ignored.
            float insignificantMass = Ship.Physics.Body.Mass * Rules.AvoidInsignificantMassFactor;
            float distToDesiredLoc = wc.DistanceTo(desiredLoc);


            float sourceRadius = Ship.Parts.BoundingRadius;

            float radiusAdjust = sourceRadius * Rules.AvoidRadiusFactor;
            float myBeforeAvoidance = distToDesiredLoc + radiusAdjust;

            // Only ships that intersect a circle reaching past the target by the avoidance padding
            // are considered.
            Circle myBeforeCircle = new Circle(wc, myBeforeAvoidance);
            Segment desiredPath = new Segment(wc, desiredLoc);

            using (TempList<Ship> ships = TempList<Ship>.Alloc())
            {
                Arc? curBlockingAvoidArc = null;
                Vector2D avoidAdjust = Vector2D.Zero;
                float weight = 0;

                Ship.Game.Ships.FindIntersectingWith(myBeforeCircle, ships);
                int i = 0;
                while (i < ships.Count)
                {
                    Ship other = ships[i];

                    if (other == Ship || other == ignoreShip)
                    {
                        ships.RemoveAt(i);
                        continue;
                    }

                    if (!other.IsSignificant)
                    {
                        if (other.Physics.Body.Mass < insignificantMass)
                        {
                            ships.RemoveAt(i);
                            continue;
                        }
                    }

                    float otherRadius = other.Parts.BoundingRadius;
                    Vector2D otherWorldCenter = other.Physics.WorldCenter;

                    float radiusAdjustmentTotal = otherRadius + radiusAdjust;
                    Circle adjusterCircle = new Circle(otherWorldCenter, radiusAdjustmentTotal);

                    // An explicit target inside another ship's padded circle means that ship is
                    // the destination, so it is not avoided.
                    if (isExplicitLoc && adjusterCircle.Contains(desiredLoc))
                    {
                        ships.RemoveAt(i);
                        continue;
                    }

                    // When this ship is already inside the padded circle, it gets a push away
                    // whose length is the padded radius. The weight is 0 at the padded edge and 1
                    // when the hulls touch. Example: otherRadius 10 and radiusAdjust 8 give edge
                    // 18 and touch 14, so at distance 16 the weight is 0.5.
                    if (adjusterCircle.Contains(wc))
                    {
                        float maxRadiusAdjustmentTotal = otherRadius + sourceRadius;

                        avoidAdjust += (wc - otherWorldCenter).Normalize() * adjusterCircle.Radius;

                        float otherDist = wc.DistanceTo(otherWorldCenter);
                        weight += Mathx.InverseLerp(radiusAdjustmentTotal, maxRadiusAdjustmentTotal, otherDist);
                        ships.RemoveAt(i);
                        continue;
                    }

                    Vector2D pathDir = desiredPath.Point2 - desiredPath.Point1;
                    // Only the part of this ship's velocity along the path is used to predict
                    // collisions.
                    Vector2D reducedMyVel = wlv.VectorProjectOnto(pathDir);

                    Vector2D otherVel = other.Physics.PhysicsWrapper.LinearVelocity;

                    float time;
                    // Ships that never collide stay in the list, because a later change of path
                    // restarts the scan over them.
                    if (!Circle.FindCollisionTime(wc, reducedMyVel, adjusterCircle, otherVel, out time))
                    {
                        ++i;
                        continue;
                    }

                    Circle otherProjCircle = new Circle(adjusterCircle.Center + otherVel * time, adjusterCircle.Radius);
                    // Skipped when the collision lies in the past, when the ship is not moving
                    // toward the target, or when the other ship's predicted position misses the
                    // path.
                    if (time < 0 || wlv.Dot(pathDir) <= 0 || !otherProjCircle.IntersectsWith(desiredPath))
                    {
                        ++i;
                        continue;
                    }

                    // Range of headings blocked by the predicted circle. If no tangents are found,
                    // a half-circle facing the other ship is used instead.
                    Arc curArcFromOther = Arc.FromCircleTangents(wc, otherProjCircle) ?? Arc.CenteredOn(wc.DirectionTo(otherProjCircle.Center), Angle.OneEighty);
                    if (curBlockingAvoidArc == null)
                    {
                        curBlockingAvoidArc = curArcFromOther;
                    }
                    else
                    {
                        // Merges with the arcs already blocked so the detour clears every blocking
                        // ship found so far.
                        curBlockingAvoidArc = Arc.BoundArcs(curArcFromOther, curBlockingAvoidArc.Value);
                    }

                    // Candidate targets on both edges of the blocked arc, at the original
                    // distance; the one nearer the real target wins.
                    Vector2D nearPosition = wc + Vector2D.FromAngle(curBlockingAvoidArc.Value.NearEdge) * distToDesiredLoc;
                    Vector2D farPosition = wc + Vector2D.FromAngle(curBlockingAvoidArc.Value.FarEdge) * distToDesiredLoc;

                    if (nearPosition.DistanceSquaredTo(actualDesiredLoc) <= farPosition.DistanceSquaredTo(actualDesiredLoc))
                    {
                        desiredLoc = nearPosition;
                    }
                    else
                    {
                        desiredLoc = farPosition;
                    }

                    // The path has changed, so the scan restarts from the first remaining ship.
                    // Each restart removes one ship, so the loop ends.
                    ships.RemoveAt(i);
                    i = 0;

                    desiredPath = new Segment(wc, desiredLoc);
                }

                // Blends the target toward the escape point by the summed weight; a weight of 0
                // leaves it unchanged.
                desiredLoc = Vector2D.Lerp(desiredLoc, wc + avoidAdjust, weight);
                desiredPath = new Segment(wc, desiredLoc);
            }
        }

        /// <summary>
        /// Estimates deceleration due to damping with two fixed-point steps of time =
        /// dist/(vel-negDecel) and negDecel = vel·damping²·time. Example: dist 10, vel 5, damping
        /// 0.5 gives time 2 and negDecel 2.5, then time 4 and negDecel 5. Returns 0 when either
        /// value is zero or the ship moves away from the target.
        /// </summary>
        private static float ApproximateDampingDeceleration(float dist, float vel, float damping)
        {
            if (float.IsNaN(dist))
                throw new ArgumentException("Value cannot be NaN.", "dist");
            if (float.IsNaN(vel))
                throw new ArgumentException("Value cannot be NaN.", "vel");
            if (float.IsNaN(damping))
                throw new ArgumentException("Value cannot be NaN.", "damping");

            if (dist == 0 || vel == 0 || Math.Sign(dist) != Math.Sign(vel))
                return 0;

            float negDecel = 0;
            float dampSq = damping.Squared();

            for (int i = 0; i < 2; ++i)
            {
                float time = dist / (vel - negDecel);
                if (float.IsInfinity(time))
                    return 0;

                negDecel = vel * dampSq * time;
            }

            return negDecel;
        }

        /// <summary>
        /// Among the strongest thrust axes, picks the heading that aims one of them at the target
        /// and needs the least rotation. bestAngle starts at float.MaxValue, so the first candidate
        /// always wins; an empty list returns default(Direction).
        /// </summary>
        private Direction GetBestMovementDirection(Direction targetWorldDir)
        {
            Direction bestDir = default(Direction);
            Angle bestAngle = float.MaxValue;

            List<Angle> bestShipRelativeAccels = GetBestShipRelativeAccelerationDirections();
            for (int i = 0; i < bestShipRelativeAccels.Count; ++i)
            {
                Angle bestRAcc = bestShipRelativeAccels[i];

                Direction wrpRot2 = targetWorldDir + bestRAcc;
                float wrpDiff2 = Ship.Physics.Rotation.AngularDistanceTo(wrpRot2);

                if (wrpDiff2 < bestAngle)
                {
                    bestDir = wrpRot2;
                    bestAngle = wrpDiff2;
                }
            }

            return bestDir;
        }

        /// <summary>
        /// The list order follows the call order below, so for exact equals the earlier axis wins
        /// in GetBestMovementDirection.
        /// </summary>
        private List<Angle> GetBestShipRelativeAccelerationDirections()
        {
            ThrusterManager thrusterMan = Ship.Thrusters;

            float posXAccel = Math.Abs(thrusterMan.GetPositiveXAcceleration());
            float negXAccel = Math.Abs(thrusterMan.GetNegativeXAcceleration());
            float posYAccel = Math.Abs(thrusterMan.GetPositiveYAcceleration());
            float negYAccel = Math.Abs(thrusterMan.GetNegativeYAcceleration());

            List<Angle> possiblyBestAngles = new List<Angle>();

            float bestAccelSoFar = float.MinValue;
            UpdateBestMovementDirections(possiblyBestAngles, ref bestAccelSoFar, negYAccel, Angle.FromDegrees(90));
            UpdateBestMovementDirections(possiblyBestAngles, ref bestAccelSoFar, posYAccel, Angle.FromDegrees(270));
            UpdateBestMovementDirections(possiblyBestAngles, ref bestAccelSoFar, posXAccel, Angle.FromDegrees(0));
            UpdateBestMovementDirections(possiblyBestAngles, ref bestAccelSoFar, negXAccel, Angle.FromDegrees(180));
            return possiblyBestAngles;
        }

        /// <summary>
        /// A stronger value beyond the tolerance replaces the list; a value within the tolerance is
        /// appended without changing bestAccel. Example: with a best of 5, 5.005 is appended, while
        /// 5.02 clears the list.
        /// </summary>
        private static void UpdateBestMovementDirections(List<Angle> curBest, ref float bestAccel, float accel, Angle angle)
        {
            const float Tolerance = 0.01f;

            if (accel > bestAccel + Tolerance)
            {
                curBest.Clear();
                curBest.Add(angle);
                bestAccel = accel;
            }
            else if (Math.Abs(accel - bestAccel) <= Tolerance)
            {
                curBest.Add(angle);
            }
        }

        /// <summary>
        /// There is no matching remove, so widgets stay for the command's lifetime.
        /// </summary>
        protected void AddWidget(CommandWidget widget)
        {
            if (widget == null)
                throw new ArgumentNullException("widget");

            _widgets.Add(widget);
        }
    }
}
