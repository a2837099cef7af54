/*
 * Drives a ship to a world location, optionally with a required facing, and draws its path, a
 * ghost of the ship and a fading circle while it is queued. Location, Rotation and
 * _adjustingPosition are serialized. OriginalLocation is set only by the main constructor and
 * serves as the pivot for right-click rotation. A mover widget and four rotator widgets edit the
 * command through its AdjustmentCommand, which also supplies the next command's origin when
 * present. SeparateMoveCommands nudges the targets of several move commands apart around a center
 * so that ships are not sent to overlapping spots.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoVik.Ships.Commands
{
    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType(TypeName = "Move")]
    class MoveCommand : Command
    {
        /// <summary>
        /// Shifted by OnShipPartsChanged whenever the ship's center moves.
        /// </summary>
        [Serial]
        public Vector2D Location { get; set; }

        public MoveCommandRules Rules => Ship.Rules.Commands.Move;

        /// <summary>
        /// Set together with Location only by the main constructor. Center shifts do not move it.
        /// </summary>
        public Vector2D OriginalLocation { get; set; }

        /// <summary>
        /// Null means no required facing. Drawing and the rotator widgets then use the ship's
        /// current Rotation.
        /// </summary>
        [Serial]
        public Direction? Rotation { get; set; }

        /// <summary>
        /// Passed by ref to the base SetThrusterActivations, so its value carries over between
        /// fixed updates and is saved with the command.
        /// </summary>
        [Serial]
        private bool _adjustingPosition = false;



        //
        //constructors
        //

        public MoveCommand(Ship ship, Vector2D location,
            Direction? rotation,
            bool adjustingPosition = false)
            : base(ship)
        {
            Location = location;
            OriginalLocation = location;
            Rotation = rotation;
            _adjustingPosition = adjustingPosition;

            AddWidgets();
        }

        public MoveCommand(GenericSerialReader reader)
            : base(reader)
        {
            AddWidgets();
        }



        //
        //public methods
        //

        public override bool IsSatisfied()
        {
            // The threshold is the rules fraction times the ship's bounding radius, squared so it
            // can be compared with a squared distance. For example, a fraction of 0.5 and a radius
            // of 40 give 20, then 400, so the command counts as satisfied within 20 units.
            float satisfiedRadiusSquared =
                Rules.SatisfiedDistanceAsRadiusFraction *
                Ship.Parts.BoundingRadius;
            satisfiedRadiusSquared *= satisfiedRadiusSquared;

            return Ship.WorldCenter.DistanceSquaredTo(Location) <=
                satisfiedRadiusSquared;
        }

        public override Vector2D GetNextCommandOrigin(Vector2D prevCommandOrigin)
        {
            // While the command is being adjusted, the next command starts from the adjusted
            // location, so later previews follow the drag.
            if (AdjustmentCommand != null)
            {
                return ((MoveCommand)AdjustmentCommand).Location;
            }

            return Location;
        }

        public override void RightClickAdjust(
            Vector2D worldMouseLoc,
            Vector2D screenMouseLoc,
            Vector2D originScreenMouseLoc)
        {
            // The pixel threshold is scaled by the UI scale, and the mouse must move at least that
            // far from the press point. The cursor must also lie outside the bounding radius
            // around OriginalLocation, so small motions near the target never set a facing.
            float pixelThreshold =
                Rules.RightClickAdjustPixelThreshold *
                GuiRoot.GlobalUIScale;
            if (screenMouseLoc.DistanceSquaredTo(originScreenMouseLoc) >=
                pixelThreshold * pixelThreshold)
            {
                float outerRadius = Ship.Parts.BoundingRadius;
                if (worldMouseLoc.DistanceSquaredTo(
                    OriginalLocation) > outerRadius * outerRadius)
                {
                    // The facing is stored relative to the ship's forward direction: the direction
                    // to the cursor minus ForwardDirection.
                    Rotation =
                        OriginalLocation.DirectionTo(worldMouseLoc) -
                        Ship.ForwardDirection;
                }
            }
        }

        public override void SetThrusterActivations()
        {
            // Only this copy is adjusted for avoidance. The stored Location itself is not changed.
            Vector2D targetLocation = Location;
            AdjustDesiredLocForAvoidance(ref targetLocation, true);

            // The final argument is true when further commands follow this one in the queue.
            SetThrusterActivations(targetLocation, Rotation,
                ref _adjustingPosition, Vector2D.Zero,
                !Ship.Commands.IsLastCommand(this));
        }

        public override void OnShipPartsChanged(Vector2D centerAdjust)
        {
            Location += centerAdjust;
        }



        //
        //static methods
        //

        public static void SeparateMoveCommands(
            IEnumerable<MoveCommand> moveCommands,
            Vector2D center)
        {
            if (moveCommands is null)
            {
                throw new ArgumentNullException(nameof(moveCommands));
            }

            // Copies the input into a list so sorting does not reorder the caller's collection.
            // The loop runs 2*(n-1) passes, so four commands get six passes, while zero or one
            // command gets none.
            List<MoveCommand> list = new List<MoveCommand>(moveCommands);
            int iterationCount = (list.Count - 1) * 2;
            for (int iteration = 0; iteration < iterationCount; ++iteration)
            {
                SeparateMoveCommandsIteration(list, center);
            }
        }



        //
        //methods
        //

        protected override Command CloneSubclass()
        {
            // The clone takes the current Location as its OriginalLocation, and its
            // _adjustingPosition starts false.
            return new MoveCommand(Ship, Location, Rotation);
        }

        protected override void DrawUnderlayImpl(
            Vector2D origin,
            Vector2D worldMouseLoc,
            float cameraScale,
            float pixelToWorldScale,
            bool isPending)
        {
            // The time since the command was given drives both the issue circle and the ghost
            // blink.
            Time elapsedTime = App.Clock.Time - PlayerTimeGiven;

            float dist = origin.DistanceTo(Location);
            Angle angularDist =
                Ship.Rotation.AngularDistanceTo(Rotation ?? Ship.Rotation);

            // The alpha is the larger of the distance fade and the angle fade. The path and ghost
            // therefore stay visible while either the distance from the origin or the remaining
            // turn is large.
            float distAlpha =
                Mathx.InverseLerp(
                    Rules.FadeMinDistance,
                    Rules.FadeMaxDistance,
                    dist);
            float angularDistAlpha =
                Mathx.InverseLerp(
                    Rules.FadeMinAngle,
                    Rules.FadeMaxAngle,
                    angularDist);

            float alpha = Math.Max(distAlpha, angularDistAlpha);
            Color alphaColor = new Color(1, 1, 1, alpha);

            float circleDuration = Rules.CircleDuration;
            // The circle is drawn only during the first CircleDuration after the command is given.
            // Over that time it fades from white to transparent while its inner radius grows from
            // 1 to CircleGrowFactor times the bounding radius plus 1.
            if (elapsedTime >= 0 && elapsedTime <= circleDuration)
            {
                var t = Mathx.InverseLerp(
                    0, circleDuration, elapsedTime);

                var color = Color.Lerp(
                    Color.White, Color.TransparentWhite, t);
                var innerRadiusFactor = Mathx.Lerp(
                    1, Rules.CircleGrowFactor, t);
                var innerRadius =
                    (Ship.Parts.BoundingRadius + 1) * innerRadiusFactor;

                // Rules.Circle is a shared rules object. Its thickness is scaled by the camera
                // only for this draw and then restored.
                float origThickness = Rules.Circle.Thickness;
                Rules.Circle.InnerRadius = innerRadius;
                Rules.Circle.Thickness *= cameraScale;
                Rules.Circle.Draw(
                    App.Graphics,
                    Location,
                    color);
                Rules.Circle.Thickness = origThickness;
            }

            Rules.PathLine.Draw(origin, Location, alphaColor);

            var realRot = Rotation ?? Ship.Rotation;
            // Half of the rules' BlinkInterval is passed for both of Blink's interval arguments.
            // The result, limited by BlinkCount, weights the ghost colour between GhostColor and
            // GhostBlinkColor.
            var blinkInterval = Rules.BlinkInterval / 2;
            var ghostColor = alphaColor * Color.Lerp(
                Rules.GhostColor, Rules.GhostBlinkColor,
                Mathx.Blink(
                    elapsedTime, blinkInterval, blinkInterval,
                    Rules.BlinkCount));
            Ship.Renderer.DrawShipGhost(
                Location, realRot, ghostColor);
        }

        private void AddWidgets()
        {
            // Adds one mover and four rotators at the ship-relative up, right, left and down
            // directions. Both constructors call this, so deserialized commands get widgets too.
            AddWidget(new MoverWidget(Rules.MoverWidget, this));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this,
                Direction.Up));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this,
                Direction.Right));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this,
                Direction.Left));
            AddWidget(new RotatorWidget(Rules.RotatorWidget, this,
                Direction.Down));
        }

        //NOTE: this is a poor mans form of collision avoidance that doesn't account for ship velocity/rotation/etc.; it's hardly perfect
        private static void SeparateMoveCommandsIteration(
            List<MoveCommand> moveCommands,
            Vector2D center)
        {
            // Sorts nearest-to-center first, breaking ties by smaller bounding radius. In each
            // overlapping pair, the earlier command is the one moved.
            moveCommands.Sort((mc1, mc2) =>
            {
                int distComparison = mc1.Location.DistanceSquaredTo(center).
                    CompareTo(mc2.Location.DistanceSquaredTo(center));
                if (distComparison == 0)
                {
                    return mc1.Ship.Parts.BoundingRadius.
                        CompareTo(mc2.Ship.Parts.BoundingRadius);
                }
                else
                {
                    return distComparison;
                }
            });

            for (int commandIndex = 0;
                commandIndex < moveCommands.Count - 1;
                ++commandIndex)
            {
                for (int checkCommandIndex = commandIndex + 1;
                    checkCommandIndex < moveCommands.Count;
                    ++checkCommandIndex)
                {
                    MoveCommand command = moveCommands[commandIndex];
                    MoveCommand checkCommand =
                        moveCommands[checkCommandIndex];

                    // The required gap is each ship's radius times its own separation factor plus
                    // the other ship's radius, whichever is larger. For example, radii 10 and 20
                    // with factors of 1.5 give 10*1.5+20=35 and 20*1.5+10=40, so the gap is 40.
                    float minRadius1 =
                        command.Ship.Parts.BoundingRadius *
                        command.Rules.SeparationRadiusFactor +
                        checkCommand.Ship.Parts.BoundingRadius;
                    float minRadius2 =
                        checkCommand.Ship.Parts.BoundingRadius *
                        checkCommand.Rules.SeparationRadiusFactor +
                        command.Ship.Parts.BoundingRadius;
                    float minRadius = Math.Max(minRadius1, minRadius2);

                    var diff = checkCommand.Location - command.Location;
                    var distSq = diff.MagnitudeSquared;
                    if (distSq < minRadius * minRadius)
                    {
                        // Identical locations give a zero difference, so the ships' current
                        // positions supply the push direction instead.
                        var normal = (command.Location ==
                            checkCommand.Location) ?
                            (checkCommand.Ship.Location -
                            command.Ship.Location).Normalize() :
                            diff.Normalize();
                        // Moves the earlier command away from the later one until the pair is
                        // exactly minRadius apart. Later pairs may move it again, which is why
                        // several passes are made.
                        var distEscape = minRadius - diff.Magnitude;

                        command.Location -= normal * distEscape;
                    }
                }
            }
        }

        protected override BaseCommandRules GetCommandRules() => Rules;



        //
        //private classes
        //

        private class MoverWidget : CommandWidget
        {
            private readonly MoveCommand _command;

            public MoverWidget(CommandWidgetRules rules, MoveCommand command)
                : base(rules, command)
            {
                if (command is null)
                {
                    throw new ArgumentNullException(nameof(command));
                }

                _command = command;
            }

            protected override Vector2D GetWorldLocation(Vector2D origin)
            {
                // Shows the adjusted location while an adjustment is in progress.
                MoveCommand command =
                    (MoveCommand)_command.AdjustmentCommand ?? _command;

                return command.Location;
            }

            /// <summary>
            /// The mover stays fixed in orientation and does not turn with the ship.
            /// </summary>
            protected override Direction GetWorldRotation(Vector2D origin)
            {
                //this is the "no rotation" orientation, i.e. "east"
                return Direction.Zero;
            }

            protected override void OnDragging(
                Vector2D origin,
                Vector2D startWorldMouseLoc, Vector2D curWorldMouseLoc)
            {
                // The drag offset is added to the committed Location and written into the
                // AdjustmentCommand. The adjustment is therefore always the base plus the total
                // drag, not a per-frame accumulation. This relies on AdjustmentCommand existing
                // while dragging.
                var dragDelta = curWorldMouseLoc - startWorldMouseLoc;
                var location = _command.Location;

                ((MoveCommand)_command.AdjustmentCommand).Location =
                    location + dragDelta;
            }

            protected override void OnRightClick(Vector2D origin,
                Vector2D worldMouseLoc, out bool delete)
            {
                // Right-clicking the mover asks for the command to be deleted.
                delete = true;
            }
        }

        private class RotatorWidget : CommandWidget
        {
            private readonly MoveCommand _command;
            private readonly Direction _shipRelativeDir;

            public RotatorWidget(CommandWidgetRules rules, MoveCommand command,
                Direction shipRelativeDir)
                : base(rules, command)
            {
                if (command is null)
                {
                    throw new ArgumentNullException(nameof(command));
                }

                _command = command;
                _shipRelativeDir = shipRelativeDir;
            }

            protected override Vector2D GetWorldLocation(Vector2D origin)
            {
                MoveCommand command =
                    (MoveCommand)_command.AdjustmentCommand ?? _command;

                var centerLoc = command.Location;
                // Places the handle one unit beyond the bounding radius along its world rotation,
                // so a ship of radius 30 gets a handle 31 units from the target.
                var dist = command.Ship.Parts.BoundingRadius + 1;
                var offset = (new Vector2D(dist, 0)).
                    Rotate(GetWorldRotation(origin));

                return centerLoc + offset;
            }

            protected override Direction GetWorldRotation(Vector2D origin)
            {
                MoveCommand command =
                    (MoveCommand)_command.AdjustmentCommand ?? _command;

                // Adds the handle's ship-relative offset to the command's facing, or to the ship's
                // current rotation when no facing is set.
                return _shipRelativeDir + (command.Rotation ??
                    command.Ship.Rotation);
            }

            protected override void OnDragging(
                Vector2D origin,
                Vector2D startWorldMouseLoc, Vector2D curWorldMouseLoc)
            {
                // Measures from the committed Location to the cursor and subtracts the handle's
                // offset, so the dragged handle points at the cursor once the facing is applied.
                var dir = curWorldMouseLoc - _command.Location;

                ((MoveCommand)_command.AdjustmentCommand).Rotation =
                    dir.Direction - _shipRelativeDir;
            }
        }
    }
}
