namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.MenuBar(MenuBarType)"/>.
    /// </summary>
    public partial class MenuBarType
    {
        #region Constructor

        private MenuBarType() { }

        static MenuBarType()
        {
            Instance = new MenuBarType();
        }

        #endregion
        #region DefaultMenuBar

        /// <summary>
        /// Gets or sets the <see cref="MenuBar"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static MenuBar DefaultMenuBar
        {
            get { return p_defaultMenuBar ?? (p_defaultMenuBar = new MenuBar(MenuBar.Default)); }
            set { p_defaultMenuBar = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="MenuBar"/>.
        /// </summary>
        public MenuBar Create()
        {
            return new MenuBar(DefaultMenuBar);
        }

        #endregion
    }
}
