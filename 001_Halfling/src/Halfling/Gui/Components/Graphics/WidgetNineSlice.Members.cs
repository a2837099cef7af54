/*
 * Holds the fields and sprite properties of a nine-slice: nine SimpleRectProvider fields and nine
 * GuiSprite properties in matching order, plus an inner and a provided rect provider, a
 * desired-size provider, a cached outer rect, a refresh flag and the current rect provider. Every
 * field is readonly except the outer rect, the refresh flag and the rect provider.
 */
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui.Components.Graphics
{
	// State and sprite properties of the nine-slice whose members are in
	// Halfling/src/HalflingGuiCore/Components/Graphics/WidgetNineSlice.cs.
	public partial class WidgetNineSlice
	{
		#region Fields

		private readonly SimpleRectProvider _tlRect;
		private readonly SimpleRectProvider _topRect;
		private readonly SimpleRectProvider _trRect;
		private readonly SimpleRectProvider _leftRect;
		private readonly SimpleRectProvider _centerRect;
		private readonly SimpleRectProvider _rightRect;
		private readonly SimpleRectProvider _blRect;
		private readonly SimpleRectProvider _bottomRect;
		private readonly SimpleRectProvider _brRect;
		private readonly SimpleRectProvider _innerRectProvider;
		private readonly SimpleRectProvider _providedRectProvider;
		private readonly SimpleDesiredSizeProvider _desiredSizeProvider;
		private Rect _outerRect;
		private bool _needsRefresh;
		private IRectProvider p_rectProvider;

		#endregion

		#region Sprites

		/// <summary>
		/// The sprite setters are private, so outside code can read and change each sprite but
		/// cannot replace it; only members of WidgetNineSlice can assign a sprite.
		/// </summary>
		public GuiSprite TopLeftSprite { get; private set; }
		public GuiSprite TopSprite { get; private set; }
		public GuiSprite TopRightSprite { get; private set; }
		public GuiSprite LeftSprite { get; private set; }
		public GuiSprite CenterSprite { get; private set; }
		public GuiSprite RightSprite { get; private set; }
		public GuiSprite BottomLeftSprite { get; private set; }
		public GuiSprite BottomSprite { get; private set; }
		public GuiSprite BottomRightSprite { get; private set; }

		#endregion
	}
}
