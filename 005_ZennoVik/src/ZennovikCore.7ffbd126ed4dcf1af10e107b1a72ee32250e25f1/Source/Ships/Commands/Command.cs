/*
 * Base class for orders given to a ship. Each command carries an ID, its ship, and the player and
 * game times it was given; it is serialized by writing the ship under "Ship" and then the
 * reflective fields. Drawing goes through DrawUnderlay and DrawOverlay, which hand off to
 * AdjustmentCommand when it is set, and widgets added by subclasses get input and drawing in the
 * order they were added. Subclasses steer through the protected SetThrusterActivations: it moves
 * the target into the ship's frame, takes off stopping distance, asks the thruster manager for a
 * velocity, commits it, and flips the adjustPosition flag with hysteresis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.Generic.Reflection;
using Halfling.Serialization.Binary;
using Halfling.Timing;
using ZennoVik.Ships.Parts.Propulsion;

namespace ZennoVik.Ships.Commands
{
    /// <summary>
    /// Subclasses supply CloneSubclass and GetNextCommandOrigin; the base copies the identity and
    /// timing fields onto clones.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    abstract class Command : IGenericSerializable, ICloneable<Command>, ICloneable
    {
        #region Fields

        /// <summary>
        /// Filled only through AddWidget; list order is the order for both input and drawing.
        /// </summary>
        private readonly List<CommandWidget> _widgets = new List<CommandWidget>();

        #endregion

        #region Properties

        /// <summary>
        /// Both constructors draw a fresh CryptoRand value, and Clone copies it, so a clone shares
        /// its source's ID.
        /// </summary>
        [BinarySerial]
        public long UniqueID { get; private set; }
        /// <summary>
        /// Not attributed; WriteTo and the reader constructor handle it explicitly under the key
        /// "Ship".
        /// </summary>
        public Ship Ship { get; private set; }
        [BinarySerial]
        public Time PlayerTimeGiven { get; set; }
        [BinarySerial]
        public int GivenBy { get; set; }
        [Serial]
        public Time GameTimeGiven { get; set; }
        /// <summary>
        /// When set, drawing is delegated to this command and always drawn as pending. Clone does
        /// not copy it.
        /// </summary>
        public Command AdjustmentCommand { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// This is for created commands without a GameState messenger nor GameState game time.
        /// </summary>
        protected Command( Ship ship )
        {
            if( ship == null ) throw new ArgumentNullException( "ship" );

            this.UniqueID = CryptoRand.Instance.Int64();
            this.Ship = ship;
            this.PlayerTimeGiven = Time.MaxValue; //force to be later than any other;
            this.GameTimeGiven = Time.MaxValue; //force to be later than any other;
        }

        protected Command(GenericSerialReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            
            this.UniqueID = CryptoRand.Instance.Int64();
            this.Ship = reader.Read<Ship>("Ship");
            // Set before ReflectiveRead, so any value the read supplies overrides it. The ship is
            // read first, matching the order used in WriteTo.
            this.PlayerTimeGiven = Time.MinValue;
            reader.ReflectiveRead(this);
        }

        #endregion

        #region Methods

        public virtual bool IsValid()
        {
            return true;
        }

        public virtual bool IsSatisfied() //returns true when this command has been completed
        {
            return false;
        }

        public void DrawUnderlay(Vector2D origin,
                                 bool isPending,
                                 float cameraScale,
                                 int localMessengerID)
        {
            // When an adjustment command is present, its drawing replaces this command's, and
            // isPending is forced to true.
            if (AdjustmentCommand != null)
                AdjustmentCommand.DrawUnadjustedUnderlay(origin, true, cameraScale, localMessengerID);
            else
                DrawUnadjustedUnderlay(origin, isPending, cameraScale, localMessengerID);
        }

        public void DrawOverlay(Vector2D origin,
                                 bool isPending,
                                 float cameraScale,
                                 int localMessengerID)
        {
            if (AdjustmentCommand != null)
                AdjustmentCommand.DrawUnadjustedOverlay(origin, true, cameraScale, localMessengerID);
            else
                DrawUnadjustedOverlay(origin, isPending, cameraScale, localMessengerID);
        }

        public bool InputWidgets(
            float pixelToWorldScale,
            Vector2D origin,
            Vector2D worldMouseLoc,
            ICollection<Pair<Command, CommandUpdateType>> toCommit)
        {
            var inputHandled = false;
            // Every widget gets Input even after one reports it handled the input, because the
            // call sits left of ||; the result is true if any widget handled it.
            for( var i = 0; i < _widgets.Count; i++ )
                inputHandled = _widgets[i].Input(pixelToWorldScale, origin, worldMouseLoc, toCommit) || inputHandled;
            return inputHandled;
        }

        public void DrawWidgets(
            float pixelToWorldScale,
            Vector2D origin)
        {
            for (var i = 0; i < _widgets.Count; i++)
                _widgets[i].Draw(pixelToWorldScale, origin);
        }

        public virtual void RightClickAdjust(Vector2D worldMouseLoc)
        {
            
        }

        public virtual void SetThrusterActivations()
        {
            
        }

        /// <summary>
        /// Writes the ship under "Ship" before the reflective fields, the same order the reader
        /// constructor reads them back.
        /// </summary>
        public virtual void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            
            writer.Write("Ship", this.Ship);
            writer.ReflectiveWrite(this, progressTracker);
        }

        /// <summary>
        /// The result is the subclass copy plus UniqueID and the three timing fields. Ship and
        /// widgets depend on how CloneSubclass builds the copy, and AdjustmentCommand is not copied
        /// here.
        /// </summary>
        public Command Clone()
        {
            Command toReturn = CloneSubclass();
            toReturn.UniqueID = this.UniqueID;
            toReturn.PlayerTimeGiven = this.PlayerTimeGiven;
            toReturn.GivenBy = this.GivenBy;
            toReturn.GameTimeGiven = this.GameTimeGiven;
            return toReturn;
        }
        
        object ICloneable.Clone()
        {
            return Clone();
        }

        public virtual void OnShipPartsChanged(Vector2D centerAdjust)
        {

        }

        public static void SeparateCommands(IEnumerable<Command> commands, Vector2D center)
        {
            if (commands == null) throw new ArgumentNullException("commands");
            // The as-cast drops commands that are not MoveCommand; the query is lazy, so it is
            // only enumerated inside SeparateMoveCommands.
            var moveCommands = commands.Select(c => c as MoveCommand).Where(mc => mc != null);
            MoveCommand.SeparateMoveCommands(moveCommands, center);
        }

        #region Inheritance

        public abstract Vector2D GetNextCommandOrigin(Vector2D prevCommandOrigin);

        protected virtual void DrawUnadjustedUnderlay(Vector2D origin,
                                 bool isPending,
                                 float cameraScale,
                                 int localMessengerID)
        {
            
        }

        protected virtual void DrawUnadjustedOverlay(Vector2D origin,
                                 bool isPending,
                                 float cameraScale,
                                 int localMessengerID)
        {
            
        }

        protected abstract Command CloneSubclass();
        
        #endregion

        #region Protected and Private

        protected void SetThrusterActivations(Vector2D desiredLoc,
            Direction? desiredRot,
            ref bool adjustPosition, 
            Vector2D extraSRV = default(Vector2D) )
        {
            //Get desired for ship
            Vector2D desiredDistance = desiredLoc - Ship.Center;

            //Rotate into the ship's frame of reference
            float reverseRotation = -Ship.Rotation;
            // Rotating by the negative ship rotation maps world vectors onto ship-local axes. With
            // the ship at 90°, a world offset of (0,10) becomes (10,0).
            float cos = (float)Math.Cos(reverseRotation);
            float sin = (float)Math.Sin(reverseRotation);

            var adjusted = new Vector2D(desiredDistance.X*cos - desiredDistance.Y*sin,
                                        desiredDistance.X*sin + desiredDistance.Y*cos);

            Direction adjustedToRotation;
            // When adjustPosition is true (near the target), the ship turns to the requested
            // rotation or holds its current one. Otherwise it turns so that its best thrust
            // direction faces the path.
            if (adjustPosition)
                adjustedToRotation = desiredRot ?? Ship.Rotation;
            else
                adjustedToRotation = GetBestMovementDirection(desiredDistance.Direction);

            var rSignedDist = Ship.Rotation.AngleTo(adjustedToRotation);

            // Velocity is rotated into the ship frame the same way; angular velocity in Z is left
            // unchanged.
            var srv = new Vector3D(Ship.Physics.Body.LinearVelocity, Ship.Physics.Body.AngularVelocity);
            var myAbsoluteSRV = new Vector3D(srv.X*cos - srv.Y*sin,
                                             srv.X*sin + srv.Y*cos,
                                             srv.Z);

            //Convert to relative to path
            myAbsoluteSRV -= extraSRV;

            //Get linear and rotational accelerations
            Vector3D accelerations = Ship.Thrusters.GetAccelerations(-myAbsoluteSRV);

            //calculate desired motion to take into account acceleration (account for the distance needed to slow down)
            var desiredWithAccel = new Vector2D(adjusted.X - (accelerations.X != 0
                                                                  ? (-myAbsoluteSRV.X*myAbsoluteSRV.X)/
                                                                    (2*accelerations.X)
                                                                  : 0),
                                                adjusted.Y - (accelerations.Y != 0
                                                                  ? (-myAbsoluteSRV.Y*myAbsoluteSRV.Y)/
                                                                    (2*accelerations.Y)
                                                                  : 0));
            // Stopping distance v²/(2a) is taken off each axis and off the rotation. With v = 4
            // and a = -2 the term is (-16)/(-4) = 4, so a target 10 ahead is treated as 6. A zero
            // acceleration skips the term so there is no division by zero.
            Angle desiredRAccel = rSignedDist - (accelerations.Z != 0
                                                                  ? (-myAbsoluteSRV.Z*myAbsoluteSRV.Z)/
                                                                    (2*accelerations.Z)
                                                                  : 0);

            // Scaling by the rules' factors turns the remaining offsets into velocities. extraSRV,
            // subtracted above to get path-relative motion, is added back so the thrusters get an
            // absolute request.
            var desiredSRV3DRelative = new Vector3D(desiredWithAccel.X*Ship.Rules.VelocityCalculateFactor,
                                                    desiredWithAccel.Y*Ship.Rules.VelocityCalculateFactor,
                                                    (float)desiredRAccel*
                                                    Ship.Rules.AngularVelocityCalculateFactor);
            Ship.Thrusters.CalculateDesiredSRV(desiredSRV3DRelative + extraSRV);
            Ship.Thrusters.CommitActivationLevels();

            // Ship size is the larger side of the parts' bounding rect, or zero when there are no
            // bounds, which shrinks both thresholds below to zero.
            var bounds = Ship.Parts.BoundingRect ?? new Rect(Ship.Location, Vector2D.Zero);
            float max = Math.Max(bounds.Width, bounds.Height);
            float absY = Math.Abs(adjusted.Y);
            float absX = Math.Abs(adjusted.X);
            float dist = Math.Max(absX, absY);
            // Hysteresis on Chebyshev distance, max(|x|,|y|): the flag turns on within the reached
            // ratio and turns off only beyond the reset ratio. For a 20-unit ship with ratios 0.5
            // and 1.5, it switches on at 10 and back off at 30, so between them it keeps its
            // state.
            if (adjustPosition == false && dist <= max*Ship.Rules.TargetReachedDistanceSizeRatio)
            {
                adjustPosition = true;
            }
            else if (adjustPosition && dist >= max*Ship.Rules.TargetResetDistanceSizeRatio)
            {
                adjustPosition = false;
            }
        }

        /// <summary>
        /// Acceleration magnitudes within this of the running best count as equally good
        /// directions.
        /// </summary>
        private const float AccelerationEqualityEpsilon = 0.01f;
        
        /// <summary>
        /// Each candidate heading is the target direction offset by one best-acceleration angle.
        /// The candidate closest to the current rotation wins, so among tied thrust directions the
        /// ship turns the least.
        /// </summary>
        private Direction GetBestMovementDirection(Direction targetWorldDir)
        {
            Direction directionToUse = new Direction();
            Angle min = float.MaxValue;

            //Getting a little more forward-thinking, trying to find the most efficient jet combination output for my next move
            // This should be affected by my rotation:
            //    i.e. - if I'm rotated 45 deg, my ideal jets would be in between fwd and rt, so for a target direction, 
            //      I would effectively compare the relative angles of my RT thrust loc to the target dir against FWD thrust dir to target dir
            List<Angle> bestAccelerationDirections = GetBestShipRelativeAccelerationDirections();
            for (int index = 0; index < bestAccelerationDirections.Count; index++)
            {
                Angle accelerationAngle = bestAccelerationDirections[index];
                Direction accelerationWorldDir = (targetWorldDir + (float)accelerationAngle);
                var angularDist = (float)Ship.Rotation.AngularDistanceTo(accelerationWorldDir);

                if (angularDist < min)
                {
                    directionToUse = accelerationWorldDir;
                    min = angularDist;
                }
            }

            return directionToUse;
        }

        private List<Angle> GetBestShipRelativeAccelerationDirections()
        {
            ThrusterManager thrusters = Ship.Thrusters;
            float xRDist = Math.Abs(thrusters.GetPositiveXAcceleration());
            float xLDist = Math.Abs(thrusters.GetNegativeXAcceleration());
            float yUDist = Math.Abs(thrusters.GetPositiveYAcceleration());
            float yDDist = Math.Abs(thrusters.GetNegativeYAcceleration());

            var bestAccelerationDirections = new List<Angle>();
            float bestAccel = float.MinValue;
            // The list ends up holding every angle whose magnitude ties the running best within
            // epsilon. Magnitudes 5, 5.005, 3 and 2 give 90° and 270°. The first call always wins,
            // since any magnitude beats float.MinValue.
            UpdateBestMovementDirections(bestAccelerationDirections, ref bestAccel, yDDist, Angle.FromDegrees(90f)); //UP
            UpdateBestMovementDirections(bestAccelerationDirections, ref bestAccel, yUDist, Angle.FromDegrees(270f)); //DOWN
            UpdateBestMovementDirections(bestAccelerationDirections, ref bestAccel, xRDist, Angle.FromDegrees(0f)); //RIGHT
            UpdateBestMovementDirections(bestAccelerationDirections, ref bestAccel, xLDist, Angle.FromDegrees(180f)); //LEFT
            return bestAccelerationDirections;
        }

        /// <summary>
        /// A winner by more than epsilon clears and replaces the list. A near tie is appended
        /// without moving bestAccel, so ties are measured against the value that last won outright.
        /// </summary>
        private static void UpdateBestMovementDirections(List<Angle> curBest, ref float bestAccel, float accel, Angle angle)
        {
            if (accel > bestAccel + AccelerationEqualityEpsilon)
            {
                curBest.Clear();
                curBest.Add(angle);
                bestAccel = accel;
            }
            else if (Math.Abs(accel - bestAccel) <= AccelerationEqualityEpsilon)
            {
                curBest.Add(angle);
            }
        }

        /// <summary>
        /// Null is rejected, duplicates are not checked, and the widget is added to the end of the
        /// input and draw order.
        /// </summary>
        protected void AddWidget( CommandWidget widget )
        {
            if( widget == null ) throw new ArgumentNullException( "widget" );
            _widgets.Add( widget );
        }

        #endregion

        #endregion
    }
}
