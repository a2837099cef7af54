namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.MenuSeparator"/>.
    /// </summary>
    public partial class MenuSeparatorType
    {
        #region Constructor

        private MenuSeparatorType() { }

        static MenuSeparatorType()
        {
            Instance = new MenuSeparatorType();
        }

        #endregion
        #region DefaultMenuSeparator

        /// <summary>
        /// Gets or sets the <see cref="MenuSeparator"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static MenuSeparator DefaultMenuSeparator
        {
            get { return p_defaultMenuSeparator ?? (p_defaultMenuSeparator = new MenuSeparator(MenuSeparator.Default)); }
            set { p_defaultMenuSeparator = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="MenuSeparator"/>.
        /// </summary>
        public MenuSeparator Create()
        {
            return new MenuSeparator(DefaultMenuSeparator);
        }

        #endregion
    }
}
