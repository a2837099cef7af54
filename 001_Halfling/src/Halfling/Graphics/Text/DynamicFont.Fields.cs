using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using Halfling.Geometry;
using Halfling.Graphics.Atlasing;

namespace Halfling.Graphics.Text
{
	public partial class DynamicFont
	{
		#region Fields

		private readonly DynamicTextureAtlas<AtlasKey> _atlas;
		private readonly bool _leaveTextureUndisposed;
		private readonly bool _leaveFamilyUndisposed;
		private readonly PrivateFontCollection _fontCollection;
		private readonly FontFamily _family;
		private readonly Dictionary<AtlasKey, GlyphInfo> _glyphs;
		private readonly Dictionary<(int, FontStyle), FontInfo> _sysFonts;

		#endregion

		#region Properties

		/// <summary>
		/// The font widgets and text renderers use when none is given (the app sets it at start-up).
		/// </summary>
		public static DynamicFont Default { get; set; }

		/// <summary>
		/// The render passes (each with its glyph effects); no passes means one plain pass.
		/// </summary>
		public List<FontRenderPass> Passes { get; private set; }

		#endregion

		#region Nested

		private partial class GlyphInfo
		{
			public Rect UVRect { get; }
			public IntVector2D BaseSize { get; }
			public GlyphPadding EffectPadding { get; }
		}

		private partial class FontInfo
		{
			public Dictionary<(char, char), int> KerningPairs { get; }
			public Font Font { get; }
			public int LineHeight { get; }
		}

		public partial struct AtlasKey
		{
			public readonly char Char;
			public readonly int Pass;
			public readonly DynamicFont DynamicFont;
			public readonly int PixelSize;
			public readonly FontStyle Style;
		}

		#endregion
	}

	public partial class DynamicFontDeserializer
	{
		private readonly GraphicsManager _gfx;
	}
}
