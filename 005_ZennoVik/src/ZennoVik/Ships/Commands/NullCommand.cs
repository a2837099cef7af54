/*
 * Used when the command queue is empty. It always counts as satisfied, starts the next command at
 * the ship's world center, and on each fixed update asks the thrusters for a zero target before
 * committing the activation levels.
 */
using Halfling.Geometry;

namespace ZennoVik.Ships.Commands
{
    class NullCommand : Command
    {
        public NullCommand(Ship ship)
            : base(ship)
        {
        }

        public override bool IsSatisfied()
        {
            return true;
        }

        public override Vector2D GetNextCommandOrigin(
            Vector2D prevCommandOrigin)
        {
            return Ship.WorldCenter;
        }

        public override void SetThrusterActivations()
        {
            Ship.Thrusters.CalculateDesiredSRV(Vector3D.Zero);
            Ship.Thrusters.CommitActivationLevels();
        }

        protected override Command CloneSubclass()
        {
            return new NullCommand(Ship);
        }

        protected override BaseCommandRules GetCommandRules() => null;
    }
}
