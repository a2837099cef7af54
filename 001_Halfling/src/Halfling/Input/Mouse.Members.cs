using Halfling.Geometry;

namespace Halfling.Input
{
	public abstract partial class Mouse
	{
		private readonly InputManager _im;

		/// <summary>Moves the cursor to the given location in the window.</summary>
		public abstract void SetLocation(IntVector2D loc);

		/// <summary>Keeps the cursor inside the window.</summary>
		public abstract void Trap();

		/// <summary>Keeps the cursor inside the given area of the window.</summary>
		public abstract void Trap(IntRect area);

		/// <summary>Lets the cursor leave the window again.</summary>
		public abstract void Untrap();
	}
}
