/*
 * Supplies MenuSeparators for quick GUI declarations. Create builds each one from a static
 * prototype that the getter makes from MenuSeparator.Default on first read. Because the manager
 * compares widget types by reference, this single Instance must be passed on each declaration for
 * a separator to be reused across frames.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The type of a quickly created MenuSeparator.
    /// </summary>
    public class MenuSeparatorType : IQuickWidgetType<MenuSeparator>
    {
        // ========================================
        // Variables
        // ========================================
        private static MenuSeparator p_defaultMenuSeparator;

        // ========================================
        // Constructors
        // ========================================

        private MenuSeparatorType() { }

        // ========================================
        // Properties
        // ========================================

        public static MenuSeparator DefaultMenuSeparator
        {
            get
            {
                if (p_defaultMenuSeparator == null)
                {
                    p_defaultMenuSeparator = new MenuSeparator(MenuSeparator.Default);
                }
                return p_defaultMenuSeparator;
            }
            // A prototype assigned here is used unchanged by later Create calls, and null triggers
            // a rebuild from MenuSeparator.Default.
            set { p_defaultMenuSeparator = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly MenuSeparatorType Instance = new MenuSeparatorType();

        // ========================================
        // Methods
        // ========================================

        public MenuSeparator Create()
        {
            return new MenuSeparator(DefaultMenuSeparator);
        }
    }
}
