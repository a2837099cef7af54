using System;
using System.IO;
using Halfling.Geometry;
using Halfling.Network;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Controls the transform (location, rotation, scale) of a node over the network.
    /// </summary>
    public class TransformNetworker : StateNetworker<TransformState>
    {
        // Private Fields

        private readonly TransformPersistFlags _persistFlags;

        // Constructors

        /// <summary>
        /// Initializes a new instance of TransformNetworker.
        /// </summary>
        /// <param name="ownerID">The node ID of the owner.</param>
        /// <param name="objectIndex">The hashed identity of this state object, or null for a null identity.</param>
        /// <param name="persistFlags">Specifies which aspects of state should persist (should be distributed in the network).</param>
        public TransformNetworker(int ownerID, int? objectIndex,
            TransformPersistFlags persistFlags = TransformPersistFlags.Default)
            : base(ownerID, objectIndex)
        {
            _persistFlags = persistFlags;
        }

        // Protected Methods
        protected override void Update(SceneRoot root)
        {
            UpdateState((float)root.Clock.DeltaTime);
        }
        protected override TransformState GetCurrentState()
        {
            return new TransformState(Node);
        }
        protected override void SetCurrentState(TransformState state)
        {
            if ((_persistFlags & TransformPersistFlags.Location) != 0)
                Node.Location = state.Location;
            if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
                Node.Rotation = state.Rotation;
            if ((_persistFlags & TransformPersistFlags.Scale) != 0)
                Node.Scale = state.Scale;
        }
        protected override void WriteStateTo(TransformState state, BinaryWriter writer)
        {
            if ((_persistFlags & TransformPersistFlags.Location) != 0)
                state.Location.Write(writer);
            if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
                writer.Write(((Direction)state.Rotation).ToUInt16());
            if ((_persistFlags & TransformPersistFlags.Scale) != 0)
                state.Scale.Write(writer);
        }
        protected override TransformState ReadStateFrom(BinaryReader reader)
        {
            TransformState s;

            if ((_persistFlags & TransformPersistFlags.Location) != 0)
                s.Location = reader.ReadVector2D();
            else
                s.Location = Vector2D.Zero;

            if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
                s.Rotation = (Angle)Direction.FromUInt16(reader.ReadUInt16());
            else
                s.Rotation = Angle.Zero;

            if ((_persistFlags & TransformPersistFlags.Scale) != 0)
                s.Scale = reader.ReadVector2D();
            else
                s.Scale = Vector2D.Zero;

            return s;
        }
        protected override TransformState LerpStates(TransformState fromState, TransformState toState, float t)
        {
            if ((_persistFlags & TransformPersistFlags.Location) != 0)
                fromState.Location = Vector2D.Lerp(fromState.Location, toState.Location, t);
            if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
                fromState.Rotation = (Angle)Direction.Lerp(fromState.Rotation, toState.Rotation, t);
            if ((_persistFlags & TransformPersistFlags.Scale) != 0)
                fromState.Scale = Vector2D.Lerp(fromState.Scale, toState.Scale, t);

            return fromState;
        }
        protected override TransformState DiffStates(TransformState leftState, TransformState rightState)
        {
            if ((_persistFlags & TransformPersistFlags.Location) != 0)
                leftState.Location -= rightState.Location;
            if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
                leftState.Rotation = ((Direction)rightState.Rotation).AngleTo(leftState.Rotation);
            if ((_persistFlags & TransformPersistFlags.Scale) != 0)
                leftState.Scale -= rightState.Scale;

            return leftState;
        }
        protected override TransformState ReconcileStateTowards(TransformState fromState, TransformState toState, TransformState delta)
        {
            if ((_persistFlags & TransformPersistFlags.Location) != 0)
            {
                fromState.Location.X = Mathx.ReconcileToward(fromState.Location.X, toState.Location.X, delta.Location.X);    // Approach
                fromState.Location.Y = Mathx.ReconcileToward(fromState.Location.Y, toState.Location.Y, delta.Location.Y);       // Approach
            }
            if ((_persistFlags & TransformPersistFlags.Rotation) != 0)
                fromState.Rotation = (Angle)((Direction)fromState.Rotation).ReconcileToward(toState.Rotation, delta.Rotation);   // Approach
            if ((_persistFlags & TransformPersistFlags.Scale) != 0)
            {
                fromState.Scale.X = Mathx.ReconcileToward(fromState.Scale.X, toState.Scale.X, delta.Scale.X);            // Approach
                fromState.Scale.Y = Mathx.ReconcileToward(fromState.Scale.Y, toState.Scale.Y, delta.Scale.Y);               // Approach
            }

            return fromState;
        }
    }

    /// <summary>
    /// Represents the state of a transform.
    /// </summary>
    public struct TransformState : IEquatable<TransformState>
    {
        /// <summary>
        /// The location of the node.
        /// </summary>
        public Vector2D Location;

        /// <summary>
        /// The rotation of the node.
        /// </summary>
        public Angle Rotation;

        /// <summary>
        /// The scale of the node.
        /// </summary>
        public Vector2D Scale;

        /// <summary>
        /// Initializes a new instance of TransformState.
        /// </summary>
        /// <param name="location">The location of the node.</param>
        /// <param name="rotation">The rotation of the node.</param>
        /// <param name="scale">The scale of the node.</param>
        public TransformState(Vector2D location, Angle rotation, Vector2D scale)
        {
            Location = location;
            Rotation = rotation;
            Scale = scale;
        }

        /// <summary>
        /// Initializes a new instance of TransformState.
        /// </summary>
        /// <param name="node">The node from which to read the initial state.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is null.</exception>
        public TransformState(Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            Location = node.Location;
            Rotation = node.Rotation;
            Scale = node.Scale;
        }

        // Overrides

        /// <summary>
        /// Determines whether the specified object is equal to the instance.
        /// </summary>
        /// <param name="obj">The object to be tested.</param>
        /// <returns>True if the objects are equal; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            return obj is TransformState && Equals((TransformState)obj);
        }

        /// <summary>
        /// Gets a hash code for the instance.
        /// </summary>
        /// <returns>A hash code for the instance.</returns>
        public override int GetHashCode()
        {
            int result = 17;
            result = result * 23 + Location.GetHashCode();
            result = result * 23 + Rotation.GetHashCode();
            result = result * 23 + Scale.GetHashCode();
            return result;
        }

        /// <summary>
        /// Gets a string representation of the instance.
        /// </summary>
        /// <returns>A string representation of the instance.</returns>
        public override string ToString()
        {
            return String.Format("{{Location={0},Rotation={1},Scale={2}}}", Location, Rotation, Scale);
        }

        /// <summary>
        /// Determines whether a TransformState instance is equal to this instance.
        /// </summary>
        /// <param name="ts">The instance to compare to this instance.</param>
        /// <returns>True if the instances are equivalent, false otherwise.</returns>
        public bool Equals(TransformState ts)
        {
            return Location == ts.Location && Rotation == ts.Rotation && Scale == ts.Scale;
        }

        /// <summary>
        /// Determines whether a TransformState instance is equal to another TransformState instance.
        /// </summary>
        /// <param name="ts1">The first instance to compare.</param>
        /// <param name="ts2">The second instance to compare.</param>
        /// <returns>True if the instances are equivalent, false otherwise.</returns>
        public static bool operator ==(TransformState ts1, TransformState ts2)
        {
            return ts1.Equals(ts2);
        }

        /// <summary>
        /// Determines whether a TransformState instance is not equal to another TransformState instance.
        /// </summary>
        /// <param name="ts1">The first instance to compare.</param>
        /// <param name="ts2">The second instance to compare.</param>
        /// <returns>True if the instances are not equivalent, false otherwise.</returns>
        public static bool operator !=(TransformState ts1, TransformState ts2)
        {
            return !ts1.Equals(ts2);
        }
    }
}
