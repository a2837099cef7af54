/*
 * Supplies LayoutBoxes for quick GUI declarations. Create builds each one from a static prototype
 * made on first read. The type is declared for LayoutBox<Widget, Widget>, while the prototype and
 * Create work with LayoutBox, whose instances Create returns as that generic type.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The widget type of a quickly created LayoutBox.
    /// </summary>
    public class LayoutBoxType : IQuickWidgetType<LayoutBox<Widget, Widget>>
    {
        // ========================================
        // Variables
        // ========================================
        private static LayoutBox p_defaultLayoutBox;

        // ========================================
        // Constructors
        // ========================================

        private LayoutBoxType() { }

        // ========================================
        // Properties
        // ========================================

        public static LayoutBox DefaultLayoutBox
        {
            get
            {
                if (p_defaultLayoutBox == null)
                {
                    // The prototype starts from LayoutBox.Default with a fixed size of 100 by 100,
                    // whereas LayoutRegionType starts from the same default and sets no size.
                    p_defaultLayoutBox = new LayoutBox(LayoutBox.Default);
                    p_defaultLayoutBox.Width = 100f;
                    p_defaultLayoutBox.Height = 100f;
                }
                return p_defaultLayoutBox;
            }
            // Null makes the next read rebuild the 100 by 100 prototype.
            set { p_defaultLayoutBox = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly LayoutBoxType Instance = new LayoutBoxType();

        // ========================================
        // Methods
        // ========================================

        public LayoutBox<Widget, Widget> Create()
        {
            return new LayoutBox(DefaultLayoutBox);
        }
    }
}
