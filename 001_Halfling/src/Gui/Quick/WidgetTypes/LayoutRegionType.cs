/*
 * Supplies LayoutBoxes configured as plain layout regions. The template has no nine-slice pieces,
 * pads children by 2 on each axis and auto-sizes in both directions. No fixed size is set.
 */
using Halfling.Geometry;

namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a Widget.
	/// </summary>
	public class LayoutRegionType : IQuickWidgetType<LayoutBox<Widget, Widget>>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of LayoutRegionType.
		/// </summary>
		public static readonly LayoutRegionType Instance;

		private static LayoutBox p_defaultLayoutRegion;
		
		#endregion

		#region Static Properties

		public static LayoutBox DefaultLayoutRegion
		{
			get
			{
				if (p_defaultLayoutRegion == null)
				{
					p_defaultLayoutRegion = new LayoutBox(LayoutBox.Default);					
					// Clearing every nine-slice flag leaves the region without the box's frame
					// pieces.
					p_defaultLayoutRegion.NineSlice.Flags = NineSliceFlags.None;
					p_defaultLayoutRegion.Children.WidgetPadding = new Vector2D(2, 2);
					// Auto-sizing on both axes is enabled, so no Width or Height is given here.
					p_defaultLayoutRegion.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
					p_defaultLayoutRegion.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
				}

				return p_defaultLayoutRegion;
			}
			set
			{				
				p_defaultLayoutRegion = value;
			}
		}

		#endregion


		private LayoutRegionType()
		{
			

		}

		
		#region QuickWidgetType

		public LayoutBox<Widget, Widget> Create()
		{
			return new LayoutBox(DefaultLayoutRegion);
		}

		#endregion
		
		/// <summary>
		/// The Instance made here is the reference that QuickWidgetManager matches when reusing
		/// regions.
		/// </summary>
		static LayoutRegionType()
		{
			Instance = new LayoutRegionType();
		}
	}
}
