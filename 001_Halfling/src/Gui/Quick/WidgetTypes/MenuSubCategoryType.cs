namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a MenuSubCategory specialized for use as a menu sub category.
	/// </summary>
	public class MenuSubCategoryType : IQuickWidgetType<MenuSubCategory>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of MenuSubCategoryType.
		/// </summary>
		public static readonly MenuSubCategoryType Instance;

		private static MenuSubCategory p_defaultMenuSubCategory;
		
		#endregion

		#region Static Properties

		public static MenuSubCategory DefaultMenuSubCategory
		{
			get
			{
				if (p_defaultMenuSubCategory == null)
				{
					p_defaultMenuSubCategory = new MenuSubCategory(MenuSubCategory.Default);
				}

				return p_defaultMenuSubCategory;
			}
			set
			{				
				p_defaultMenuSubCategory = value;
			}
		}

		#endregion


		private MenuSubCategoryType()
		{
			

		}

		#region QuickWidgetType

		public MenuSubCategory Create()
		{
			return new MenuSubCategory(DefaultMenuSubCategory);
		}

		#endregion
		
		static MenuSubCategoryType()
		{
			Instance = new MenuSubCategoryType();
		}
	}
}
