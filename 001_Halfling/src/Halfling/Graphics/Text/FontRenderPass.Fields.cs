using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Serialization;

namespace Halfling.Graphics.Text
{
	public partial class FontRenderPass
	{
		#region Properties

		/// <summary>
		/// Effects applied, in order, to the glyph images of this pass (strokes, colors, shadows...).
		/// </summary>
		[Serialize(Optional = true)]
		public List<IFontEffect> Effects { get; set; }

		/// <summary>
		/// Offset of this pass's glyphs, in multiples of the pixel size (e.g. a drop shadow pass).
		/// </summary>
		[Serialize(Optional = true)]
		public Vector2D SizeRelativeOffset { get; set; }

		#endregion
	}
}
