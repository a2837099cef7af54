using Halfling.Geometry;

namespace Halfling.Gui
{
	/// <summary>
	/// Provides scaling extension methods
	/// </summary>
	internal static class Scaling
	{
		/// <summary>
		/// Returns a copy of the current location, scaled by the specified amount.
		/// </summary>
		/// <param name="loc">The location to return a scaled copy of.</param>
		/// <param name="scale">The scale factors.</param>
		/// <returns>A copy of the current location scaled by the specified amount.</returns>
		public static IntVector2D Scaled(this IntVector2D loc, Vector2D scale)
		{
			return new IntVector2D((int)(loc.X * scale.X), (int)(loc.Y * scale.Y));
		}
		/// <summary>
		/// Returns a scaled copy of the given rect.
		/// </summary>
		/// <param name="pos">The rect to scale.</param>
		/// <param name="scale">The scale factors.</param>
		/// <returns>A copy of the current rect scaled by the specified amount.</returns>
		public static IntRect Scaled(this IntRect pos, Vector2D scale)
		{
			return IntRect.FromEdges((int)((float)pos.Left * scale.X),
										  (int)((float)pos.Top * scale.Y),
										  (int)((float)pos.Right * scale.X),
										  (int)((float)pos.Bottom * scale.Y));
		}
	}
}
