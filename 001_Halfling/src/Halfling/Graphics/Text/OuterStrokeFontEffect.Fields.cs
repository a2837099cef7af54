using Halfling.Serialization;

namespace Halfling.Graphics.Text
{
	internal partial class OuterStrokeFontEffect : IFontEffect
	{
		#region Properties

		/// <summary>
		/// The colour of the stroke.
		/// </summary>
		[Serialize]
		public IntColor Color { get; set; } = IntColor.Black;

		/// <summary>
		/// Exponent of the stroke's fade from the glyph edge outwards (1 fades linearly).
		/// </summary>
		[Serialize(Optional = true)]
		public float Falloff { get; set; } = 1f;

		/// <summary>
		/// Stroke thickness in multiples of the font size; added to <see cref="AbsoluteThickness"/>.
		/// </summary>
		[Serialize(Optional = true)]
		public float RelativeThickness { get; set; }

		/// <summary>
		/// Stroke thickness in pixels; added to <see cref="RelativeThickness"/> times the font size.
		/// </summary>
		[Serialize(Optional = true)]
		public float AbsoluteThickness { get; set; }

		#endregion
	}
}
