/*
 * Supplies Images for quick GUI declarations. Create builds each one from a static prototype, and
 * the getter makes that prototype from Image.Default on first read. The single shared Instance is
 * the type object the manager compares by reference when deciding whether an Image from the
 * previous frame can be reused.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The type of a quickly created Image.
    /// </summary>
    public class ImageType : IQuickWidgetType<Image>
    {
        // ========================================
        // Variables
        // ========================================
        private static Image p_defaultImage;

        // ========================================
        // Constructors
        // ========================================

        private ImageType() { }

        // ========================================
        // Properties
        // ========================================

        public static Image DefaultImage
        {
            get
            {
                if (p_defaultImage == null)
                {
                    p_defaultImage = new Image(Image.Default);
                    // The prototype is square, 50 by 50, set once before any Image is created from
                    // it.
                    p_defaultImage.Width = 50f;
                    p_defaultImage.Height = 50f;
                }
                return p_defaultImage;
            }
            // A prototype assigned here is used unchanged by later Create calls; null makes the
            // next read rebuild the 50 by 50 default.
            set { p_defaultImage = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly ImageType Instance = new ImageType();

        // ========================================
        // Methods
        // ========================================

        public Image Create()
        {
            return new Image(DefaultImage);
        }
    }
}
