/*
 * Supplies plain Widgets, such as placeholders or spacers, for quick GUI declarations. Create
 * builds each one from a static prototype that the getter makes from Widget.Default on first read.
 * The private constructor leaves Instance as the only object of this type. The manager's
 * by-reference type check needs that single object to match an empty widget declared in one frame
 * with the same declaration in the next.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// Represents a quick widget type that creates empty widgets, that can be used as placeholder or
    /// spacer etc.
    /// </summary>
    public class EmptyWidgetType : IQuickWidgetType<Widget>
    {
        // ========================================
        // Variables
        // ========================================
        private static Widget p_defaultEmptyWidget;

        // ========================================
        // Constructors
        // ========================================

        private EmptyWidgetType() { }

        // ========================================
        // Properties
        // ========================================

        public static Widget DefaultEmptyWidget
        {
            get
            {
                // Also null after the setter is given null, in which case the next read rebuilds
                // the prototype.
                if (p_defaultEmptyWidget == null)
                {
                    p_defaultEmptyWidget = new Widget(Widget.Default);
                }
                return p_defaultEmptyWidget;
            }
            set { p_defaultEmptyWidget = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly EmptyWidgetType Instance = new EmptyWidgetType();

        // ========================================
        // Methods
        // ========================================

        public Widget Create()
        {
            // Goes through the property rather than the field, so the first Create also builds the
            // prototype.
            return new Widget(DefaultEmptyWidget);
        }
    }
}
