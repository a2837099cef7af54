namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives


    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.MultiListBox(MultiListBoxType)"/>.
    /// </summary>
    public partial class MultiListBoxType
    {
        #region Constructor

        private MultiListBoxType() { }

        static MultiListBoxType()
        {
            Instance = new MultiListBoxType();
        }

        #endregion
        #region DefaultQuickListBox

        /// <summary>
        /// Gets or sets the <see cref="ListBox"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static ListBox DefaultQuickListBox
        {
            get
            {
                if (p_defaultQuickListBox == null)
                {
                    p_defaultQuickListBox = new ListBox(ListBox.Default);
                    p_defaultQuickListBox.Width = 100;
                    p_defaultQuickListBox.Height = 100;
                    p_defaultQuickListBox.SelectionManager.MinSelected = 0;
                    p_defaultQuickListBox.SelectionManager.MaxSelected = int.MaxValue;
                }
                return p_defaultQuickListBox;
            }
            set { p_defaultQuickListBox = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="ListBox"/>.
        /// </summary>
        public ListBox Create()
        {
            return new ListBox(DefaultQuickListBox);
        }

        #endregion
    }
}
