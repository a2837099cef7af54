namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives


    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.ProgressBar(ProgressBarType)"/>.
    /// </summary>
    public partial class ProgressBarType
    {
        #region Constructor

        private ProgressBarType() { }

        static ProgressBarType()
        {
            Instance = new ProgressBarType();
        }

        #endregion
        #region DefaultProgressBar

        /// <summary>
        /// Gets or sets the <see cref="ProgressBar"/> that <see cref="Create"/> originally clones.
        /// </summary>
        /// <remarks>
        /// The default <see cref="Width"/> of this <see cref="ProgressBar"/> is equal to 100.<br />
        /// The default <see cref="Height"/> of this <see cref="ProgressBar"/> is equal to 28.
        /// </remarks>
        public static ProgressBar DefaultProgressBar
        {
            get
            {
                if (p_defaultProgressBar == null)
                {
                    p_defaultProgressBar = new ProgressBar(ProgressBar.Default);
                    p_defaultProgressBar.Width = 100;
                    p_defaultProgressBar.Height = 28;
                }
                return p_defaultProgressBar;
            }
            set { p_defaultProgressBar = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="ProgressBar"/>.
        /// </summary>
        public ProgressBar Create()
        {
            return new ProgressBar(ProgressBarType.DefaultProgressBar);
        }

        #endregion
    }
}
