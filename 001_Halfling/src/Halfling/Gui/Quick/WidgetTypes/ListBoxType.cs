namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives


    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.ListBox(ListBoxType)"/>.
    /// </summary>
    public partial class ListBoxType
    {
        #region Constructor

        private ListBoxType() { }

        static ListBoxType()
        {
            Instance = new ListBoxType();
        }

        #endregion
        #region DefaultListBox

        /// <summary>
        /// Gets or sets the <see cref="ListBox"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static ListBox DefaultListBox
        {
            get
            {
                if (p_defaultListBox == null)
                {
                    p_defaultListBox = new ListBox(ListBox.Default);
                    p_defaultListBox.Width = 100;
                    p_defaultListBox.Height = 100;
                }
                return p_defaultListBox;
            }
            set { p_defaultListBox = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="ListBox"/>.
        /// </summary>
        public ListBox Create()
        {
            return new ListBox(ListBoxType.DefaultListBox);
        }

        #endregion
    }
}
