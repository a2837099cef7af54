namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives


    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.Button"/>.
    /// </summary>
    public partial class ButtonType
    {
        #region Constructor

        ButtonType() { }

        static ButtonType()
        {
            Instance = new ButtonType();
        }

        #endregion
        #region DefaultButton

        /// <summary>
        /// Gets or sets the <see cref="Button"/> that <see cref="Create"/> originally clones.
        /// </summary>
        /// <remarks>
        /// The default <see cref="Width"/> of this <see cref="Button"/> is equal to 100.<br />
        /// The default <see cref="Height"/> of this <see cref="Button"/> is equal to 28.
        /// </remarks>
        public static Button DefaultButton
        {
            get
            {
                if (p_defaultButton == null)
                {
                    p_defaultButton = new Button(Button.Default);
                    p_defaultButton.Width = 100;
                    p_defaultButton.Height = 28;
                }
                return p_defaultButton;
            }
            set
            {
                p_defaultButton = value;
            }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="Button"/>.
        /// </summary>
        public Button Create()
        {
            return new Button(ButtonType.DefaultButton);
        }

        #endregion
    }
}
