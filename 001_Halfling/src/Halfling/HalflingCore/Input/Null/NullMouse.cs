/*
 * Mouse that reports no input: Location only changes when set, velocities are zero, no button is
 * ever down, and polling, trapping and key emulation do nothing. Debug text is just the type name.
 */
using Halfling.Geometry;

namespace Halfling.Input.Null
{
	public class NullMouse : Mouse
	{
		public override IntVector2D Location { get; set; }
		public override IntVector2D Velocity { get { return IntVector2D.Zero; } }
		public override int WheelVelocity { get { return 0; } }

		public override void Poll()
		{
		}

		public override bool ButtonIsDown(MouseButton b)
		{
			return false;
		}

		public override bool ButtonWasDown(MouseButton b)
		{
			return false;
		}

		public override void Trap()
		{
		}

		public override void Trap(IntRect area)
		{
		}

		public override void Untrap()
		{
		}

		public override string GetDebugText()
		{
			return $"{GetType().Name}\n";
		}

		public override void EmulateButtonWithKey(MouseButton emulatedButton, MouseButton substituteButton, Keyboard kb, bool exclusiveModifiers, params Key[] keys)
		{
		}
	}
}
