using Halfling.Graphics;
using Halfling.Serialization;

namespace ZennoVik.Game
{
	/// <summary>
	/// Describes the the dimensions and display of the in-game construction grid.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class GridRules
	{
		/// <summary>
		/// When viewing the entire grid, how many grid squares (in inches) should appear across
		/// the viewpoint.
		/// </summary>
		[Serial] public int DesiredLinesAcross = 4;

		/// <summary>
		/// As considerably more than <see cref="DesiredLinesAcross"/> squares appear on the screen,
		/// the scale and density of the grid increases by this factor.
		/// </summary>
		[Serial] public int ResolutionIncrementFactor = 2;

		/// <summary>
		/// The color to use when drawing the grid.
		/// </summary>
		[Serial] public Color LineColor;
	}
}
