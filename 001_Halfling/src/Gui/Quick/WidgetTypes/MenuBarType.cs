namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a MenuBar specialized for use as a menu bar.
	/// </summary>
	public class MenuBarType : IQuickWidgetType<MenuBar>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of MenuBarType.
		/// </summary>
		public static readonly MenuBarType Instance;

		private static MenuBar p_defaultMenuBar;
		
		#endregion

		#region Static Properties

		public static MenuBar DefaultMenuBar
		{
			get
			{
				if (p_defaultMenuBar == null)
				{
					p_defaultMenuBar = new MenuBar(MenuBar.Default);
				}

				return p_defaultMenuBar;
			}
			set
			{				
				p_defaultMenuBar = value;
			}
		}

		#endregion


		private MenuBarType()
		{
			

		}

		#region QuickWidgetType

		public MenuBar Create()
		{
			return new MenuBar(DefaultMenuBar);
		}

		#endregion
		
		static MenuBarType()
		{
			Instance = new MenuBarType();
		}
	}
}
