namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a separator for menus.
	/// </summary>
	public class MenuSeparatorType : IQuickWidgetType<MenuSeparator>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of MenuSeparatorType.
		/// </summary>
		public static readonly MenuSeparatorType Instance;

		private static MenuSeparator p_defaultMenuSeparator;
		
		#endregion

		#region Static Properties

		public static MenuSeparator DefaultMenuSeparator
		{
			get
			{
				if (p_defaultMenuSeparator == null)
				{
					p_defaultMenuSeparator = new MenuSeparator(MenuSeparator.Default);
				}

				return p_defaultMenuSeparator;
			}
			set
			{				
				p_defaultMenuSeparator = value;
			}
		}

		#endregion


		private MenuSeparatorType()
		{
			

		}

		

		#region QuickWidgetType

		public MenuSeparator Create()
		{
			return new MenuSeparator(DefaultMenuSeparator);
		}

		#endregion
		
		static MenuSeparatorType()
		{
			Instance = new MenuSeparatorType();
		}
	}

}
