namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.MenuSubCategory"/>.
    /// </summary>
    public partial class MenuSubCategoryType
    {
        #region Constructor

        private MenuSubCategoryType() { }

        static MenuSubCategoryType()
        {
            Instance = new MenuSubCategoryType();
        }

        #endregion
        #region DefaultMenuSubCategory

        /// <summary>
        /// Gets or sets the <see cref="MenuSubCategory"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static MenuSubCategory DefaultMenuSubCategory
        {
            get { return p_defaultMenuSubCategory ?? (p_defaultMenuSubCategory = new MenuSubCategory(MenuSubCategory.Default)); }
            set { p_defaultMenuSubCategory = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="MenuSubCategory"/>.
        /// </summary>
        public MenuSubCategory Create()
        {
            return new MenuSubCategory(DefaultMenuSubCategory);
        }

        #endregion
    }
}
