/*
 * Supplies non-interactive StaticWidgets drawn as vertical lines. Each is built from a lazily made
 * template that is 6 wide and draws only its nine-slice center.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a non-interactive vertical divider.
	/// </summary>
	public class VerticalDividerType : IQuickWidgetType<StaticWidget>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of VerticalDividerType.
		/// </summary>
		public static readonly VerticalDividerType Instance;

		private static StaticWidget p_defaultVerticalDivider;

		#endregion

		#region Static Properties

		public static StaticWidget DefaultVerticalDivider
		{
			get
			{
				if (p_defaultVerticalDivider == null)
				{
					p_defaultVerticalDivider = new StaticWidget(StaticWidget.Default);
					p_defaultVerticalDivider.Width = 6;
					// Only the center piece of the nine-slice is enabled.
					p_defaultVerticalDivider.NineSlice.Flags = NineSliceFlags.Center;
					// The center sprite copies the settings of the default window box's left edge
					// sprite, the vertical counterpart of the top sprite used by the horizontal
					// divider.
					p_defaultVerticalDivider.NineSlice.CenterSprite.CopySettingsFrom(WindowBox.Default.NineSlice.LeftSprite);
				}

				return p_defaultVerticalDivider;
			}
			set
			{				
				p_defaultVerticalDivider = value;
			}
		}

		#endregion


		private VerticalDividerType()
		{
			

		}

		
		#region QuickWidgetType

		public StaticWidget Create()
		{
			return new StaticWidget(DefaultVerticalDivider);
		}

		#endregion
		
		/// <summary>
		/// The single Instance is what reference-based matching in QuickWidgetManager relies on to
		/// reuse dividers.
		/// </summary>
		static VerticalDividerType()
		{
			Instance = new VerticalDividerType();
		}
	}
}
