/*
 * Supplies ScrollBoxes styled as plain scroll regions. The 100 by 100 template draws no nine-slice
 * pieces and pads children by 2. Both scroll bars are set to show when needed, and the bars' own
 * active flags are switched off.
 */
using Halfling.Geometry;

namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a ScrollBox, but with appearance/layout that makes it act as a scroll region.
	/// </summary>
	public class ScrollRegionType : IQuickWidgetType<ScrollBox<Widget>>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of ScrollRegionType.
		/// </summary>
		public static readonly ScrollRegionType Instance;

		private static ScrollBox p_defaultScrollRegion;
		
		#endregion

		#region Static Properties

		public static ScrollBox DefaultScrollRegion
		{
			get
			{
				if (p_defaultScrollRegion == null)
				{
					p_defaultScrollRegion = new ScrollBox(ScrollBox.Default);
					p_defaultScrollRegion.Width = 100;
					p_defaultScrollRegion.Height = 100;
					// With no nine-slice flags, none of the box's frame pieces are drawn.
					p_defaultScrollRegion.NineSlice.Flags = NineSliceFlags.None;
					p_defaultScrollRegion.Children.WidgetPadding = new Vector2D(2, 2);
					// Both axes use WhenNeeded, so scroll bar visibility follows the content
					// rather than being fixed.
					p_defaultScrollRegion.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;
					p_defaultScrollRegion.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;
					// The scroll bars' SelfActive flags are set to false on the template alongside
					// the WhenNeeded settings.
					p_defaultScrollRegion.HorizontalScrollBar.SelfActive = false;
					p_defaultScrollRegion.VerticalScrollBar.SelfActive = false;
				}

				return p_defaultScrollRegion;
			}
			set
			{				
				p_defaultScrollRegion = value;
			}
		}

		#endregion


		private ScrollRegionType()
		{
			

		}

		#region QuickWidgetType

		public ScrollBox<Widget> Create()
		{
			return new ScrollBox(DefaultScrollRegion);
		}

		#endregion
		
		/// <summary>
		/// A separate Instance from ScrollBoxType's, so scroll regions and scroll boxes never match
		/// each other during reuse.
		/// </summary>
		static ScrollRegionType()
		{
			Instance = new ScrollRegionType();
		}
	}
}
