using Halfling.Serialization;

namespace Halfling.Graphics.Text
{
	public partial class ColorFontEffect
	{
		#region Properties

		/// <summary>
		/// The colour the glyph pixels take; each pixel keeps its coverage (alpha) scaled by this colour's alpha.
		/// </summary>
		[Serialize]
		public IntColor Color { get; set; } = IntColor.White;

		#endregion
	}
}
