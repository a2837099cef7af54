namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a MenuItem specialized for use within menu lists.
	/// </summary>
	public class MenuItemType : IQuickWidgetType<MenuItem>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of MenuItemType.
		/// </summary>
		public static readonly MenuItemType Instance;

		private static MenuItem p_defaultMenuItem;
		
		#endregion

		#region Static Properties

		public static MenuItem DefaultMenuItem
		{
			get
			{
				if (p_defaultMenuItem == null)
				{
					p_defaultMenuItem = new MenuItem(MenuItem.Default);
				}

				return p_defaultMenuItem;
			}
			set
			{				
				p_defaultMenuItem = value;
			}
		}

		#endregion


		private MenuItemType()
		{
			

		}

		#region QuickWidgetType

		public MenuItem Create()
		{
			return new MenuItem(DefaultMenuItem);
		}

		#endregion
		
		static MenuItemType()
		{
			Instance = new MenuItemType();
		}
	}
}
