/*
 * Supplies MenuItems for quick GUI declarations. Create builds each one from a static prototype
 * that the getter makes from MenuItem.Default on first read. The single Instance is the type
 * object the manager's by-reference check matches across frames.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    /// <summary>
    /// The type of a quickly created MenuItem.
    /// </summary>
    public class MenuItemType : IQuickWidgetType<MenuItem>
    {
        // ========================================
        // Variables
        // ========================================
        private static MenuItem p_defaultMenuItem;

        // ========================================
        // Constructors
        // ========================================

        private MenuItemType() { }

        // ========================================
        // Properties
        // ========================================

        public static MenuItem DefaultMenuItem
        {
            get
            {
                if (p_defaultMenuItem == null)
                {
                    p_defaultMenuItem = new MenuItem(MenuItem.Default);
                }
                return p_defaultMenuItem;
            }
            set { p_defaultMenuItem = value; }
        }

        // ========================================
        // Instance
        // ========================================
        public static readonly MenuItemType Instance = new MenuItemType();

        // ========================================
        // Methods
        // ========================================

        public MenuItem Create()
        {
            // Reads the property rather than the field, so the first Create builds the prototype
            // if none exists.
            return new MenuItem(DefaultMenuItem);
        }
    }
}
