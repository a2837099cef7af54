namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.MenuItem(string, QuickWidgetModifiers.PopupInfo, QuickWidgetModifiers.IMenuItemCallback)"/> and
    /// <see cref="QuickGui.MenuItem(MenuItemType, QuickWidgetModifiers.PopupInfo, QuickWidgetModifiers.IMenuItemCallback)"/>.
    /// </summary>
    public partial class MenuItemType
    {
        #region Constructor

        private MenuItemType() { }

        static MenuItemType()
        {
            Instance = new MenuItemType();
        }

        #endregion
        #region DefaultMenuItem

        /// <summary>
        /// Gets or sets the <see cref="MenuItem"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static MenuItem DefaultMenuItem
        {
            get { return p_defaultMenuItem ?? (p_defaultMenuItem = new MenuItem(MenuItem.Default)); }
            set { p_defaultMenuItem = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="MenuItem"/>.
        /// </summary>
        public MenuItem Create()
        {
            return new MenuItem(DefaultMenuItem);
        }

        #endregion
    }
}
