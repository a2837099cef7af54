namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.DropList(DropListType)"/>.
    /// </summary>
    public partial class DropListType
    {
        #region Constructor

        private DropListType() { }

        static DropListType()
        {
            Instance = new DropListType();
        }

        #endregion
        #region DefaultDropList

        /// <summary>
        /// Gets or sets the <see cref="DropList"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static DropList DefaultDropList
        {
            get
            {
                if (p_defaultDropList == null)
                {
                    p_defaultDropList = new DropList(DropList.Default);
                    p_defaultDropList.Width = 100;
                    p_defaultDropList.Height = 28;
                }
                return p_defaultDropList;
            }
            set { p_defaultDropList = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="DropList"/>.
        /// </summary>
        public DropList Create()
        {
            return new DropList(DropListType.DefaultDropList);
        }

        #endregion
    }
}
