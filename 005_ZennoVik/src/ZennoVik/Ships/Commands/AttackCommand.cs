/*
 * Directs a ship to attack one enemy ship by holding a chosen distance, bearing and facing around
 * it, and optionally by focusing fire on queued parts of that ship. When the command is built, it
 * scans candidate radii and facings and keeps the pair whose covering weapons have the highest
 * summed firepower rating. Each tick, SetThrusterActivations heads for a point on the attack
 * circle and then switches to a latched orbit mode once inside it, partly matching the enemy's
 * velocity. Mouse drags and the widgets edit a clone held in AdjustmentCommand, which replaces
 * this command when the button is released. Split events on the target ship retarget this command
 * or queue a copy of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Defenses;
using ZennoVik.Ships.Parts.Weapons;

namespace ZennoVik.Ships.Commands {
    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType(TypeName = "Attack")]
    internal class AttackCommand : Command {
        /// <summary>
        /// Radius kept by SetBestAttackRadiusAndRotation when no tested radius scores above zero,
        /// for example when the ship has no weapons.
        /// </summary>
        private const float DEFAULT_ATTACK_RADIUS = 100.0f;
        /// <summary>
        /// Number of evenly spaced facings tried per radius; with 4 these are 0, π/2, π and 3π/2.
        /// </summary>
        private const int ANGLES_TO_CHECK = 4;
        /// <summary>
        /// Step between radii in the scan from maximum weapon range down to the sum of both
        /// bounding radii.
        /// </summary>
        private const float RADII_CHECK_INCREMENT = 10.0f;

        /// <summary>
        /// Private setter; OnTargetShipSplit reassigns it when the original target breaks up and
        /// only the new piece matters.
        /// </summary>
        [Serial]
        public Ship Target { get; private set; }
        /// <summary>
        /// Distance from the target's world center to the destination point.
        /// </summary>
        [Serial]
        public float AttackRadius { get; set; }
        /// <summary>
        /// Bearing from the target to the destination; null means the bearing from the target
        /// toward the ship's current position, so the ship approaches from wherever it is.
        /// </summary>
        [Serial]
        public Direction? AttackAngle { get; set; }
        /// <summary>
        /// Ship-local direction that should end up pointing at the target; GetDestination turns it
        /// into a world rotation of π − AttackRotation + bearing. Null means no facing is demanded.
        /// </summary>
        [Serial]
        public Direction? AttackRotation { get; set; }

        // Never null
        public AttackCommandRules Rules {
            get { return Ship.Rules.Commands.Attack; }
        }

        /// <summary>
        /// Part of the first queued sub-command, or null when the queue is empty.
        /// </summary>
        public Part PartTarget {
            get { return _subCommandQueue.Count > 0 ? _subCommandQueue[0].Target : null; }
        }

        /// <summary>
        /// Optional in serialization, so data without this entry loads with an empty queue.
        /// </summary>
        [Serial(Alias = "SubCommandQueue", Optional = true)]
        private readonly List<TargetSubCommand> _subCommandQueue = new List<TargetSubCommand>();

        /// <summary>
        /// Clock time when radius or angle adjustment began; it drives the fade-in of the weapon
        /// coverage preview and is not serialized.
        /// </summary>
        private Time? _adjustingSince;
        /// <summary>
        /// Latched true once the ship first comes within AttackRadius of the target. It is passed
        /// by reference to the base thruster overload, which is therefore able to change it.
        /// </summary>
        [Serial]
        private bool _adjustingPosition = false;

        /// <summary>
        /// True only while a mouse press that began over the target ship is being tracked by
        /// InputImpl.
        /// </summary>
        private bool _handlingInput = false;

        /// <summary>
        /// Throws on a null target. It picks radius and facing using ideal weapon ranges, which
        /// means Ship must already be set by the base constructor. Clone also runs through here and
        /// then overwrites the result.
        /// </summary>
        public AttackCommand(Ship ship, Ship target)
            : base(ship) {
            if(target == null) {
                throw new ArgumentNullException("target");
            }

            Target = target;

            // Sets attack rotation & radius
            SetBestAttackRadiusAndRotation(true);
            AddWidgets();
        }

        /// <summary>
        /// Deserialization path; no search is run, so radius, angle and rotation come only from the
        /// reader.
        /// </summary>
        public AttackCommand(GenericSerialReader reader)
            : base(reader) {
            AddWidgets();
        }

        /// <summary>
        /// Stops being valid once the target no longer exists, is no longer an enemy, or is
        /// self-destructing.
        /// </summary>
        public override bool IsValid() {
            return Target.Exists && Target.IsEnemiesWith(Ship) && !Target.IsSelfDestructing;
        }

        /// <summary>
        /// While a drag preview exists, commands queued after this one chain from the preview's
        /// destination instead of the committed one.
        /// </summary>
        public override Vector2D GetNextCommandOrigin(Vector2D prevCommandOrigin) {
            if(AdjustmentCommand != null) {
                return AdjustmentCommand.GetNextCommandOrigin(prevCommandOrigin);
            }

            Vector2D destination;
            Direction? destinationRotation;
            GetDestination(prevCommandOrigin, out destination, out destinationRotation);
            return destination;
        }

        /// <summary>
        /// Right-click drag that repositions this command directly rather than through a clone.
        /// </summary>
        public override void RightClickAdjust(Vector2D worldMouseLoc, Vector2D screenMouseLoc, Vector2D originScreenMouseLoc) {
            // Only respond if we've moved the mouse far enough
            if(screenMouseLoc.DistanceSquaredTo(originScreenMouseLoc) < (Rules.RightClickAdjustPixelThreshold * GuiRoot.GlobalUIScale).Squared()) {
                return;
            }

            Vector2D targetLoc = Target.WorldCenter;
            float mouseDst = worldMouseLoc.DistanceTo(targetLoc);

            // Only respond if mouse doesn't touch opposing ship
            if(mouseDst <= Target.Parts.BoundingRadius) {
                return;
            }

            AttackRadius = mouseDst;
            AttackAngle = targetLoc.DirectionTo(worldMouseLoc);

            // Only the facing is searched again, using full rather than ideal range, because
            // radius and bearing were just fixed by the mouse.
            SetBestAttackRotation(false);

            // Only the first adjustment sets the time, so the fade-in is not restarted on every
            // mouse move.
            if(_adjustingSince == null) {
                _adjustingSince = App.Clock.Time;
            }
        }

        /// <summary>
        /// Chooses this tick's destination, facing and velocity target, then hands them to the base
        /// thruster logic.
        /// </summary>
        public override void SetThrusterActivations() {
            Vector2D destination;
            Direction? destinationRotation;

            Vector2D target = Target.WorldCenter;
            float targDst = Ship.WorldCenter.DistanceSquaredTo(target);

            // The orbit mode is latched here, so drifting back outside the radius does not switch
            // back to the approach path.
            if(!_adjustingPosition && targDst < AttackRadius.Squared()) {
                _adjustingPosition = true;
            }

            // If we're close to the destination, just try to somewhat-orbit the target indefinitely
            if(_adjustingPosition) {
                // Doesn't account for future target movement
                GetDestinationOrbitHack(out destination, out destinationRotation);
            }
            else {
                // Approach mode: the ship aims at the destination on the attack circle.
                GetDestination(Ship.WorldCenter, out destination, out destinationRotation);

                Circle attackRadCircle = new Circle(target, AttackRadius);
                Vector2D pos = Ship.WorldCenter;

                // If the straight path from the ship to the destination cuts the attack circle,
                // the ship aims instead at the chord endpoint nearest to it and drops the facing
                // requirement, so it stops at the circle's edge rather than crossing it.
                Segment? circFollowSeg = attackRadCircle.FindIntersection(new Segment(destination, pos));
                if(circFollowSeg != null) {
                    float p1Dist = pos.DistanceSquaredTo(circFollowSeg.Value.Point1);
                    float p2Dist = pos.DistanceSquaredTo(circFollowSeg.Value.Point2);
                    destination = (p1Dist <= p2Dist) ? circFollowSeg.Value.Point1 : circFollowSeg.Value.Point2;
                    destinationRotation = null;
                }
            }

            Vector2D destinationVel = Vector2D.Zero;

            // Vector from the ship toward the target. Projecting the enemy velocity on it gives
            // the radial component, and projecting on its perpendicular gives the tangential one.
            Vector2D exterior = Target.WorldCenter - Ship.WorldCenter;
            Vector2D enemyVelocity = Target.Physics.PhysicsWrapper.LinearVelocity;
            // The radial component is matched when the enemy is moving away (positive dot product)
            // or when the ship is farther than AttackRadius times DontMatchVelocityRadiusFactor.
            // It is converted into ship-local coordinates.
            if(enemyVelocity.Dot(exterior) > 0 || targDst > (AttackRadius * Rules.DontMatchVelocityRadiusFactor).Squared()) {
                destinationVel += Ship.TransformVectorFromWorld(enemyVelocity.VectorProjectOnto(exterior));
            }

            // Only worry about radial velocity if we're actually adjusting our angle

            if(AttackAngle != null) {
                // The tangential component is added only when a fixed bearing is set, so the ship
                // keeps pace sideways with a moving target.
                destinationVel += Ship.TransformVectorFromWorld(enemyVelocity.VectorProjectOnto(exterior.Perp()));
            }

            // The avoidance pass is told whether a fixed bearing is in use and which ship is the
            // target.
            AdjustDesiredLocForAvoidance(ref destination, AttackAngle != null, Target);

            SetThrusterActivations(destination, destinationRotation, ref _adjustingPosition, destinationVel, false);
        }

        // Returns effectiveness of the best angle
        public float SetBestAttackRotation(bool useIdealRange) {
            Vector2D shipCenter = Ship.Parts.LocalCenter;

            Direction? bestAttackRotation = null;
            float bestEstimatedFirepower = 0.0f;

            const int anglesToCheck = ANGLES_TO_CHECK;
            for(int i = 0; i < anglesToCheck; ++i) {
                // With 4 angles, i = 0..3 gives 0, π/2, π and 3π/2 radians.
                Direction testDir = (Direction)(i * 2.0f * (float) Math.PI / anglesToCheck);
                Vector2D testPoint = shipCenter + Vector2D.FromAngle(testDir) * AttackRadius;

                float estimatedFirepowerTowardsPoint = EstimateFirepowerTowards(testPoint, useIdealRange);
                if(estimatedFirepowerTowardsPoint > bestEstimatedFirepower) {
                    bestAttackRotation = testDir;
                    bestEstimatedFirepower = estimatedFirepowerTowardsPoint;
                }
            }

            AttackRotation = bestAttackRotation;

            return bestEstimatedFirepower;
        }

        // Returns effectiveness of the best angle & radius combination
        public float SetBestAttackRadiusAndRotation(bool useIdealRange) {
            float minRad = Ship.Parts.BoundingRadius + Target.Parts.BoundingRadius;
            float maxRad = GetMaxWeaponRange();

            const float inc = RADII_CHECK_INCREMENT;

            Direction? bestAttackRotation = null;
            float bestAttackRadius = DEFAULT_ATTACK_RADIUS;
            float bestEstimatedFirepower = 0.0f;

            for(float rad = maxRad; rad >= minRad; rad -= inc) {
                AttackRadius = rad;

                // SetBestAttackRotation overwrites AttackRotation as a side effect; the best value
                // is saved in a local and restored after the loop.
                float estimatedFirepower = SetBestAttackRotation(useIdealRange);
                if(estimatedFirepower > bestEstimatedFirepower) {
                    // A score above zero only happens when SetBestAttackRotation found a rotation,
                    // so Value is set here.
                    bestAttackRotation = AttackRotation.Value;
                    bestAttackRadius = rad;
                    bestEstimatedFirepower = estimatedFirepower;
                }
            }

            // The loop leaves AttackRadius at the last radius tried, so the best one must be
            // written back.
            AttackRadius = bestAttackRadius;
            AttackRotation = bestAttackRotation;

            return bestEstimatedFirepower;
        }

        public override bool AlreadySatisfiesContext(CommandContext context) {
            // Counts as already satisfied only for a ship context that names this same target.
            CommandContext.ShipContext shipContext = context as CommandContext.ShipContext;
            return shipContext != null && shipContext.Target == Target;
        }

        public override void OnAssigned() {
            // Must be paired with OnUnassigned, and OnTargetShipSplit moves the handler when
            // Target changes, so that exactly the current target is subscribed.
            Target.StructureContiguity.ShipSplit += OnTargetShipSplit;
        }

        public override void OnUnassigned() {
            Target.StructureContiguity.ShipSplit -= OnTargetShipSplit;
        }

        /// <summary>
        /// The constructor runs the full search, then the initializer replaces its result with this
        /// command's values. The list copy shares the same TargetSubCommand objects.
        /// _adjustingSince and _adjustingPosition start fresh.
        /// </summary>
        protected override Command CloneSubclass() {
            AttackCommand cloned = new AttackCommand(Ship, Target) {
                AttackRadius = AttackRadius,
                AttackAngle = AttackAngle,
                AttackRotation = AttackRotation
            };

            cloned._subCommandQueue.AddRange(_subCommandQueue);

            return cloned;
        }

        protected override void DrawUnderlayImpl(Vector2D origin, Vector2D worldMouseLoc, float cameraScale, float pixelToWorldScale, bool isPending) {
            Vector2D destination;
            Direction? destinationRotation;
            GetDestination(origin, out destination, out destinationRotation);
            // Falls back to the ship's current rotation when no facing is demanded.
            Direction renderedRotation = destinationRotation ?? Ship.Rotation;

            Time timeSincePlayerGave = App.Clock.Time - PlayerTimeGiven;

            float distance = origin.DistanceTo(destination);
            Angle rotationDelta = Ship.Rotation.AngularDistanceTo(renderedRotation);
            // Line and ghost opacity is the larger of two normalized factors, distance and
            // rotation change, so the preview shows if either the move or the turn is large.
            float rangeZoomFactor = Mathx.InverseLerp(Rules.FadeMinDistance, Rules.FadeMaxDistance, distance);
            float rotationZoomFactor = Mathx.InverseLerp(Rules.FadeMinAngle, Rules.FadeMaxAngle, rotationDelta);

            float zoomFactor = Math.Max(rangeZoomFactor, rotationZoomFactor);
            Color lineColor = new Color(1, 1, 1, zoomFactor);

            {
                // If the command just got issued, we fade some stuff in

                if(timeSincePlayerGave >= 0) {
                    float t = Mathx.InverseLerp(0, Rules.CircleDuration, timeSincePlayerGave);
                    Color circleColor = Color.Lerp(Color.TransparentWhite, Color.White, t);

                    float circRadFactor = Mathx.Lerp(Rules.CircleShrinkFromFactor, 1.0f, t);
                    float circleRad = (Target.Parts.BoundingRadius + 1) * circRadFactor;
                    float circleThk = Rules.Circle.Thickness;

                    // Rules objects are shared, so the thickness is scaled by the camera for this
                    // draw and then restored; leaving it scaled would compound on every frame.
                    Rules.Circle.InnerRadius = circleRad;
                    Rules.Circle.Thickness *= cameraScale;
                    Rules.Circle.Draw(App.Graphics, Target.WorldCenter, circleColor);
                    Rules.Circle.Thickness = circleThk;
                }
            }

            Rules.MovePathLine.Draw(origin, destination, lineColor);
            Rules.TargetPathLine.Draw(destination, Target.WorldCenter, Color.White);

            {
                // Draw attack radius circle
                float radius = destination.DistanceTo(Target.WorldCenter);
                float thickness = Rules.RadiusCircle.Thickness;
                Rules.RadiusCircle.InnerRadius = radius;
                Rules.RadiusCircle.Thickness *= cameraScale;
                Rules.RadiusCircle.Draw(App.Graphics, Target.WorldCenter, Color.White);
                Rules.RadiusCircle.Thickness = thickness;
            }

            {
                // The ghost blinks between GhostColor and GhostBlinkColor BlinkCount times, with
                // half of BlinkInterval on and half off, then is scaled by the line fade.
                float rate = Rules.BlinkInterval / 2.0f;
                Color ghostColor = lineColor * Color.Lerp(Rules.GhostColor, Rules.GhostBlinkColor,
                    Mathx.Blink(timeSincePlayerGave, rate, rate, Rules.BlinkCount));

                Ship.Renderer.DrawShipGhost(destination, renderedRotation, ghostColor);
            }

            // Coverage preview, shown only for a pending command that is being adjusted.
            if(isPending && _adjustingSince != null) {
                // We can just transform the destination-relative to a repositioned ship to get this

                Vector2D delta = Target.WorldCenter - destination;
                // Target position expressed in the ship's local frame as it would be at the
                // destination: the offset from the destination is unrotated by the ghost's
                // rotation and shifted by the parts' local center.
                Vector2D parentFucksUpThere = delta.Rotate(-renderedRotation) + Ship.Parts.LocalCenter;
                Circle targetCircle = new Circle(parentFucksUpThere, Target.Parts.BoundingRadius);

                float adjustT = Mathx.InverseLerp(_adjustingSince.Value, _adjustingSince.Value + Rules.WeaponCoverageFadeInDuration, App.Clock.Time);
                Color adjustColor = new Color(1.0f, 1.0f, 1.0f, adjustT);

                // Shield arcs are drawn in local space, so the transform places the ship's
                // bounding-circle center at the destination with the ghost's rotation.
                using(App.Graphics.PushTransform(Matrix.Translation(destination) * Matrix.RotationZ(renderedRotation) *
                        Matrix.Translation(-Ship.Parts.BoundingCircle.Value.Center))) {
                    foreach(ArcShield arcShield in Ship.Shields) {
                        arcShield.DrawCoverageArc(adjustColor);
                    }
                }

                foreach(Weapon weapon in Ship.Weapons) {
                    // Weapons that would cover the target circle from the destination pose draw in
                    // white; the rest are tinted by WeaponOutOfCoverageColorFactor. All are faded
                    // by the adjustment fade-in.
                    Color color = weapon.IsInCoverage(targetCircle, true, false) ? Color.White : Rules.WeaponOutOfCoverageColorFactor;
                    weapon.DrawCoverageArea(destination, renderedRotation, color * adjustColor);
                }
            }
        }

        protected override void DrawOverlayImpl(Vector2D origin, Vector2D worldMouseLoc, float cameraScale, float pixelToWorldScale, bool isPending) {

            // Draw subcommands
            IEnumerable<Vector2D> nextSubOrigins = null;

            // Chains sub-command lines. The first valid one draws from every operational weapon
            // aimed at its part, and each later one draws from the previous part's center. Invalid
            // entries are skipped without breaking the chain.
            foreach(TargetSubCommand subCommand in _subCommandQueue) {
                if(!subCommand.IsValid(this)) {
                    continue;
                }

                if(nextSubOrigins == null) {
                    nextSubOrigins = subCommand.GetOriginsOnShip(Ship);
                }

                subCommand.DrawOverlay(this, nextSubOrigins, cameraScale);
                nextSubOrigins = Enumerable.Repeat(subCommand.NextCommandOrigin, 1);
            }

            // The hover reticle is suppressed in focus mode, while the command is pending, and
            // until the issue circle animation has finished.
            if(Inputs.FocusMode || isPending || App.Clock.Time <= PlayerTimeGiven + Rules.CircleDuration) {
                return;
            }

            // Draw a reticle over a part of the enemy ship if we're hovering over one

            Part partUnderMouse = Target.Parts.GetPartUnderWorldPoint(worldMouseLoc, PartRectType.Selection);
            if(partUnderMouse == null) {
                return;
            }

            Rect partSelRect = Rect.CenteredOn(
                partUnderMouse.WorldSelectionCenter, partUnderMouse.SelectionSize);
            Rules.TargetSubCommand.TentativeTargetNineSlice.Draw(partSelRect, partUnderMouse.Ship.Rotation, Color.White);

            partUnderMouse.Game.Gui.DrawHealthBarFor(partUnderMouse);
        }

        /// <summary>
        /// Returns true while a press that began over the target ship is being tracked, so the
        /// caller can treat the input as consumed.
        /// </summary>
        protected override bool InputImpl(Vector2D origin, Vector2D worldMouseLoc, float cameraScale,
                float pixelToWorldScale, bool appendMode, ref Command replacementCommand) {

            // Show tooltip for targetted part under cursor
            Part hoveredPart = Target.Parts.GetPartUnderWorldPoint(worldMouseLoc, PartRectType.Selection);
            // Same suppression rule as the overlay reticle, so the tooltip and reticle appear
            // together.
            if(hoveredPart != null && !Inputs.FocusMode && App.Clock.Time > PlayerTimeGiven + Rules.CircleDuration) {
                Ship.Game.Gui.GameObjectForToolTip = hoveredPart;
            }

            // Detect left mouse drag, and then past some threshold, it's an AttackCommand
            if(Inputs.IssueCommand.WasPressed && !Inputs.FocusMode) {
                // Initiate radius/angle "targetting", only if press is on ship we're controlling
                _handlingInput = Ship.Game.PlayerInput.GetShipUnderCursor(null) == Target;
            }
            else if(_handlingInput && Inputs.IssueCommand && !Inputs.FocusMode) {
                Vector2D attackVector = worldMouseLoc - Target.WorldCenter;

                // Start "targetting" a new radius/angle, only if we're not doing so already and we've moved outside of the ship
                if(AdjustmentCommand == null && attackVector.MagnitudeSquared > Target.Parts.BoundingRadius.Squared()) {
                    AdjustmentCommand = Clone();
                }

                if(AdjustmentCommand != null) {
                    AttackCommand attackRadius = (AttackCommand) AdjustmentCommand;
                    // The mouse offset from the target center becomes the clone's radius and
                    // bearing; this command is left unchanged until release.
                    attackRadius.AttackRadius = attackVector.Magnitude;
                    attackRadius.AttackAngle = attackVector.Direction;

                    // Track adjustment time to fade in weapon coverage
                    if(attackRadius._adjustingSince == null) {
                        attackRadius._adjustingSince = App.Clock.Time;
                    }
                }
            }
            else if(_handlingInput && Inputs.IssueCommand.WasReleased && !Inputs.FocusMode) {
                // "Target" the radius/angle, transforming into a command (or just adding a target to the queue if we right-click over a part)
                if(AdjustmentCommand != null) {
                    // On release, the preview replaces this command through the out parameter. If
                    // no drag happened, a click on a part queues it as a sub-target, replacing the
                    // queue unless appendMode is set.
                    replacementCommand = AdjustmentCommand;
                    AdjustmentCommand = null;
                }
                else if(hoveredPart != null) {
                    if(!appendMode) {
                        _subCommandQueue.Clear();
                    }
                    _subCommandQueue.Add(new TargetSubCommand(hoveredPart));
                    App.Audio.Play(Rules.TargetSubCommand.IssueSound, AudioGroups.Interface, false);
                }
            }
            else {
                // Any other input state drops the preview and stops tracking.
                AdjustmentCommand = null;
                _handlingInput = false;
            }

            return _handlingInput;
        }

        protected override void UpdateImpl() {
            // Remove commands that are invalid or are satisfied
            _subCommandQueue.RemoveAll(sc => !sc.IsValid(this) ||
                (sc != _subCommandQueue[_subCommandQueue.Count - 1] && sc.IsSatisfied(this)));
        }

        private void AddWidgets() {
            // One mover handle plus four rotator handles at the ship's up, right, left and down.
            AddWidget(new MoverWidget(Rules.MoverWidget, this));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Up));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Right));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Left));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Down));
        }

        /// <summary>
        /// Puts the destination AttackRadius from the target along the bearing. For example, with
        /// the target at (0,0), no AttackAngle, the ship at (200,0) and a radius of 100, the
        /// destination is (100,0). The rotation is π − AttackRotation + bearing, or null.
        /// </summary>
        private void GetDestination(Vector2D fromShipCenter, out Vector2D loc, out Direction? rot) {
            Vector2D target = Target.WorldCenter;

            Direction radialAngle = AttackAngle ?? target.DirectionTo(fromShipCenter);
            loc = target + Vector2D.FromAngle(radialAngle) * AttackRadius;

            if(AttackRotation != null) {
                rot = -(float) AttackRotation.Value + radialAngle + (float) Math.PI;
            }
            else {
                rot = null;
            }
        }

        // Returns angle to go *into*, otherwise target center
        private Direction GetAttackAngle() {
            // Same bearing rule as GetDestination, but always measured from the ship's current
            // center.
            return AttackAngle ?? Target.WorldCenter.DirectionTo(Ship.WorldCenter);
        }

        /// <summary>
        /// Orbit-mode destination built from the ship's position. It moves toward the target by the
        /// distance minus AttackRadius, which is negative and so backs off when inside. It moves
        /// sideways by the arc length AttackRadius × angle from the current bearing to AttackAngle.
        /// For example, 120 units out with radius 100 and no AttackAngle gives a point 20 units
        /// closer to the target.
        /// </summary>
        private void GetDestinationOrbitHack(out Vector2D loc, out Direction? rot) {
            Vector2D target = Target.WorldCenter;
            Direction basicTargDir = target.DirectionTo(Ship.WorldCenter);
            Direction destDir = AttackAngle ?? basicTargDir;
            Angle deltaAngle = basicTargDir.AngleTo(destDir);

            float hyp = target.DistanceTo(Ship.WorldCenter);
            float opp = AttackRadius * deltaAngle;
            float adj = hyp - AttackRadius;

            Vector2D targetDir = (target - Ship.WorldCenter).Normalize();
            Vector2D targetPerp = targetDir.Perp();
            loc = Ship.WorldCenter + targetDir * adj - targetPerp * opp;

            if(AttackRotation != null) {
                // Facing uses the current bearing rather than the desired one, so the demanded
                // side keeps pointing at the target while circling.
                rot = -(float) AttackRotation.Value + basicTargDir + (float) Math.PI;
            }
            else {
                rot = null;
            }
        }

        /// <summary>
        /// Sums AIFirepowerRating over every weapon whose coverage includes the ship-local test
        /// point; useIdealRange is passed on to the coverage check.
        /// </summary>
        private float EstimateFirepowerTowards(Vector2D testPoint, bool useIdealRange) {
            float total = 0.0f;

            foreach(Weapon weapon in Ship.Weapons) {
                bool inCoverage = weapon.IsInCoverage(testPoint, true, useIdealRange);
                if(inCoverage) {
                    total += weapon.Rules.AIFirepowerRating;
                }
            }

            return total;
        }

        private float GetMaxWeaponRange() {
            // Stays float.MinValue when the ship has no weapons, which makes the radius scan run
            // zero times.
            float maxWeaponRange = float.MinValue;
            foreach(Weapon weapon in Ship.Weapons) {
                float rangeToUse = weapon.Rules.Range;

                maxWeaponRange = Math.Max(maxWeaponRange, rangeToUse);
            }
            return maxWeaponRange;
        }

        private void OnTargetShipSplit(Ship oldShip, Ship newShip) {
            // If both pieces matter, this command keeps the old ship and a copy aimed at the new
            // piece is queued right after it. If only the new piece matters, this command moves
            // its target and its split subscription to it. If neither matters, nothing changes.
            if(oldShip.IsSignificant) {
                if(newShip.IsSignificant) {
                    // Add new attack on new target after for the new ship
                    AttackCommand attackCommand = (AttackCommand) Clone();
                    attackCommand.Target = newShip;
                    Ship.Commands.InsertCommandAfter(attackCommand, this);
                }
            }
            else if(newShip.IsSignificant) {
                Target.StructureContiguity.ShipSplit -= OnTargetShipSplit;
                Target = newShip;
                Target.StructureContiguity.ShipSplit += OnTargetShipSplit;
            }
        }

        protected override BaseCommandRules GetCommandRules() {
            return Rules;
        }

        [ReflectiveSerializable(Explicit = true)]
        private class TargetSubCommand : IGenericSerializable {
            /// <summary>
            /// Issue time used for the fade-in animation; loaded sub-commands get Time.MinValue
            /// instead of the current clock.
            /// </summary>
            private readonly Time _playerTimeGiven;

            [Serial]
            public Part Target { get; private set; }

            public Vector2D NextCommandOrigin {
                get { return Target.WorldCenter; }
            }

            public TargetSubCommand(Part target) {
                if(target == null) {
                    throw new ArgumentNullException("target");
                }

                Target = target;
                _playerTimeGiven = App.Clock.Time;
            }

            public TargetSubCommand(GenericSerialReader reader) {
                if(reader == null) {
                    throw new ArgumentNullException("reader");
                }

                reader.ReflectiveRead(this);
                _playerTimeGiven = Time.MinValue;
            }

            public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker) {
                writer.ReflectiveWrite(this);
            }

            public bool IsValid(AttackCommand parentCommand) {
                // Valid while the part still belongs to the parent's current target and is not
                // destroyed; after a split, parts on the other piece become invalid.
                return Target.Ship == parentCommand.Target && !Target.IsDestroyed;
            }

            public bool IsSatisfied(AttackCommand parentCommand) {
                // Satisfied when the part's health is exactly zero.
                return Target.Health == 0;
            }

            public void DrawOverlay(AttackCommand parentCommand, IEnumerable<Vector2D> origins, float cameraScale) {
                TargetSubCommandRules rules = parentCommand.Rules.TargetSubCommand;

                Vector2D targetPos = Target.WorldSelectionCenter;

                // Don't render the command line except if you were the one who gave the IssueCommand input
                if(parentCommand == parentCommand.Ship.Commands.CurrentCommand) {
                    App.Graphics.SetToMaterial(null);
                    foreach(Vector2D from in origins) {
                        rules.TargetLine.Draw(from, targetPos, Color.White, 0.0f, cameraScale);
                    }
                }

                Time timeSincePlayerGave = App.Clock.Time - _playerTimeGiven;
                float blinkDuration = rules.TargetNineSliceShrinkDuration;
                if(timeSincePlayerGave >= 0) {
                    float t = Mathx.InverseLerp(0, blinkDuration, timeSincePlayerGave);
                    Color color = Color.Lerp(Color.TransparentWhite, Color.White, t);

                    // The target frame starts TargetNineSliceShrinkFromInflate larger on each side
                    // and shrinks to the part's selection size while fading in over
                    // TargetNineSliceShrinkDuration.
                    float inflateHalf = Mathx.Lerp(rules.TargetNineSliceShrinkFromInflate, 0.0f, t);
                    Vector2D size = Target.SelectionSize + new Vector2D(inflateHalf, inflateHalf) * 2.0f;
                    Rect rect = Rect.CenteredOn(targetPos, size);

                    rules.TargetNineSlice.Draw(rect, Target.Ship.Rotation, color);
                }

                // Draw the reticle over the target
                App.Graphics.SetToMaterial(rules.ReticleSprite);
                Rect reticleRect = Rect.CenteredOn(targetPos, rules.ReticleSprite.Size);
                Quad reticleQuad = new Quad(reticleRect, rules.ReticleSprite);
                reticleQuad.SetColor(rules.ReticleSprite.VertexColor);
                App.Graphics.Draw(ref reticleQuad);
            }

            /// <summary>
            /// Lazily yields the world positions of operational weapons currently aimed at this
            /// part; the sequence is evaluated again each time it is enumerated.
            /// </summary>
            public IEnumerable<Vector2D> GetOriginsOnShip(Ship ship) {
                foreach(Weapon weapon in ship.Weapons) {
                    if(weapon.IsOperational && weapon.IsTargetting(Target)) {
                        yield return ship.TransformPointToWorld(weapon.Location);
                    }
                }
            }
        }

        private class MoverWidget : CommandWidget {
            private readonly AttackCommand _command;
            /// <summary>
            /// Null until a drag moves far enough to pick a mode; true means the drag changes
            /// radius and false means it changes bearing.
            /// </summary>
            private bool? _adjustingRadiusVsAngle;

            public MoverWidget(CommandWidgetRules rules, AttackCommand command)
                : base(rules, command) {
                if(command == null) {
                    throw new ArgumentNullException("command");
                }

                _command = command;
            }

            protected override Vector2D GetWorldLocation(Vector2D origin) {
                // Follows the preview clone while one exists, so the handle moves with the drag.
                AttackCommand command = (AttackCommand) _command.AdjustmentCommand ?? _command;
                Vector2D pos;
                Direction? rot;
                command.GetDestination(origin, out pos, out rot);
                return pos;
            }

            protected override Direction GetWorldRotation(Vector2D origin) {
                AttackCommand command = (AttackCommand) _command.AdjustmentCommand ?? _command;
                Vector2D pos;
                Direction? rot;
                command.GetDestination(origin, out pos, out rot);

                // Points from the destination toward the target's center.
                return pos.DirectionTo(command.Target.WorldCenter);
            }

            protected override void OnStartDragging(Vector2D origin, Vector2D worldMouseLoc) {
                _adjustingRadiusVsAngle = null;
            }

            protected override void OnDragging(Vector2D origin, Vector2D startWorldMouseLoc, Vector2D curWorldMouseLoc) {
                // Edits the preview clone only; the original's values are used as the baseline and
                // for the axis that is not being changed.
                AttackCommand attackCommand = (AttackCommand) _command.AdjustmentCommand;

                Vector2D attackVec = curWorldMouseLoc - _command.Target.WorldCenter;
                float newRadius = attackVec.Magnitude;
                Direction newAngle = attackVec.Direction;

                // Try to determine whether the user is adjusting the angle or radius, knowing that switching
                // between them in a single drag would be really annoying
                float deltaRad = Math.Abs(attackVec.Magnitude - _command.AttackRadius);
                // The bearing change is converted to an arc length at the current radius so it can
                // be compared with the radial change in the same world units.
                float deltaArcLength = (float) newAngle.AngularDistanceTo(_command.GetAttackAngle()) * _command.AttackRadius;
                const float checkMin = 3.0f;
                if(_adjustingRadiusVsAngle == null) {
                    // The mode is chosen once per drag, after either change exceeds 3 units. For
                    // example, a radius of 100 with 5 units outward and an arc of 1 locks radius
                    // mode.
                    if(deltaRad > checkMin || deltaArcLength > checkMin) {
                        _adjustingRadiusVsAngle = (deltaRad > deltaArcLength);
                    }
                }

                if(_adjustingRadiusVsAngle != null) {
                    if(_adjustingRadiusVsAngle.Value) {
                        attackCommand.AttackRadius = newRadius;
                        attackCommand.AttackAngle = _command.AttackAngle;
                    }
                    else {
                        attackCommand.AttackAngle = newAngle;
                        attackCommand.AttackRadius = _command.AttackRadius;
                    }
                }

                // Track adjustment time to fade in weapon coverage
                if(attackCommand._adjustingSince == null) {
                    attackCommand._adjustingSince = App.Clock.Time;
                }
            }

            protected override void OnRightClick(Vector2D origin, Vector2D worldMouseLoc, out bool delete) {
                // Right-clicking the mover handle always asks for the command to be deleted.
                delete = true;
            }
        }

        private class RotatorWidget : CommandWidget {
            private readonly AttackCommand _command;
            private readonly Direction _shipRelativeDir;

            public RotatorWidget(CommandWidgetRules rules, AttackCommand command, Direction shipRelativeDir)
                : base(rules, command) {
                if(command == null) {
                    throw new ArgumentNullException("command");
                }

                _command = command;
                _shipRelativeDir = shipRelativeDir;
            }

            protected override Vector2D GetWorldLocation(Vector2D origin) {
                AttackCommand command = (AttackCommand) _command.AdjustmentCommand ?? _command;
                Vector2D cmdPos;
                Direction? cmdRot;
                command.GetDestination(origin, out cmdPos, out cmdRot);

                // Each rotator sits just outside the ship's bounding radius, in its own
                // ship-relative direction from the destination.
                float offsetHyp = command.Ship.Parts.BoundingRadius + 1.0f;
                Vector2D offset = new Vector2D(offsetHyp, 0).Rotate(GetWorldRotation(origin));
                return cmdPos + offset;
            }

            protected override Direction GetWorldRotation(Vector2D origin) {
                AttackCommand command = (AttackCommand) _command.AdjustmentCommand ?? _command;
                Vector2D cmdPos;
                Direction? cmdRot;
                command.GetDestination(origin, out cmdPos, out cmdRot);

                // Adds the handle's ship-relative direction to the demanded facing, or to the
                // ship's current rotation when none is demanded.
                return _shipRelativeDir + (cmdRot ?? command.Ship.Rotation);
            }

            protected override void OnDragging(Vector2D origin, Vector2D startWorldMouseLoc, Vector2D curWorldMouseLoc) {
                Vector2D cmdPos;
                Direction? cmdRot;
                _command.GetDestination(origin, out cmdPos, out cmdRot);

                Vector2D localVec = curWorldMouseLoc - cmdPos;

                // The mouse direction minus the handle's ship-relative direction is the world
                // rotation that would put this handle under the mouse.
                Direction relativeDir = localVec.Direction - _shipRelativeDir;

                Vector2D targetPos = _command.Target.WorldCenter;
                Direction targetDir = _command.AttackAngle ?? targetPos.DirectionTo(_command.Ship.WorldCenter);

                // Increase rotation so the relative angle (which doesn't change) is along the proper ray
                // from the ship relative to the target

                AttackCommand attackCommand = (AttackCommand) _command.AdjustmentCommand;
                // Inverts GetDestination's rotation formula: AttackRotation = π − rotation +
                // bearing, so the resulting destination rotation equals relativeDir.
                attackCommand.AttackRotation = -(float) relativeDir + targetDir + (float) Math.PI;

                // Track adjustment time to fade in weapon coverage
                if(attackCommand._adjustingSince == null) {
                    attackCommand._adjustingSince = App.Clock.Time;
                }
            }
        }
    }
}
