/*
 * Keeps a physics body in step across the network by filling in SceneStateNetworker's state hooks
 * with a PhysicsState: world center, optional local center, rotation, and linear and angular
 * velocity. Each fixed step runs UpdateState with the fixed interval. On receivers, UpdateState
 * blends buffered remote states through these hooks and passes the result to SetCurrentState.
 * SetCurrentState steers the body by setting its velocities instead of placing it.
 */
using System;
using System.IO;
using Halfling.Network;
using Halfling.Timing;
using Halfling.Scene.Dim2.Physics;
using Halfling.Geometry;

namespace Halfling.Scene.Dim2.Networking
{
	public partial class ScenePhysicsNetworker : SceneStateNetworker<PhysicsState>
	{
		/*=====================================================================*/
		public int FixedUpdateBucket { get => base.FixedUpdateBucket; set => base.FixedUpdateBucket = value; }

		/*---------------------------------------------------------------------*/
		public ScenePhysicsNetworker(ScenePhysicsWrapper physicsWrapper, MessengerID ownerID,
			int? objectIndex, bool trackLocalCenter = false)
			: base(ownerID, objectIndex)
		{
			if (physicsWrapper == null)
				throw new ArgumentNullException("physicsWrapper");
			_pw = physicsWrapper;
			// Whether LocalCenter is serialized. WriteStateTo and ReadStateFrom both test it, so
			// both ends need the same value or every later field is read from the wrong bytes.
			_trackLocalCenter = trackLocalCenter;
		}

		/*=====================================================================*/
		protected override void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
		{
			// The fixed interval becomes UpdateState's deltaTime, which feeds the SmoothDamp blend
			// toward the remote state.
			UpdateState((float)fixedUpdater.Interval);
		}

		protected override PhysicsState GetCurrentState()
		{
			// Snapshot of the live body, sent by the owner; on receivers it is the state that gets
			// blended toward the remote estimate.
			return new PhysicsState(_pw);
		}

		protected override void SetCurrentState(PhysicsState state)
		{
			// Account for any velocity induced by recent collisions.
			Vector2D prevLocalCenter = (_trackLocalCenter ? state.LocalCenter : (Vector2D)_pw.Body.LocalCenter);
			// Finds where the chosen local center lies in world space right now: the received
			// local center when tracked, otherwise the body's own, since untracked states carry a
			// zero LocalCenter.
			Vector2D prevWorldCenter = (Vector2D)_pw.Body.GetWorldPoint((Microsoft.Xna.Framework.Vector2)prevLocalCenter);

			// Position error is folded into velocity instead of moving the body: with a target
			// center (10,0), a current center (9,0) and a target velocity (2,0), LinearVelocity
			// becomes (3,0).
			_pw.LinearVelocity = state.LinearVelocity + (state.WorldCenter - prevWorldCenter);
			// Likewise, the angular velocity gains the angle from the current rotation to the
			// target rotation.
			_pw.AngularVelocity = (Angle)((float)state.AngularVelocity + (float)_pw.Rotation.AngleTo((Direction)state.Rotation));
		}

		protected override void WriteStateTo(PhysicsState state, BinaryWriter writer)
		{
			// Field order here is the wire format and must match ReadStateFrom: world center,
			// optional local center, rotation, linear velocity, then angular velocity.
			writer.Write(state.WorldCenter);
			if (_trackLocalCenter)
				writer.Write(state.LocalCenter);
			writer.Write(((Direction)state.Rotation).ToUInt16());
			writer.Write(state.LinearVelocity);
			writer.Write((float)state.AngularVelocity);
		}

		protected override PhysicsState ReadStateFrom(BinaryReader reader)
		{
			var state = new PhysicsState();
			state.WorldCenter = reader.ReadVector2D();
			// LocalCenter stays zero when untracked; SetCurrentState then reads the body's own
			// local center instead.
			if (_trackLocalCenter)
				state.LocalCenter = reader.ReadVector2D();
			else
				state.LocalCenter = Vector2D.Zero;
			state.Rotation = (Angle)Direction.FromUInt16(reader.ReadUInt16());
			state.LinearVelocity = reader.ReadVector2D();
			state.AngularVelocity = reader.ReadAngle();
			return state;
		}

		protected override PhysicsState LerpStates(PhysicsState fromState, PhysicsState toState, float t)
		{
			// fromState is a struct copy, so changing and returning it leaves the caller's value
			// untouched. Each field moves by t; for example, t = 0.25 from (0,0) toward (8,4)
			// gives (2,1).
			fromState.WorldCenter = Vector2D.Lerp(fromState.WorldCenter, toState.WorldCenter, t);
			if (_trackLocalCenter)
				fromState.LocalCenter = Vector2D.Lerp(fromState.LocalCenter, toState.LocalCenter, t);
			fromState.Rotation = (Angle)Direction.Lerp((Direction)fromState.Rotation, (Direction)toState.Rotation, t);
			fromState.LinearVelocity = Vector2D.Lerp(fromState.LinearVelocity, toState.LinearVelocity, t);
			fromState.AngularVelocity = Angle.Lerp(fromState.AngularVelocity, toState.AngularVelocity, t);
			return fromState;
		}

		protected override PhysicsState DiffStates(PhysicsState leftState, PhysicsState rightState)
		{
			// Field-by-field difference. UpdateState uses it as how far the remote estimate moved
			// this frame, and ReconcileStateTowards takes that as its delta.
			leftState.WorldCenter -= rightState.WorldCenter;
			if (_trackLocalCenter)
				leftState.LocalCenter -= rightState.LocalCenter;
			leftState.Rotation = (Angle)((float)leftState.Rotation - (float)rightState.Rotation);
			leftState.LinearVelocity -= rightState.LinearVelocity;
			leftState.AngularVelocity = (Angle)((float)leftState.AngularVelocity - (float)rightState.AngularVelocity);
			return leftState;
		}

		protected override PhysicsState ReconcileStateTowards(PhysicsState fromState, PhysicsState toState, PhysicsState delta)
		{
			// Each vector component is reconciled separately through Mathx.ReconcileToward, with
			// the matching component of the DiffStates result as its delta.
			fromState.WorldCenter.X = Mathx.ReconcileToward(fromState.WorldCenter.X, toState.WorldCenter.X, delta.WorldCenter.X);
			fromState.WorldCenter.Y = Mathx.ReconcileToward(fromState.WorldCenter.Y, toState.WorldCenter.Y, delta.WorldCenter.Y);
			if (_trackLocalCenter)
			{
				fromState.LocalCenter.X = Mathx.ReconcileToward(fromState.LocalCenter.X, toState.LocalCenter.X, delta.LocalCenter.X);
				fromState.LocalCenter.Y = Mathx.ReconcileToward(fromState.LocalCenter.Y, toState.LocalCenter.Y, delta.LocalCenter.Y);
			}
			fromState.Rotation = (Angle)((Direction)fromState.Rotation).ReconcileToward((Direction)toState.Rotation, (float)delta.Rotation);
			fromState.LinearVelocity.X = Mathx.ReconcileToward(fromState.LinearVelocity.X, toState.LinearVelocity.X, delta.LinearVelocity.X);
			fromState.LinearVelocity.Y = Mathx.ReconcileToward(fromState.LinearVelocity.Y, toState.LinearVelocity.Y, delta.LinearVelocity.Y);
			fromState.AngularVelocity = (Angle)Mathx.ReconcileToward((float)fromState.AngularVelocity, (float)toState.AngularVelocity, (float)delta.AngularVelocity);
			return fromState;
		}

		protected override PhysicsState ExtrapolateState(PhysicsState latestState, PhysicsState prevState, Time extrapolationTime, Time stateTimeDifference)
		{
			// Constant-velocity prediction: a center at (0,0) with velocity (4,2) and
			// extrapolationTime 0.5 moves to (2,1). Velocities are kept as they are, and the base
			// class caps the time at ExtrapolationLimit.
			latestState.WorldCenter += latestState.LinearVelocity * (float)extrapolationTime;
			latestState.Rotation = (Angle)((float)latestState.Rotation + (float)latestState.AngularVelocity * (float)extrapolationTime);
			return latestState;
		}
	}

	/*=========================================================================*/
	public partial struct PhysicsState
	{
		/*---------------------------------------------------------------------*/
		public PhysicsState(Geometry.Vector2D worldCenter, Geometry.Vector2D localCenter,
			Geometry.Angle rotation, Geometry.Vector2D linearVelocity, Geometry.Angle angularVelocity)
		{
			WorldCenter = worldCenter;
			LocalCenter = localCenter;
			Rotation = rotation;
			LinearVelocity = linearVelocity;
			AngularVelocity = angularVelocity;
		}

		/*---------------------------------------------------------------------*/
		public PhysicsState(ScenePhysicsWrapper pw)
		{
			if (pw == null)
				throw new ArgumentNullException("pw");
			WorldCenter = (Vector2D)pw.Body.WorldCenter;
			LocalCenter = (Vector2D)pw.Body.LocalCenter;
			Rotation = (Angle)pw.Rotation;
			LinearVelocity = pw.LinearVelocity;
			AngularVelocity = pw.AngularVelocity;
		}

		/*=====================================================================*/
		public override bool Equals(object obj) => obj is PhysicsState ? Equals((PhysicsState)obj) : false;
		public bool Equals(PhysicsState ps) =>
		    WorldCenter.Equals(ps.WorldCenter) &&
		    LocalCenter.Equals(ps.LocalCenter) &&
		    Rotation.Equals(ps.Rotation) &&
		    LinearVelocity.Equals(ps.LinearVelocity) &&
		    AngularVelocity.Equals(ps.AngularVelocity);

		public override int GetHashCode()
		{
		    int hc = 17;
		    hc = hc * 23 + WorldCenter.GetHashCode();
		    hc = hc * 23 + LocalCenter.GetHashCode();
		    hc = hc * 23 + Rotation.GetHashCode();
		    hc = hc * 23 + LinearVelocity.GetHashCode();
		    hc = hc * 23 + AngularVelocity.GetHashCode();
		    return hc;
		}

		public override string ToString()
		{
			return string.Format(
				"{{WorldCenter={0},LocalCenter={1},Rotation={2},LinearVelocity={3},AngularVelocity={4}}}",
				WorldCenter, LocalCenter, Rotation, LinearVelocity, AngularVelocity);
		}

		public static bool operator ==(PhysicsState ps1, PhysicsState ps2) => ps1.Equals(ps2);
		public static bool operator !=(PhysicsState ps1, PhysicsState ps2) => !ps1.Equals(ps2);
	}
}
