namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives


    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.Image(ImageType)"/> and <see cref="QuickGui.Image(ImageType, Core.Sprite)"/>.
    /// </summary>
    public partial class ImageType
    {
        #region Constructor

        private ImageType() { }

        static ImageType()
        {
            Instance = new ImageType();
        }

        #endregion
        #region DefaultImage

        /// <summary>
        /// Gets or sets the <see cref="Image"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static Image DefaultImage
        {
            get
            {
                if (p_defaultImage == null)
                {
                    p_defaultImage = new Image(Image.Default);
                    p_defaultImage.Width = 50;
                    p_defaultImage.Height = 50;
                }
                return p_defaultImage;
            }
            set
            {
                p_defaultImage = value;
            }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="Image"/>.
        /// </summary>
        public Image Create()
        {
            return new Image(ImageType.DefaultImage);
        }

        #endregion
    }
}
