/*
 * Keeps a scene node's location, rotation and scale in step across the network through the
 * SceneStateNetworker hooks, with TransformState as the state. Every hook tests the same
 * _persistFlags bits, so an unselected component is never written, read, blended, reconciled or
 * applied. UpdateState runs once per frame with the clock's delta time. ExtrapolateState is not
 * overridden, so while extrapolating the base class keeps the latest received transform unchanged.
 */
using System;
using System.IO;
using Halfling.Timing;
using Halfling.Network;
using Halfling.Geometry;

namespace Halfling.Scene.Dim2.Networking
{
	public partial class SceneTransformNetworker : SceneStateNetworker<TransformState>
	{
		/*=====================================================================*/
		public int UpdateBucket { get => base.UpdateBucket; set => base.UpdateBucket = value; }

		/*---------------------------------------------------------------------*/
		public SceneTransformNetworker(MessengerID ownerID, int? objectIndex,
			TransformPersistFlags persistFlags = TransformPersistFlags.Default)
			: base(ownerID, objectIndex)
		{
			// _persistFlags fixes which fields go on the wire, so sender and receivers need the
			// same flags for ReadStateFrom to stay aligned with WriteStateTo.
			_persistFlags = persistFlags;
		}

		/*=====================================================================*/
		protected override void Update(SceneRoot root)
		{
			// The scene clock's delta time becomes UpdateState's deltaTime for the correction
			// blend.
			UpdateState((float)root.Clock.DeltaTime);
		}

		protected override TransformState GetCurrentState()
		{
			return new TransformState(Node);
		}

		protected override void SetCurrentState(TransformState state)
		{
			// Assigns the node directly, so the node jumps to the blended state. Unselected
			// components keep whatever the node already has.
			if ((_persistFlags & TransformPersistFlags.Location) != 0)
				Node.Location = state.Location;
			if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
				Node.Rotation = (Direction)state.Rotation;
			if ((_persistFlags & TransformPersistFlags.Scale) != 0)
				Node.Scale = state.Scale;
		}

		protected override void WriteStateTo(TransformState state, System.IO.BinaryWriter writer)
		{
			if ((_persistFlags & TransformPersistFlags.Location) != 0)
				writer.Write(state.Location);
			if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
				writer.Write(((Direction)state.Rotation).ToUInt16());
			if ((_persistFlags & TransformPersistFlags.Scale) != 0)
				writer.Write(state.Scale);
		}

		protected override TransformState ReadStateFrom(BinaryReader reader)
		{
			var state = new TransformState();
			// Unselected fields are zeroed, including Scale. This does no harm because
			// SetCurrentState and the other hooks skip those fields.
			if ((_persistFlags & TransformPersistFlags.Location) != 0)
				state.Location = reader.ReadVector2D();
			else
				state.Location = Vector2D.Zero;
			if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
				state.Rotation = (Angle)Direction.FromUInt16(reader.ReadUInt16());
			else
				state.Rotation = Angle.Zero;
			if ((_persistFlags & TransformPersistFlags.Scale) != 0)
				state.Scale = reader.ReadVector2D();
			else
				state.Scale = Vector2D.Zero;
			return state;
		}

		protected override TransformState LerpStates(TransformState fromState, TransformState toState, float t)
		{
			// Struct copy, so mutating fromState does not affect the caller. With Location
			// selected and t = 0.5, (0,0) toward (4,2) gives (2,1).
			if ((_persistFlags & TransformPersistFlags.Location) != 0)
				fromState.Location = Vector2D.Lerp(fromState.Location, toState.Location, t);
			if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
				fromState.Rotation = (Angle)Direction.Lerp((Direction)fromState.Rotation, (Direction)toState.Rotation, t);
			if ((_persistFlags & TransformPersistFlags.Scale) != 0)
				fromState.Scale = Vector2D.Lerp(fromState.Scale, toState.Scale, t);
			return fromState;
		}

		protected override TransformState DiffStates(TransformState leftState, TransformState rightState)
		{
			if ((_persistFlags & TransformPersistFlags.Location) != 0)
				leftState.Location -= rightState.Location;
			// The rotation difference is the angle turned from rightState to leftState via
			// AngleTo, not a raw subtraction.
			if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
				leftState.Rotation = ((Direction)rightState.Rotation).AngleTo((Direction)leftState.Rotation);
			if ((_persistFlags & TransformPersistFlags.Scale) != 0)
				leftState.Scale -= rightState.Scale;
			return leftState;
		}

		protected override TransformState ReconcileStateTowards(TransformState fromState, TransformState toState, TransformState delta)
		{
			if ((_persistFlags & TransformPersistFlags.Location) != 0)
			{
				// X and Y are reconciled independently, each using its own component of the
				// DiffStates result as the delta.
				fromState.Location.X = Mathx.ReconcileToward(fromState.Location.X, toState.Location.X, delta.Location.X);
				fromState.Location.Y = Mathx.ReconcileToward(fromState.Location.Y, toState.Location.Y, delta.Location.Y);
			}
			if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
			{
				fromState.Rotation = (Angle)((Direction)fromState.Rotation).ReconcileToward((Direction)toState.Rotation, (float)delta.Rotation);
			}
			if ((_persistFlags & TransformPersistFlags.Scale) != 0)
			{
				fromState.Scale.X = Mathx.ReconcileToward(fromState.Scale.X, toState.Scale.X, delta.Scale.X);
				fromState.Scale.Y = Mathx.ReconcileToward(fromState.Scale.Y, toState.Scale.Y, delta.Scale.Y);
			}
			return fromState;
		}
	}

	/*=========================================================================*/
	public partial struct TransformState
	{
		/*---------------------------------------------------------------------*/
		public TransformState(Geometry.Vector2D location, Geometry.Angle rotation, Geometry.Vector2D scale)
		{
			Location = location;
			Rotation = rotation;
			Scale = scale;
		}

		/*---------------------------------------------------------------------*/
		public TransformState(SceneNode node)
		{
			// Snapshots the node's transform properties; a null node throws.
			if (node == null)
				throw new ArgumentNullException("node");
			Location = node.Location;
			Rotation = (Angle)node.Rotation;
			Scale = node.Scale;
		}

		/*=====================================================================*/
		public override bool Equals(object obj) => obj is TransformState ? Equals((TransformState)obj) : false;
		/// <summary>
		/// Exact equality over all three fields. GetHashCode mixes the same three fields, so equal
		/// states hash equally.
		/// </summary>
		public bool Equals(TransformState ts) => Location.Equals(ts.Location) && Rotation.Equals(ts.Rotation) && Scale.Equals(ts.Scale);

		public override int GetHashCode()
		{
		    int hc = 17;
		    hc = hc * 23 + Location.GetHashCode();
		    hc = hc * 23 + Rotation.GetHashCode();
		    hc = hc * 23 + Scale.GetHashCode();
		    return hc;
		}

		public override string ToString()
		{
			return string.Format(
				"{{Location={0},Rotation={1},Scale={2}}}",
				Location, Rotation, Scale);
		}

		public static bool operator ==(TransformState ts1, TransformState ts2) => ts1.Equals(ts2);
		public static bool operator !=(TransformState ts1, TransformState ts2) => !ts1.Equals(ts2);
	}
}
