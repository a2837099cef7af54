/*
 * Describes a ship order to move to a world location and optionally turn to a rotation. The
 * command drives thrusters toward Location and counts as done once the ship center is within the
 * rules' satisfied distance. It draws a fading path, a pulse circle and a blinking ghost at the
 * target. It offers on-screen widgets that write their drags into the AdjustmentCommand copy. A
 * static helper pushes apart the targets of several move commands so the ships' scaled bounding
 * circles don't overlap.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Messaging;
using Halfling.Physics;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoVik.Ships.Commands
{
    /// <summary>
    /// Only members marked [Serial] are part of the serialized form, which is why OriginalLocation
    /// is left out while Location and Rotation are written.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    class MoveCommand : Command
    {
        /// <summary>
        /// Passed by ref into the thruster helper on each update, so that helper can change this
        /// state between frames; it is serialized with the command.
        /// </summary>
        [Serial] bool _adjustingPosition;

        /// <summary>
        /// The world position that the ship should move to.
        /// </summary>
        [Serial] public Vector2D Location { get; set; }

        /// <summary>
        /// Location before it's been modified by adjustments and conflicts.
        /// </summary>
        public Vector2D OriginalLocation { get; set; }

        /// <summary>
        /// The world rotation that the ship should face, or null if it should
        /// only translate. 
        /// </summary>
        [Serial] public Direction? Rotation { get; set; }

        /// <summary>
        /// Looked up through the ship on each access rather than cached, so it follows whatever
        /// rules the ship currently holds.
        /// </summary>
        public MoveCommandRules Rules { get { return Ship.Rules.Commands.Move; } }

        public MoveCommand(
            Ship ship, 
            Vector2D location, 
            Direction? rotation, 
            bool adjustingPosition = false)
            : base(ship) 
        {
            Location = location;
            // Unlike Location it has no [Serial] attribute and is only assigned here, so later
            // separation or part-change shifts to Location leave this value untouched.
            OriginalLocation = location;
            Rotation = rotation;
            _adjustingPosition = adjustingPosition;
            // Both constructors add the widgets, so a command read from a stream gets the same
            // mover and rotators as a new one.
            AddWidgets();
        }

        public MoveCommand(GenericSerialReader reader)
            : base(reader) 
        {
            AddWidgets();
        }

        /// <inheritdoc/>
        public override bool IsSatisfied() 
        {
            // Comparing squared values avoids a square root; a SatisfiedDistance of 2 gives 4, so
            // a ship center 1.5 units away (2.25 squared) counts as arrived.
            float satisfiedSquared = Rules.SatisfiedDistance * Rules.SatisfiedDistance;

            return (Ship.Center.DistanceSquaredTo(Location)) <= satisfiedSquared;
        }

        /// <inheritdoc/>
        public override Vector2D GetNextCommandOrigin(Vector2D prevCommandOrigin)
        {
            // A following command in the queue starts from this command's target, using the edited
            // copy's location while one exists.
            return AdjustmentCommand != null ? ((MoveCommand)AdjustmentCommand).Location : Location;
        }

        /// <inheritdoc/>
        public override void RightClickAdjust(Vector2D worldMouseLoc) 
        {
            float shipRadius = Ship.Parts.BoundingRadius;

            // Don't change rotation if user is right-clicking too close to the
            // move commands target location. 

            if (worldMouseLoc.DistanceSquaredTo(OriginalLocation)
                > shipRadius * shipRadius)
            {
                // The result is relative to the ship's forward direction, so the ship's nose ends
                // up pointing from the target toward the clicked point; OriginalLocation is the
                // pivot so separation shifts don't move it.
                Rotation = (OriginalLocation.DirectionTo(worldMouseLoc)) - (Angle)Ship.ForwardDirection;
            }
        }

        /// <inheritdoc/>
        public override void SetThrusterActivations() {
            // No velocity target is passed (default vector), so the ship aims to arrive at
            // Location.
            SetThrusterActivations(Location, Rotation, ref _adjustingPosition, default(Vector2D));
        }

        /// <inheritdoc/>
        public override void OnShipPartsChanged(Vector2D centerAdjust)
        {
            // Shifts the target by the same offset the ship center moved when its parts changed.
            Location += centerAdjust;
        }

        /// <summary>
        /// Given multiple MoveCommands, adjust their locations so that each
        /// ship's bounding circle is inscribed in the outer circle.
        /// </summary>
        public static void SeparateMoveCommands(
            IEnumerable<MoveCommand> moveCommands, 
            Vector2D center)
        {
            if (moveCommands == null) throw new ArgumentNullException("moveCommands");
            
            // Copied into a list because each iteration re-sorts it in place.
            var commands = new List<MoveCommand>(moveCommands);
            const int loopIterations = 2;

            // Two passes per extra command: 3 commands give 4 passes, a single command gives 0 and
            // an empty sequence gives -2, so the loop does not run.
            int n = (commands.Count-1) * loopIterations;
            for (int i = 0; i < n; ++i)
            {
                SeparateMoveCommandsIteration(commands, center);
            }
        }

        /// <inheritdoc/>
        protected override Command CloneSubclass() 
        {
            // Builds a fresh command from the current Location and Rotation, so OriginalLocation
            // in the clone starts equal to the current Location.
            return new MoveCommand(Ship, Location, Rotation);
        }

        /// <inheritdoc/>
        protected override void DrawUnadjustedUnderlay(
            Vector2D origin, 
            bool isPending, 
            float cameraScale,
            int localMessengerID) 
        {
            // Only the player who issued the command sees the timed effects; for others
            // Time.MaxValue keeps the pulse circle from being drawn.
            var sincePending = (GivenBy == localMessengerID) ? App.Clock.Time - PlayerTimeGiven : Time.MaxValue;
            float distance = origin.DistanceTo(Location);
            var rotationDelta = Ship.Rotation.AngularDistanceTo(Rotation ?? Ship.Rotation);
            float distFade = Mathx.InverseLerp(Rules.FadeMinDistance, Rules.FadeMaxDistance, distance);
            float rotationFade = Mathx.InverseLerp(
                (float)Rules.FadeMinAngle, 
                (float)Rules.FadeMaxAngle, 
                (float)rotationDelta);

            // Taking the larger fade keeps the path and ghost visible when the target is either
            // far away or needs a large turn.
            float alpha = Math.Max(distFade, rotationFade);
            var color = new Color(1, 1, 1, alpha);

            // Show circle when command is issued.
            float circleDuration = (float)Rules.CircleDuration;
            if (sincePending >= 0 && sincePending <= circleDuration)
            {
                // Progress from 0 to 1 over the circle duration drives both the fade to
                // transparent and the growth from 1 to CircleGrowFactor times the padded ship
                // radius.
                float substep = Mathx.InverseLerp(0, circleDuration, (float)sincePending);
                Color circleColor = Color.Lerp(Color.White, Color.TransparentWhite, substep);
                float circleScale = Mathx.Lerp(1, Rules.CircleGrowFactor, substep);
                float circleRadius = (Ship.Parts.BoundingRadius + 1) * circleScale;
                ISprite circleSprite = Rules.CircleSprite;
                Ship.Renderer.DrawShipCircle(circleSprite, Location, circleColor, circleRadius, cameraScale);
            }

            // Show path line from current ship location.
            Rules.PathLine.Draw(origin, Location, color, 0,  1);

            // Draw a blinking silhouette at the target position+orientation.
            var ghostRot = (Rotation != null) ? (Direction)Rotation : Ship.Rotation;
            // Half the interval is used for both the on and off spans, so one full blink lasts
            // BlinkInterval.
            float blinkInterval = Rules.BlinkInterval / 2.0f;
            float blink = Mathx.Blink((float)sincePending, blinkInterval, blinkInterval, Rules.BlinkCount);

            Color ghostColor = color * Color.Lerp(Rules.GhostColor, Rules.GhostBlinkColor, blink);
            Ship.Renderer.DrawShipGhost(Location, ghostRot, ghostColor);
        }

        void AddWidgets() {
            // One mover and four rotators, with the rotators offset a quarter turn apart around
            // the ship.
            AddWidget(new MoverWidget(Rules.MoverWidget, this));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Up));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Right));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Left));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Down));
        }

        static void SeparateMoveCommandsIteration(
            List<MoveCommand> moveCommands,
            Vector2D center)
        {
            // Order by distance to center. Try bigger ships first. 
            moveCommands.Sort((mc1, mc2) => {
                // Commands closer to the center sort first; equal distances are ordered by
                // bounding radius.
                int result = (mc1.Location.DistanceSquaredTo(center))
                    .CompareTo(mc2.Location.DistanceSquaredTo(center));
                if (result != 0) {
                    return result;
                } else {
                    return mc1.Ship.Parts.BoundingRadius.CompareTo(mc2.Ship.Parts.BoundingRadius);
                }
            });
            

            for (int i = 0; i < moveCommands.Count-1; ++i)
            {
                for (int k = i+1; k < moveCommands.Count; ++k)
                {
                    MoveCommand mc = moveCommands[i],
                                mc2 = moveCommands[k];

                    // Radii are scaled by the per-command RadiusFactor, so separation can leave
                    // more or less room than the bare bounding circles.
                    float r1 = mc.Ship.Parts.BoundingRadius * mc.Rules.RadiusFactor,
                          r2 = mc2.Ship.Parts.BoundingRadius * mc2.Rules.RadiusFactor;
                    float sumOfRadii = r1 + r2;

                    Vector2D dir12 = mc2.Location - mc.Location;
                    float dist12 = dir12.MagnitudeSquared;

                    if (dist12 < sumOfRadii*sumOfRadii)
                    {
                        // When both targets coincide there is no direction between them, so the
                        // ships' current positions decide which way to push.
                        var direction = (mc.Location == mc2.Location) ?
                            (mc2.Ship.Location - mc.Ship.Location).Normalize() :
                            (dir12).Normalize();

                        // Only the earlier command in sort order, the one nearer the center, is
                        // moved, by the overlap: radii 10 and 5 with targets 6 apart move it 9
                        // units away from the other, leaving them 15 apart.
                        var dist = sumOfRadii - dir12.Magnitude;

                        mc.Location -= direction * dist;
                    }
                }
            }
        }

        class MoverWidget : CommandWidget
        {
            readonly MoveCommand _command;

            public MoverWidget(CommandWidgetRules rules, MoveCommand command) : base(rules, command) {
                if (command == null) throw new ArgumentNullException("command");
                _command = command;
            }

            protected override Vector2D GetWorldLocation(Vector2D origin) {
                // Widgets show the edited copy while one exists, otherwise the command itself.
                var command = (MoveCommand)_command.AdjustmentCommand ?? _command;
                return command.Location;
            }

            protected override Direction GetWorldRotation(Vector2D origin) {
                return Direction.Zero;
            }

            protected override void OnDragging(Vector2D origin, Vector2D startWorldMouseLoc, Vector2D curWorldMouseLoc) {
                var offset = curWorldMouseLoc - startWorldMouseLoc;
                // The drag offset is applied to the unedited Location from the drag start, so
                // repeated drag events don't compound.
                var modified = _command.Location;
                ((MoveCommand)_command.AdjustmentCommand).Location = modified + offset;
            }

            protected override void OnRightClick(Vector2D origin, Vector2D worldMouseLoc, out bool delete) {
                // A right-click on the mover asks for the whole command to be removed.
                delete = true;
            }
        }

        class RotatorWidget : CommandWidget
        {
            readonly MoveCommand _command;
            readonly Direction _shipRelativeDir; // Rotator is constantly driven around perimeter by this direction.

            public RotatorWidget(CommandWidgetRules rules, MoveCommand command, Direction shipRelativeDir) 
                : base(rules, command) {
                if (command == null) throw new ArgumentNullException("command");
                _command = command;
                _shipRelativeDir = shipRelativeDir;
            }

            protected override Vector2D GetWorldLocation(Vector2D origin) {
                var command = (MoveCommand)_command.AdjustmentCommand ?? _command;
                Vector2D shipLoc = command.Location;
                // The extra unit keeps the handle just outside the ship's bounding circle.
                float shipRadius = command.Ship.Parts.BoundingRadius + 1;
                var result = new Vector2D(shipRadius, 0).Rotate((Angle)GetWorldRotation(origin));
                return shipLoc + result;
            }

            protected override Direction GetWorldRotation(Vector2D origin) {
                var command = (MoveCommand)_command.AdjustmentCommand ?? _command;
                // Adding the handle's fixed ship-relative offset to the target rotation makes all
                // four handles turn together with the ghost.
                return _shipRelativeDir + (Angle)(command.Rotation ?? command.Ship.Rotation);
            }

            protected override void OnDragging(Vector2D origin, Vector2D startWorldMouseLoc, Vector2D curWorldMouseLoc) {
                var vector = curWorldMouseLoc - _command.Location;
                var modifiedCommand = (MoveCommand)_command.AdjustmentCommand;
                // Subtracting the handle's offset turns the ship so the dragged handle stays under
                // the cursor.
                modifiedCommand.Rotation = vector.Direction - (Angle)_shipRelativeDir;
            }
        }
    }
}
