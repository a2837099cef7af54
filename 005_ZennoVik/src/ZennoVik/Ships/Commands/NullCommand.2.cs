/*
 * Represents an idle order that always counts as done, starts the next command at the ship center
 * and holds the ship still.
 */
using Halfling.Geometry;
using Halfling.Messaging;

namespace ZennoVik.Ships.Commands
{
    class NullCommand : Command
    {
        public NullCommand(Ship ship) : base(ship) { }

        /// <inheritdoc/>
        public override bool IsSatisfied()
        {
            return true;
        }

        public override Vector2D GetNextCommandOrigin(Vector2D prevCommandOrigin)
        {
            return Ship.Center;
        }

        public override void SetThrusterActivations()
        {
            // A zero desired velocity asks the thrusters to stop motion, and committing applies
            // the computed levels.
            Ship.Thrusters.CalculateDesiredSRV(Vector3D.Zero);
            Ship.Thrusters.CommitActivationLevels();
        }

        protected override Command CloneSubclass()
        {
            return new NullCommand(Ship);
        }
    }
}
