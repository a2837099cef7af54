/*
 * Describes something that can be targeted: its position, motion, drag, whether it is alive, and
 * whether it is hostile to a given Ship.
 */
using Halfling.Geometry;
using ZennoVik.Ships;

namespace ZennoVik.Game
{
	interface ITarget
	{
		Vector2D WorldCenter { get; }
		Vector2D WorldVelocity { get; }
		Angle AngularVelocity { get; }
		Vector2D WorldCenterOfMass { get; }
		float LinearDrag { get; }
		float AngularDrag { get; }
		bool IsAlive { get; }
		bool IsEnemiesWith(Ship ship);
	}
}
