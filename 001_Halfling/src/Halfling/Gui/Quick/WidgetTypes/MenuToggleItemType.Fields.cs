/*
 * Gives the Check and Radio quick widget types each a static MenuToggleItem field and a get-only
 * static Instance property.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	public static partial class MenuToggleItemType
	{
		public partial class Check : IQuickWidgetType<MenuToggleItem>
		{
			private static MenuToggleItem p_defaultCheck;
			public static Check Instance { get; }
		}

		public partial class Radio : IQuickWidgetType<MenuToggleItem>
		{
			private static MenuToggleItem p_defaultRadio;
			public static Radio Instance { get; }
		}
	}
}
