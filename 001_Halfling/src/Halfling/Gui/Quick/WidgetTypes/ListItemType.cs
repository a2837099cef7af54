namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.ListItem(ListItemType)"/>.
    /// </summary>
    public partial class ListItemType
    {
        #region Constructor

        private ListItemType() { }

        static ListItemType()
        {
            Instance = new ListItemType();
        }

        #endregion
        #region DefaultListItem

        /// <summary>
        /// Gets or sets the <see cref="ListItem"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static ListItem DefaultListItem
        {
            get
            {
                if (p_defaultListItem == null)
                {
                    p_defaultListItem = new ListItem(ListItem.Default);
                }
                return p_defaultListItem;
            }
            set { p_defaultListItem = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="ListItem"/>.
        /// </summary>
        public ListItem Create()
        {
            return new ListItem(ListItemType.DefaultListItem);
        }

        #endregion
    }
}
