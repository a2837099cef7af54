/*
 * Supplies horizontal ScrollBars for quick GUI declarations. Create builds each one from a static
 * prototype that the getter derives from ScrollBar.DefaultHorizontal on first read and then
 * resizes. The single Instance is the type object the manager compares by reference when it
 * matches a declaration against the previous frame's widgets.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The widget type for a horizontal ScrollBar.
    /// </summary>
    public class HorizontalScrollBarType : IQuickWidgetType<ScrollBar>
    {
        // ========================================
        // Variables
        // ========================================
        private static ScrollBar p_defaultHorizontalScrollBar;

        // ========================================
        // Constructors
        // ========================================

        private HorizontalScrollBarType() { }

        // ========================================
        // Properties
        // ========================================

        public static ScrollBar DefaultHorizontalScrollBar
        {
            get
            {
                if (p_defaultHorizontalScrollBar == null)
                {
                    // Starts from DefaultHorizontal, not a generic scroll bar default, so the
                    // orientation comes from that template.
                    p_defaultHorizontalScrollBar = new ScrollBar(ScrollBar.DefaultHorizontal);
                    p_defaultHorizontalScrollBar.Width = 100f;
                    p_defaultHorizontalScrollBar.Height = 28f;
                    // The paddle size of 28 is set separately from the height of 28 just above;
                    // changing one here leaves the other as it is.
                    p_defaultHorizontalScrollBar.Paddle.RectController.PaddlePixelSize = 28f;
                }
                return p_defaultHorizontalScrollBar;
            }
            set { p_defaultHorizontalScrollBar = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly HorizontalScrollBarType Instance = new HorizontalScrollBarType();

        // ========================================
        // Methods
        // ========================================

        public ScrollBar Create()
        {
            return new ScrollBar(DefaultHorizontalScrollBar);
        }
    }
}
