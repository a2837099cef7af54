/*
 * Follows the menu toggle item types for ToggleButton: Check and Radio each hold a static
 * ToggleButton field and a get-only Instance.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	public static partial class ToggleButtonType
	{
		public partial class Check : IQuickWidgetType<ToggleButton>
		{
			private static ToggleButton p_defaultCheck;
			public static Check Instance { get; }
		}

		public partial class Radio : IQuickWidgetType<ToggleButton>
		{
			private static ToggleButton p_defaultRadio;
			public static Radio Instance { get; }
		}
	}
}
