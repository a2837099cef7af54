using System;
using System.IO;
using System.Linq;
using FarseerPhysics.Dynamics;
using Halfling.Geometry;
using Halfling.Network;
using Halfling.Timing;
using Microsoft.Xna.Framework;

namespace Halfling.Scene.Dim2
{
    /// <summary> Makes it easy to network physical objects. </summary>
    public class PhysicsNetworker : StateNetworker<PhysicsState> {
        readonly PhysicsWrapper _pw;
        private readonly bool _trackLocalCenter;

        /// <summary> Constructs a physics networker for the given physics wrapper. This must be attached to the same GameObject that the PhysicsWrapper is attached to. The bool trackLocalCenter indicates whether to transmit the LocalCenter exactly— set it to false to improve performance if the object is not advanced. </summary>
        public PhysicsNetworker(PhysicsWrapper physicsWrapper, int ownerID, int? objectIndex, bool trackLocalCenter = false) : base(ownerID, objectIndex)
        {
            if(physicsWrapper == null) {
                throw new ArgumentNullException("physicsWrapper");
            }

            _pw = physicsWrapper;
            _trackLocalCenter = trackLocalCenter;
        }

        /// <summary> Triggered before each fixed timestep, updates this object's position/velocity state if it is not owned. </summary>
        protected override void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
        {
            UpdateState((float)fixedUpdater.Interval);
        }

        /// <summary> Obtains the current physics state of the object. </summary>
        protected override PhysicsState GetCurrentState()
        {
            return new PhysicsState(_pw);
        }
        /// <summary> Sets the velocity of the object to be consistent with the given physics state. </summary>
        protected override void SetCurrentState(PhysicsState state)
        {
            Vector2D localCenter = _trackLocalCenter ? state.LocalCenter : (Vector2D)_pw.Body.LocalCenter;
            Vector2D curWorldCenter = _pw.Body.GetWorldPoint(localCenter);

            _pw.LinearVelocity = state.LinearVelocity + (state.WorldCenter - curWorldCenter);
            _pw.AngularVelocity = state.AngularVelocity + _pw.Rotation.AngleTo(state.Rotation);
        }
        /// <summary> Writes the state to the given BinaryWriter. </summary>
        protected override void WriteStateTo(PhysicsState state, BinaryWriter writer)
        {
            writer.Write(state.WorldCenter);
            if (_trackLocalCenter) {
                writer.Write(state.LocalCenter);
            }
            writer.Write(((Direction)state.Rotation).ToUInt16());
            writer.Write(state.LinearVelocity);
            writer.Write(state.AngularVelocity);
        }
        /// <summary> Reads the state from the given BinaryReader. </summary>
        protected override PhysicsState ReadStateFrom(BinaryReader reader)
        {
            PhysicsState output;
            output.WorldCenter = reader.ReadVector2D();
            if (_trackLocalCenter) {
                output.LocalCenter = reader.ReadVector2D();
            }
            else {
                output.LocalCenter = Vector2D.Zero;
            }
            output.Rotation = Direction.FromUInt16(reader.ReadUInt16());
            output.LinearVelocity = reader.ReadVector2D();
            output.AngularVelocity = reader.ReadAngle();
            return output;
        }
        /// <summary> Linearly interpolates between the given physics states. </summary>
        protected override PhysicsState LerpStates(PhysicsState fromState, PhysicsState toState, float t)
        {
            fromState.WorldCenter = Vector2D.Lerp(fromState.WorldCenter, toState.WorldCenter, t);
            if (_trackLocalCenter) {
                fromState.LocalCenter = Vector2D.Lerp(fromState.LocalCenter, toState.LocalCenter, t);
            }
            fromState.Rotation = Direction.Lerp(fromState.Rotation, toState.Rotation, t);
            fromState.LinearVelocity = Vector2D.Lerp(fromState.LinearVelocity, toState.LinearVelocity, t);
            fromState.AngularVelocity = Angle.Lerp(fromState.AngularVelocity, toState.AngularVelocity, t);

            return fromState;
        }
        /// <summary> Calculates a physics state that represents the <i>change between</i> the two given physics states. Treat the output as a difference (like subtraction). </summary>
        protected override PhysicsState DiffStates(PhysicsState leftState, PhysicsState rightState)
        {
            leftState.WorldCenter -= rightState.WorldCenter;
            if (_trackLocalCenter) {
                leftState.LocalCenter -= rightState.LocalCenter;
            }
            leftState.Rotation -= rightState.Rotation;
            leftState.LinearVelocity -= rightState.LinearVelocity;
            leftState.AngularVelocity -= rightState.AngularVelocity;
            return leftState;
        }
        /// <summary> Reconciles the given "from" state toward the given "to" state by the given "delta" state. This is used for reconciling the local prediction with the remote state, and the local delta-state is obtained by calling DiffStates on the remote state and the last predicted local state. </summary>
        protected override PhysicsState ReconcileStateTowards(PhysicsState fromState, PhysicsState toState, PhysicsState delta)
        {
            fromState.WorldCenter.X = Mathx.ReconcileToward(fromState.WorldCenter.X, toState.WorldCenter.X, delta.WorldCenter.X);
            fromState.WorldCenter.Y = Mathx.ReconcileToward(fromState.WorldCenter.Y, toState.WorldCenter.Y, delta.WorldCenter.Y);

            if (_trackLocalCenter) {
                fromState.LocalCenter.X = Mathx.ReconcileToward(fromState.LocalCenter.X, toState.LocalCenter.X, delta.LocalCenter.X);
                fromState.LocalCenter.Y = Mathx.ReconcileToward(fromState.LocalCenter.Y, toState.LocalCenter.Y, delta.LocalCenter.Y);
            }
            fromState.Rotation = ((Direction)fromState.Rotation).ReconcileToward(toState.Rotation, delta.Rotation);
            fromState.LinearVelocity.X = Mathx.ReconcileToward(fromState.LinearVelocity.X, toState.LinearVelocity.X, delta.LinearVelocity.X);
            fromState.LinearVelocity.Y = Mathx.ReconcileToward(fromState.LinearVelocity.Y, toState.LinearVelocity.Y, delta.LinearVelocity.Y);
            fromState.AngularVelocity = Mathx.ReconcileToward(fromState.AngularVelocity, toState.AngularVelocity, delta.AngularVelocity);

            return fromState;
        }
        /// <summary> Performs a simple linear extrapolation on the given physics state based on its linear and angular velocities. The state time difference is ignored. </summary>
        protected override PhysicsState ExtrapolateState(PhysicsState latestState, PhysicsState prevState, Time extrapolationTime, Time stateTimeDifference)
        {
            latestState.WorldCenter += latestState.LinearVelocity * extrapolationTime;
            latestState.Rotation += latestState.AngularVelocity * extrapolationTime;
            return latestState;
        }
    }
}
