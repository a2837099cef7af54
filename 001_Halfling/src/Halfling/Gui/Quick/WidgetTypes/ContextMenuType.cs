namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.MenuBar(MenuBarType, QuickWidgetModifiers.PopupInfo)"/>.
    /// </summary>
    public partial class ContextMenuType
    {
        #region Constructor

        private ContextMenuType() { }

        static ContextMenuType()
        {
            Instance = new ContextMenuType();
        }

        #endregion
        #region DefaultContextMenu

        /// <summary>
        /// Gets or sets the <see cref="ContextMenu"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static ContextMenu DefaultContextMenu
        {
            get { return p_defaultContextMenu ?? (p_defaultContextMenu = new ContextMenu(ContextMenu.Default)); }
            set { p_defaultContextMenu = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="ContextMenu"/>.
        /// </summary>
        public ContextMenu Create()
        {
            return new ContextMenu(ContextMenuType.DefaultContextMenu);
        }

        #endregion
    }
}
