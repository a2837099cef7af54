namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives


    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.LayoutBox(LayoutBoxType)"/>.
    /// </summary>
    public partial class LayoutBoxType
    {
        #region Constructor

        private LayoutBoxType() { }

        static LayoutBoxType()
        {
            Instance = new LayoutBoxType();
        }

        #endregion
        #region DefaultLayoutBox

        /// <summary>
        /// Gets or sets the <see cref="LayoutBox"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static LayoutBox DefaultLayoutBox
        {
            get 
            {
                if (p_defaultLayoutBox == null)
                {
                    p_defaultLayoutBox = new LayoutBox(LayoutBox.Default);
                    p_defaultLayoutBox.Width = 100;
                    p_defaultLayoutBox.Height = 100;
                }
                return p_defaultLayoutBox;
            }
            set { p_defaultLayoutBox = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="LayoutBox"/>.
        /// </summary>
        public LayoutBox<Widget, Widget> Create()
        {
            return new LayoutBox(LayoutBoxType.DefaultLayoutBox);
        }

        #endregion
    }
}
