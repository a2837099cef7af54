using System;
using System.Linq;
using Halfling.Geometry;

namespace Halfling.Scene.Dim2
{
    /// <summary> Stores the position, orientation, and physics information for a physics body. </summary>
    public struct PhysicsState : IEquatable<PhysicsState>
    {
        /// <summary> The WorldCenter position of the object. </summary>
        public Vector2D WorldCenter;
        /// <summary> The LocalCenter of the object (the center of gravity). </summary>
        public Vector2D LocalCenter;
        /// <summary> The rotation of the object. </summary>
        public Angle Rotation;
        /// <summary> The linear velocity of the object (units by seconds). </summary>
        public Vector2D LinearVelocity;
        /// <summary> The angular velocity of the object (in radians per second). </summary>
        public Angle AngularVelocity;

        /// <summary> Constructs a PhysicsState manually. </summary>
        public PhysicsState(Vector2D worldCenter, Vector2D localCenter, Angle rotation, Vector2D linearVelocity, Angle angularVelocity) {
            WorldCenter = worldCenter;
            LocalCenter = localCenter;
            Rotation = rotation;
            LinearVelocity = linearVelocity;
            AngularVelocity = angularVelocity;
        }
        /// <summary> Constructs a PhysicsState from an existing <see cref="PhysicsWrapper"/>. </summary>
        /// <param name="pw"> The PhysicsWrapper to read positional and velocity information from. </param>
        public PhysicsState(PhysicsWrapper pw) {
            if (pw == null) {
                throw new ArgumentNullException("pw");
            }
            WorldCenter = pw.Body.WorldCenter;
            LocalCenter = pw.Body.LocalCenter;
            Rotation = pw.Rotation;
            LinearVelocity = pw.LinearVelocity;
            AngularVelocity = pw.AngularVelocity;
        }

        /// <summary> Determines if this and another object are equal. </summary>
        public override bool Equals(object obj) {
            return obj is PhysicsState && Equals((PhysicsState)obj);
        }
        /// <summary> Determines if this and the given <see cref="PhysicsState"/> are equal. </summary>
        public bool Equals(PhysicsState ps) {
            return this.WorldCenter == ps.WorldCenter &&
                this.LocalCenter == ps.LocalCenter &&
                this.Rotation == ps.Rotation &&
                this.LinearVelocity == ps.LinearVelocity &&
                this.AngularVelocity == ps.AngularVelocity;
        }
        /// <summary> Obtains a hash code for the physics state. </summary>
        public override int GetHashCode() {
            int hash = 17;
            hash = hash * 23 + WorldCenter.GetHashCode();
            hash = hash * 23 + LocalCenter.GetHashCode();
            hash = hash * 23 + Rotation.GetHashCode();
            hash = hash * 23 + LinearVelocity.GetHashCode();
            hash = hash * 23 + AngularVelocity.GetHashCode();
            return hash;
        }
        /// <summary> Displays a string representation of the physics state. </summary>
        public override string ToString() {
            return string.Format("{{WorldCenter={0},LocalCenter={1},Rotation={2},LinearVelocity={3},AngularVelocity={4}}}",
                WorldCenter, LocalCenter, Rotation, LinearVelocity, AngularVelocity);
        }
        /// <summary> Determines if two objects are equal. </summary>
        public static bool operator ==(PhysicsState ps1, PhysicsState ps2) {
            return ps1.Equals(ps2);
        }
        /// <summary> Determines if two objects are not equal. </summary>
        public static bool operator !=(PhysicsState ps1, PhysicsState ps2) {
            return !ps1.Equals(ps2);
        }
    }
}
