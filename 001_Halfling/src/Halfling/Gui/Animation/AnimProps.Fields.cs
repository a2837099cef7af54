using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui.Animation
{
	public static partial class AnimProps
	{
		#region Widget Properties

		/// <summary>The X of the widget's render location offset.</summary>
		public static readonly IAnimPropertyType XOffset;

		/// <summary>The Y of the widget's render location offset.</summary>
		public static readonly IAnimPropertyType YOffset;

		/// <summary>The X of the widget's render scale factor.</summary>
		public static readonly IAnimPropertyType XScale;

		/// <summary>The Y of the widget's render scale factor.</summary>
		public static readonly IAnimPropertyType YScale;

		/// <summary>The widget's render rotation.</summary>
		public static readonly IAnimPropertyType Rotation;

		/// <summary>The red channel of the widget's render color scale.</summary>
		public static readonly IAnimPropertyType Red;

		/// <summary>The green channel of the widget's render color scale.</summary>
		public static readonly IAnimPropertyType Green;

		/// <summary>The blue channel of the widget's render color scale.</summary>
		public static readonly IAnimPropertyType Blue;

		/// <summary>The alpha channel of the widget's render color scale.</summary>
		public static readonly IAnimPropertyType Alpha;

		#endregion

		#region Nested Type Fields

		public partial class DelegatingPropertyType : IAnimPropertyType
		{
			private readonly GetCurrentValueCallback _getCurrentValue;
			private readonly SetValueCallback _setValue;
		}

		public partial class GuiSpriteVertexRed : IAnimPropertyType
		{
			private static readonly int BASE_HASH;
			private readonly GuiSprite _guiSprite;
		}

		public partial class GuiSpriteVertexGreen : IAnimPropertyType
		{
			private static readonly int BASE_HASH;
			private readonly GuiSprite _guiSprite;
		}

		public partial class GuiSpriteVertexBlue : IAnimPropertyType
		{
			private static readonly int BASE_HASH;
			private readonly GuiSprite _guiSprite;
		}

		public partial class GuiSpriteVertexAlpha : IAnimPropertyType
		{
			private static readonly int BASE_HASH;
			private readonly GuiSprite _guiSprite;
		}

		#endregion
	}
}
