namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives


    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.ScrollBox(string, ScrollBoxType)"/>.
    /// </summary>
    public partial class ScrollBoxType
    {
        #region Constructor

        private ScrollBoxType() { }

        static ScrollBoxType()
        {
            Instance = new ScrollBoxType();
        }

        #endregion
        #region DefaultScrollBox

        /// <summary>
        /// Gets or sets the <see cref="ScrollBox"/> that <see cref="Create"/> originally clones.
        /// </summary>
        /// <remarks>
        /// The default <see cref="Width"/> of this <see cref="ScrollBox"/> is equal to 100.<br />
        /// The default <see cref="Height"/> of this <see cref="ScrollBox"/> is equal to 100.
        /// </remarks>
        public static ScrollBox DefaultScrollBox
        {
            get
            {
                if (p_defaultScrollBox == null)
                {
                    p_defaultScrollBox = new ScrollBox(ScrollBox.Default);
                    p_defaultScrollBox.Width = 100;
                    p_defaultScrollBox.Height = 100;
                }
                return p_defaultScrollBox;
            }
            set { p_defaultScrollBox = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="ScrollBox"/>.
        /// </summary>
        public ScrollBox<Widget> Create()
        {
            return new ScrollBox(ScrollBoxType.DefaultScrollBox);
        }

        #endregion
    }
}
