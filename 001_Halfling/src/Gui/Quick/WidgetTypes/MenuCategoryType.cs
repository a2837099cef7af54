namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a MenuCategory specialized for use as a menu category.
	/// </summary>
	public class MenuCategoryType : IQuickWidgetType<MenuCategory>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of MenuCategoryType.
		/// </summary>
		public static readonly MenuCategoryType Instance;

		private static MenuCategory p_defaultMenuCategory;
		
		#endregion

		#region Static Properties

		public static MenuCategory DefaultMenuCategory
		{
			get
			{
				if (p_defaultMenuCategory == null)
				{
					p_defaultMenuCategory = new MenuCategory(MenuCategory.Default);
				}

				return p_defaultMenuCategory;
			}
			set
			{				
				p_defaultMenuCategory = value;
			}
		}

		#endregion


		private MenuCategoryType()
		{
			

		}

		#region QuickWidgetType

		public MenuCategory Create()
		{
			return new MenuCategory(DefaultMenuCategory);
		}

		#endregion
		
		static MenuCategoryType()
		{
			Instance = new MenuCategoryType();
		}
	}
}
