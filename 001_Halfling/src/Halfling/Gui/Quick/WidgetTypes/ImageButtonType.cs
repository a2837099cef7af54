namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives


    using Halfling.Geometry;
    using Halfling.Gui.Components;
    using Halfling.Gui.Quick.WidgetModifiers;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.ImageButton"/>.
    /// </summary>
    public partial class ImageButtonType
    {
        #region Constructor

        ImageButtonType() { }

        static ImageButtonType()
        {
            Instance = new ImageButtonType();
        }

        #endregion
        #region DefaultImageButton

        /// <summary>
        /// Gets or sets the <see cref="ImageButton"/> that <see cref="Create"/> originally clones.
        /// </summary>
        /// <remarks>
        /// The default <see cref="Width"/> of this <see cref="ImageButton"/> is equal to 100.<br />
        /// The default <see cref="Height"/> of this <see cref="ImageButton"/> is equal to 50.
        /// </remarks>
        public static ImageButton DefaultImageButton
        {
            get
            {
                if (p_defaultImageButton == null)
                {
                    p_defaultImageButton = new ImageButton(ImageButton.Default);
                    p_defaultImageButton.Width = 100;
                    p_defaultImageButton.Height = 50;
                }
                return p_defaultImageButton;
            }
            set
            {
                p_defaultImageButton = value;
            }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="ImageButton"/>.
        /// </summary>
        public ImageButton Create()
        {
            return new ImageButton(ImageButtonType.DefaultImageButton);
        }

        #endregion
    }
}
