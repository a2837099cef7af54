namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.MenuBar(MenuBarType, QuickWidgetModifiers.PopupInfo)"/>.
    /// </summary>
    public partial class MenuCategoryType
    {
        #region Constructor

        private MenuCategoryType() { }

        static MenuCategoryType()
        {
            Instance = new MenuCategoryType();
        }

        #endregion
        #region DefaultMenuCategory

        /// <summary>
        /// Gets or sets the <see cref="MenuCategory"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static MenuCategory DefaultMenuCategory
        {
            get { return p_defaultMenuCategory ?? (p_defaultMenuCategory = new MenuCategory(MenuCategory.Default)); }
            set { p_defaultMenuCategory = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="MenuCategory"/>.
        /// </summary>
        public MenuCategory Create()
        {
            return new MenuCategory(DefaultMenuCategory);
        }

        #endregion
    }
}
