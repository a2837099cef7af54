/*
 * Supplies non-interactive StaticWidgets drawn as horizontal lines. Each is built from a lazily
 * made template that is 6 high and draws only its nine-slice center.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a non-interactive horizontal divider.
	/// </summary>
	public class HorizontalDividerType : IQuickWidgetType<StaticWidget>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of HorizontalDividerType.
		/// </summary>
		public static readonly HorizontalDividerType Instance;

		private static StaticWidget p_defaultHorizontalDivider;

		#endregion

		#region Static Properties

		public static StaticWidget DefaultHorizontalDivider
		{
			get
			{
				if (p_defaultHorizontalDivider == null)
				{
					p_defaultHorizontalDivider = new StaticWidget(StaticWidget.Default);
					p_defaultHorizontalDivider.Height = 6;
					// Only the center piece of the nine-slice is enabled.
					p_defaultHorizontalDivider.NineSlice.Flags = NineSliceFlags.Center;
					// The center sprite takes its settings from the top edge sprite of the default
					// window box, so the divider uses the same sprite settings as that edge.
					p_defaultHorizontalDivider.NineSlice.CenterSprite.CopySettingsFrom(WindowBox.Default.NineSlice.TopSprite);
				}

				return p_defaultHorizontalDivider;
			}
			set
			{				
				p_defaultHorizontalDivider = value;
			}
		}

		#endregion


		private HorizontalDividerType()
		{
			

		}

		
		#region QuickWidgetType

		public StaticWidget Create()
		{
			return new StaticWidget(DefaultHorizontalDivider);
		}

		#endregion
		
		/// <summary>
		/// The single Instance is the reference that QuickWidgetManager compares when matching
		/// dividers across frames.
		/// </summary>
		static HorizontalDividerType()
		{
			Instance = new HorizontalDividerType();
		}
	}
}
